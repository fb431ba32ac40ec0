/*
 * Mirrors one 7.0 group member, with snake_case property names matching the reply keys, and
 * converts it into the shared InterestStudent model that the loaders store on each InterestClass.
 */
using System.Collections.Generic;
using System.Windows;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    /// <summary>
    /// 班级学生
    /// </summary>
    public class InterestStudent7 : ObservableObject
    {
        public string user_id { get; set; }

        public string user_type { get; set; }

        public string sno { get; set; }

        public string account { get; set; }

        public string user_name { get; set; }

        public string group_role { get; set; }

        public string group_role_desc { get; set; }

        public string gender { get; set; }
    }

    public static class InterestStudent7Extensions
    {
        /// <summary>
        /// 转目三体通用模型
        /// </summary>
        /// <param name="student7"></param>
        /// <returns></returns>
        public static InterestStudent ToInterestStudent(this InterestStudent7 student7)
        {
            // Only user_id, group_role, user_name and user_type are carried over; sno, account,
            // group_role_desc and gender are dropped.
            return new InterestStudent()
            {
                Id = student7.user_id,
                GroupRole = student7.group_role,
                Name = student7.user_name,
                UserType = student7.user_type,
            };
        }

        /// <summary>
        /// Converts the members in order; _LoadInterestStudents7Async then removes the current user
        /// from the result.
        /// </summary>
        public static List<InterestStudent> ToInterestStudentList(this List<InterestStudent7> list)
        {
            List<InterestStudent> result = new List<InterestStudent>();
            foreach (InterestStudent7 item in list)
            {
                result.Add(item.ToInterestStudent());
            }
            return result;
        }
    }
}
