/*
 * Holds an AppKey, AppCode and AppSecret. The parameterless constructor leaves all three null; the
 * other sets them together.
 */
namespace WelneVel.App.Modules.Main
{
    public class SecurityInfo
    {
        public SecurityInfo()
        {

        }

        public SecurityInfo(string appKey, string appCode, string appSecret)
        {
            AppKey = appKey;
            AppCode = appCode;
            AppSecret = appSecret;
        }

        public string AppKey { get; set; }

        public string AppSecret { get; set; }

        public string AppCode { get; set; }
    }
}
