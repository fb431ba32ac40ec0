/*
 * Holds one class with its groups and students, and InitEmptyGroup repairs group links so that
 * every student points at an existing group.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    public class SClassModel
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
        public string loginPlatformCode { get; set; }

        /// <summary>
        /// Version starts at "1" and DataVersion at -1 when the JSON lacks them, so a DataVersion
        /// of -1 means the key was absent or was itself -1.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; } = "1";

        [JsonProperty("dataVersion")]
        public long DataVersion { get; set; } = -1;

        [JsonProperty("classId")]
        public string Id { get; set; }


        [JsonProperty("className")]
        public string Name { get; set; }

        [JsonProperty("source")]
        public StoreSource Source { get; set; }

        [JsonProperty("cardNumberStart")]
        public long CardNumberStart { get; set; }

        [JsonProperty("groupList")]
        public ObservableCollection<SGroupModel> Groups { get; set; } = new ObservableCollection<SGroupModel>();

        [JsonProperty("studentList")]
        public ObservableCollection<SStudentModel> Students { get; set; } = new ObservableCollection<SStudentModel>();

        [JsonProperty("classType")]
        public ClassType ClassType { get; set; } = ClassType.行政班;

        public bool IsCloudLoaded { get; set; }

        /// <summary>
        /// Ensures Groups has at least one entry, creating "第1组" with a 32-character hex Guid id
        /// when it is empty, then moves any student whose GroupId matches no group id into the
        /// first group. Example: with groups A and B, a student with GroupId C ends up with A's id.
        /// The groups' own Students collections are not touched.
        /// </summary>
        public void InitEmptyGroup()
        {
            var group = Groups.FirstOrDefault();
            if (group == null)
            {
                group = new SGroupModel
                {
                    Id = System.Guid.NewGuid().ToString("N"),
                    Name = "第1组"
                };
                Groups.Add(group);
            }

            foreach (var stu in Students)
            {
                var item = Groups.FirstOrDefault(g => string.Equals(g.Id, stu.GroupId));
                if (item == null)
                    stu.GroupId = group.Id;
            }
        }
    }
}
