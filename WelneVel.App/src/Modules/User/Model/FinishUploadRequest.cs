/*
 * Carries the JSON payload that reports a finished upload: storage key, user, file name, MD5,
 * length, source and version. Newtonsoft.Json maps each property to the camelCase key named in its
 * JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
    public class FinishUploadRequest
    {
        [JsonProperty("bosKey")]
        public string BosKey { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// Typed int, unlike the string fields, so it is written as a JSON number.
        /// </summary>
        [JsonProperty("fileLength")]
        public int FileLength { get; set; }

        [JsonProperty("src")]
        public string Src { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
