// Stand-in for CefSharp's Cef, CefSettings and the types around the browser that form_main uses (CefSharp is not
// served here). No browser process is started: Initialize only records that it was called.
namespace CefSharp
{
    using System;
    using System.Collections.Generic;

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            IsInitialized = true;
            return true;
        }
    }

    public class CefSettings
    {
        public string Locale { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        void GoBack();
    }

    public interface IFrame
    {
        void LoadUrl(string url);
        void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine);
    }

    public interface ILifeSpanHandler { }

    public interface IContextMenuHandler { }

    public class AddressChangedEventArgs : EventArgs
    {
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading) { IsLoading = isLoading; }
        public bool IsLoading { get; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public object Result { get; set; }
    }
}
