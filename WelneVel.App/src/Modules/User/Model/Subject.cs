/*
 * Holds one subject record that Newtonsoft.Json binds from the keys subjectId, subjectName and
 * sortNum, and that is marked serializable.
 */
using System;
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
    [Serializable]
    public class Subject
    {
        [JsonProperty("subjectId")]
        public string SubjectId { get; set; }

        [JsonProperty("subjectName")]
        public string SubjectName { get; set; }

        [JsonProperty("sortNum")]
        public int SortNum { get; set; }
    }
}
