/*
 * Describes one public resource platform entry read from JSON, with its code, name, select tag and
 * login platform code; PlatformParams keeps a list of these.
 */
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace WelneVel.App.Modules.User.Model.Platform
{
    public class EduRe
    {
        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }

        [JsonProperty("platformName")]
        public string PlatformName { get; set; }

        [JsonProperty("selectTag")]
        public string SelectTag { get; set; }

        [JsonProperty("loginPlatformCode")]
        public string LoginPlatformCode { get; set; }
    }
}
