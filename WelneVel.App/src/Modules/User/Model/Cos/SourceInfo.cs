/*
 * Describes a source record read from JSON: its id and name, creator and updater ids, and a status
 * string.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.Cos
{
    public class SourceInfo
    {
        /// <summary>
        /// CreateTime and UpdateTime are typed object, so they take whatever JSON value arrives,
        /// including null, with no date parsing.
        /// </summary>
        [JsonProperty("createTime")]
        public object CreateTime { get; set; }

        [JsonProperty("updateTime")]
        public object UpdateTime { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("sourceName")]
        public string SourceName { get; set; }

        [JsonProperty("createId")]
        public string CreateId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("updateId")]
        public string UpdateId { get; set; }
    }
}
