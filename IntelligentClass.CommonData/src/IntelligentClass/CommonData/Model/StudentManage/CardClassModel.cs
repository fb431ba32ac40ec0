/*
 * Binds student card ids to students within one class, with JsonProperty mapping the JSON keys
 * cardInfo, user_id and card_id to these names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    public class CardClassModel
    {
        [JsonProperty("classId")]
        public string ClassId { get; set; }

        [JsonProperty("cardInfo")]
        public List<CardStudentModel> CardStudents { get; set; }
    }

    public class CardStudentModel
    {
        [JsonProperty("user_id")]
        public string StudentId { get; set; }
        [JsonProperty("card_id")]
        public string CardId { get; set; }
    }
}
