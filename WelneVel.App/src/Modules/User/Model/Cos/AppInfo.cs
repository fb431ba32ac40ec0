/*
 * Carries an application's name, id and source bucket name, each bound to its camelCase JSON key.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.Cos
{
    public class AppInfo
    {
        [JsonProperty("appName")]
        public string AppName { get; set; }

        [JsonProperty("appId")]
        public string AppId { get; set; }

        [JsonProperty("sourceBucket")]
        public string SourceBucket { get; set; }
    }
}
