/*
 * Models interest classes in two shapes: InterestClass and InterestStudent for the app, and the
 * types ending in 7 for group JSON with snake_case keys, joined by extensions that filter and
 * convert the latter into the former.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    public class InterestClass
    {
        [JsonProperty("groupId")]
        public string Id { get; set; }

        [JsonProperty("groupName")]
        public string Name { get; set; }

        [JsonProperty("memberList")]
        public List<InterestStudent> Students { get; set; }

        /// <summary>
        /// Has no JsonProperty, so it is serialized under its own name IsCloudLoaded and defaults
        /// to false.
        /// </summary>
        public bool IsCloudLoaded { get; set; }
    }

    public class InterestStudent
    {
        [JsonProperty("personName")]
        public string Name { get; set; }

        [JsonProperty("personId")]
        public string Id { get; set; }

        /// <summary>
        /// Defaults to an empty string, so a student without a gender key has "" rather than null.
        /// </summary>
        [JsonProperty("gender")]
        public string Gender { get; set; } = "";

        [JsonProperty("userType")]
        public string UserType { get; set; }
    }

    /*
    兴趣班（7.0 1.13）
    一、如何区分兴趣班与考试分组：
    1、通过接口1.1接口获取到班级数据，然后通过freeselect_flag字段来区分兴趣班，""代表班级数据
    2、如果不使用接口1.1，而使用接口1.8，因为里面包含了班级和兴趣班数据的详细信息，那么可以直接通过group_type=4来区别兴趣班
     */

    public class InterestClass7
    {
        //班级数据兴趣班
        [JsonProperty("group_id")]
        public string GroupId { get; set; }

        [JsonProperty("group_name")]
        public string GroupName { get; set; }

        [JsonProperty("group_type")]
        public int GroupType { get; set; }

        [JsonProperty("admin_user_id")]
        public string AdminUserId { get; set; }

        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("avatar")]
        public string Avatar { get; set; }
    }

    public class InterestStudent7
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("user_id")]
        public string UserId { get; set; }
        [JsonProperty("role_type")]
        public string RoleType { get; set; }
        [JsonProperty("createtime")]
        public string Createtime { get; set; }
        [JsonProperty("updatetime")]
        public string Updatetime { get; set; }

        [JsonProperty("attr")]
        public Attr7 Attr7 { get; set; }

        /// <summary>
        /// Reads user_type from the nested attr object, and a missing attr gives null.
        /// </summary>
        [JsonIgnore]
        public string UserType => Attr7?.UserType;//用户身份 0:学生 1:老师
    }

    public class Attr7
    {
        [JsonProperty("user_type")]
        public string UserType { get; set; }
    }


    public static class InterestClass7Extensions
    {
        /// <summary>
        /// Keeps only groups whose GroupType is 4 and copies their id and name in input order,
        /// leaving Students null. For input types 1, 4 and 4 the result has two entries. A null
        /// list throws when ForEach is called on it.
        /// </summary>
        public static List<InterestClass> ToInterestClassList(this List<InterestClass7> class7List)
        {
            List<InterestClass> result = new List<InterestClass>();
            class7List.ForEach(class7 =>
            {
                if (class7.GroupType != 4)
                    return;
                result.Add(new InterestClass()
                {
                    Id = class7.GroupId,
                    Name = class7.GroupName,
                });
            });
            return result;
        }

        /// <summary>
        /// Keeps only members whose UserType is "0", so members with no attr or any other type are
        /// dropped. Each kept member gets Gender "1" whatever the source holds, and UserType stays
        /// unset on the result.
        /// </summary>
        public static List<InterestStudent> ToInterestStudentList(this List<InterestStudent7> student7List)
        {
            List<InterestStudent> result = new List<InterestStudent>();
            student7List.ForEach(student7 =>
            {
                if (student7.UserType != "0")
                    return;//老师
                result.Add(new InterestStudent()
                {
                    Id = student7.UserId,
                    Name = student7.Name,
                    Gender = "1",//默认男
                });
            });
            return result;
        }
    }
}
