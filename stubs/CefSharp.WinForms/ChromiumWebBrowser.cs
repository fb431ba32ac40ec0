// Stand-in for CefSharp.WinForms.ChromiumWebBrowser: a plain WinForms control that renders nothing and runs no
// script. Loading a page only sets Address (kept in a back history) and raises AddressChanged and
// LoadingStateChanged, so the form's handlers run; a script to evaluate answers that it was not run.
namespace CefSharp.WinForms
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public class ChromiumWebBrowser : Control, IBrowser, IFrame
    {
        private readonly Stack<string> history = new Stack<string>();
        private string pending;

        public ChromiumWebBrowser(string address)
        {
            pending = address;
        }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public string Address { get; private set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IFrame MainFrame => this;

        public IBrowser GetBrowser() => this;

        public void RegisterJsObject(string name, object objectToBind) { }

        public void Load(string url)
        {
            if (IsHandleCreated)
                BeginInvoke((Action)(() => Navigate(url)));
            else
                pending = url;
        }

        public void LoadUrl(string url) => Load(url);

        public void GoBack()
        {
            if (history.Count > 1)
            {
                history.Pop();
                Load(history.Pop());
            }
        }

        /// <summary>
        /// Runs nothing, unlike CefSharp, which executes the code in the frame.
        /// </summary>
        public void ExecuteJavaScriptAsync(string code, string scriptUrl, int startLine) { }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            // Always answers Success = false without running the script, unlike CefSharp, which
            // evaluates it in the page.
            return Task.FromResult(new JavascriptResponse { Success = false });
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (pending != null)
            {
                Load(pending);
                pending = null;
            }
        }

        private void Navigate(string url)
        {
            history.Push(url);
            Address = url;
            AddressChanged?.Invoke(this, new AddressChangedEventArgs());
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }
    }
}
