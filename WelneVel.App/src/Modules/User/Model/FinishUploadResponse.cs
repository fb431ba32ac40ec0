/*
 * Holds the JSON reply to a finished upload, read by Newtonsoft.Json into three strings: fid, a
 * download URL and a play URL.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
    public class FinishUploadResponse
    {
        [JsonProperty("fid")]
        public string Fid { get; set; }

        [JsonProperty("downUrl")]
        public string DownUrl { get; set; }

        [JsonProperty("playUrl")]
        public string PlayUrl { get; set; }
    }
}
