// Authority's constructor reads App.PREFIX_VIKE and its calls go through App.HttpClient; App is a WPF
// Application, which does not load under Mono. AuthorityTests therefore compile Authority.cs itself
// (linked in App.Tests.csproj) beside this stand-in of those two App members.
using System.Net.Http;

namespace WelneVel.App
{
    public static class App
    {
        public static HttpClient HttpClient { get; } = new HttpClient();
        public static string PREFIX_VIKE { get; set; } = "http://127.0.0.1:9";
    }
}
