// Test stand-ins for the members of App.xaml.cs / MainWindow (whole-app part) and of part-1 files still
// staged that the linked part-1 services name. The tests never run the code paths that use them except
// App.HttpClient / App.PREFIX_VIKE, which point the services at the test's loopback server.
using System.Net.Http;

namespace WelneVel.App
{
    public static partial class App
    {
        public static bool IsForceLogin { get; set; }
        public static HttpClient HttpClient { get; } = new HttpClient();
        public static string PREFIX_VIKE { get; set; } = "http://127.0.0.1:9";
    }

    internal class MainWindow : System.Windows.Window { }

    internal static class TrayIt
    {
        internal static void Show() { }
    }

    public partial class CommonLogin
    {
        public static void SaveUser(Modules.User.Model.UserModel user) { }
        public static void ClearUser() { }
    }
}

namespace WelneVel.App.Common
{
    public static class LiteDBW
    {
        public static void SaveConfig(string key, string value) { }
    }
}
