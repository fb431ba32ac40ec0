/*
 * Top-level record for a teacher's class data, holding the class list and version fields, plus
 * three runtime flags that are not written to JSON.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    public class STeacherModel
    {
        [JsonProperty("modifyDateTime")]
        public string ModifyDateTime { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("usessionId")]
        public string UsessionId { get; set; }

        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }

        [JsonProperty("loginPlatformCode")]
        public string LoginPlatformCode { get; set; }

        /// <summary>
        /// Defaults match SClassModel: version "1" and dataVersion -1 when the keys are missing.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = "1";

        [JsonProperty("dataVersion")]
        public long DataVersion { get; set; } = -1;

        [JsonProperty("classlist")]
        public ObservableCollection<SClassModel> ClassList { get; set; } = new ObservableCollection<SClassModel>();

        /// <summary>
        /// HasChanged, IsCloudLoaded and IsTS are marked JsonIgnore, so they start at false on
        /// every load.
        /// </summary>
        [JsonIgnore]
        public bool HasChanged { get; set; }

        [JsonIgnore]
        public bool IsCloudLoaded { get; set; }

        [JsonIgnore]
        public bool IsTS { get; set; }

    }
}
