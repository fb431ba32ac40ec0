/*
 * Carries one edition entry from JSON, with an id, a display name and an integer sort number, each
 * bound by its attribute key.
 */
using System;
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
    [Serializable]
    public class Edition
    {
        [JsonProperty("editionId")]
        public string EditionId { get; set; } 
        [JsonProperty("editionName")]
        public string EditionName { get; set; }
        [JsonProperty("sortNum")]
        public int SortNum { get; set; }
    }
}
