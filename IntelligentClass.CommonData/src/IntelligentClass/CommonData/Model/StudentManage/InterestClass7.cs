/*
 * Holds a 7.0 interest group as read from the group_list reply and converts it into the shared
 * InterestClass model used by the 3.0 code. The conversion copies Id, Name and Description, sets
 * Type to "0", and leaves every other field at its default, including Students, which the loaders
 * fill later.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    /// <summary>
    /// 7.0兴趣分组班级
    /// </summary>
    public class InterestClass7
    {
        /// <summary>
        /// 班级ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 班级描述
        /// </summary>
        public string Description { get; set; }
    }

    public static class InterestClass7Extensions
    {
        /// <summary>
        /// 转目三体通用模型
        /// </summary>
        /// <param name="class7"></param>
        /// <returns></returns>
        public static InterestClass ToInterestClass(this InterestClass7 class7)
        {
            return new InterestClass()
            {
                Id = class7.Id,
                Name = class7.Name,
                Description = class7.Description,
                Type = "0"
            };
        }

        /// <summary>
        /// Converts the entries in order, one InterestClass per entry; an empty list gives an empty
        /// result.
        /// </summary>
        public static List<InterestClass> ToInterestClassList(this List<InterestClass7> list)
        {
            List<InterestClass> result = new List<InterestClass>();
            foreach (InterestClass7 item in list)
            {
                result.Add(item.ToInterestClass());
            }
            return result;
        }
    }
}
