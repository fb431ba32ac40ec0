/*
 * Describes one student in a class, with card and pen numbers and the id of the group it belongs
 * to.
 */
using IntelligentClass.CommonData.Common;
using Newtonsoft.Json;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    public class SStudentModel
    {
        [JsonProperty("studentId")]
        public string Id { get; set; }

        [JsonProperty("studentName")]
        public string Name { get; set; }

        [JsonProperty("imei")]
        public string IMEI { get; set; }

        [JsonProperty("cardNumber")]
        public long CardNumber { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null when the key is absent.
        /// </summary>
        [JsonProperty("penNumber")]
        public string PenNumber { get; set; } = string.Empty;

        [JsonProperty("sexType")]
        public SexType SexType { get; set; }

        [JsonProperty("source")]
        public StoreSource Source { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        /// <summary>
        /// Kept out of JSON, so it holds selection state in memory only.
        /// </summary>
        [JsonIgnore]
        public bool IsChecked { get; set; }

        /// <summary>
        /// Always false and not serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsPenSwitch => false;
    }

}
