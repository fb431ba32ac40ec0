/*
 * Holds the three avatar image strings of an AAM 7.0 user, read from the JSON keys "1", "2" and
 * "3" into Small, Medium and Large.
 */
namespace WelneVel.App.Modules.User.Model.User70
{
    using Newtonsoft.Json;

    public class Avatar7
    {
        /// <summary>
        /// 头像小图标
        /// </summary>
        [JsonProperty("1")]
        public string Small { get; set; }

        /// <summary>
        /// 头像中图标
        /// </summary>
        [JsonProperty("2")]
        public string Medium { get; set; }

        /// <summary>
        /// 头像大图标
        /// </summary>
        [JsonProperty("3")]
        public string Large { get; set; }
    }
}
