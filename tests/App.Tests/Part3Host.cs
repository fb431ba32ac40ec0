// Test stand-ins for the App members (App.xaml.cs, whole-app part) that the linked part-3 resource
// files name. The tests never read them: HttpFunctions.ServerDomain points the lists at the
// test's loopback server.
namespace WelneVel.App
{
    public static partial class App
    {
        public static string QueryMyResourceListUrl { get; } = "http://127.0.0.1:9/res-course/cloud/cloudList";
        public static string QueryBoutiqueListUrl { get; } = "http://127.0.0.1:9/res-course/cloud/courseBoutiqueList";
        public static bool HasAuthorityWithXuekewang { get; set; }
        public static bool HasAuthorityWithXueyouwang { get; set; }
    }
}
