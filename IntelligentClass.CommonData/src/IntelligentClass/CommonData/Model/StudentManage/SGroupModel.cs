/*
 * Describes one student group: only Id, Name and IsDefault go to JSON, while Students and
 * StudentCount exist only in memory.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    public class SGroupModel
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("IsDefault")]
        public bool IsDefault { get; set; }

        [JsonIgnore]
        public ObservableCollection<SStudentModel> Students { get; set; } = new ObservableCollection<SStudentModel>();

        /// <summary>
        /// Computed from Students on each read, so it follows the collection.
        /// </summary>
        [JsonIgnore]
        public int StudentCount => Students.Count;
    }
}
