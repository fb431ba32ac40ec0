/*
 * Holds one period record that Newtonsoft.Json binds from the keys periodId, periodName and
 * sortNum, and that is marked serializable.
 */
using System;
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
    [Serializable]
    public class Period
    {
        [JsonProperty("periodId")]
        public string PeriodId { get; set; }

        [JsonProperty("periodName")]
        public string PeriodName { get; set; }

        [JsonProperty("sortNum")]
        public int SortNum { get; set; }
    }
}
