// Test stand-ins for what the linked part-1 sources name and WelneVel.App does not build yet: the App
// members (App.xaml.cs, whole-app part; App is a WPF Application, which Mono cannot load anyway), windows
// of other parts, and part-1 files still staged. The tests never run the code paths that use them, except
// App.HttpClient / App.PREFIX_VIKE, which point the services at the test's loopback server.
using System.Net.Http;

namespace WelneVel.App
{
    internal static class App
    {
        public static bool IsForceLogin { get; set; }
        public static HttpClient HttpClient { get; } = new HttpClient();
        public static string PREFIX_VIKE { get; set; } = "http://127.0.0.1:9";
        internal static System.Windows.Application Current => System.Windows.Application.Current;
    }

    internal class MainWindow : System.Windows.Window { }

    internal static class TrayIt
    {
        internal static void Show() { }
        internal static void Hide() { }
    }
}

namespace WelneVel.App.Common
{
    public static class BehaviorManager
    {
        public static void Track(string name) { }
    }
}

namespace WelneVel.App.Modules.Edit.View
{
    internal class ExportWindow : System.Windows.Window { }
    internal class EditorWindow : System.Windows.Window { }
}

namespace WelneVel.App.Tools
{
    internal class ToolWindow : System.Windows.Window { }
}

namespace WelneVel.App.Modules.User.View
{
    internal class LoginWindow : System.Windows.Window { }
}

namespace WelneVel.App.Common
{
    public static class LiteDBW
    {
        public static void SaveConfig(string key, string value) { }
    }
}
