/*
 * Carries one volume entry from JSON: its id, display name and an integer sort number, the same
 * shape Edition uses.
 */
using System;
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
    /// <summary>
    /// 册别
    /// </summary>
    [Serializable]
    public class Volume
    {
        [JsonProperty("volumeId")]
        public string VolumeId { get; set; }
        [JsonProperty("volumeName")]
        public string VolumeName { get; set; }
        [JsonProperty("sortNum")]
        public int SortNum { get; set; }
    }
}
