using System;
using System.Collections.Generic;
using System.Windows;

namespace IntelligentClass.CommonData.Model.StudentManage
{
    /// <summary>
    /// 兴趣分组班级
    /// </summary>
    public class InterestClass : ObservableObject
    {
        /// <summary>
        /// Set to "0" for groups converted from 7.0; otherwise taken from the 3.0 response.
        /// </summary>
        public string Type { get; set; }
        public string CourseCode { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 班级ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 班主任名称
        /// </summary>
        public string TeacherName { get; set; }
        /// <summary>
        /// 班主任Id
        /// </summary>
        public string TeacherId { get; set; }
        /// <summary>
        /// 班级人数
        /// </summary>
        public int UserCount { get; set; }
        /// <summary>
        /// 根据年级、班级生成的名称 例：3（2）班
        /// </summary>
        public string ClassName
        {
            get
            {
                // Built from the two numbers: GradeNum 3 and ClassNum 2 give "3(2)班". Classes
                // built from 7.0 groups set neither number, so they read "0(0)班".
                return GradeNum + "(" + ClassNum + ")班";
            }
        }
        /// <summary>
        /// 年级号
        /// </summary>
        public int GradeNum { get; set; }
        /// <summary>
        /// 班级序号
        /// </summary>
        public int ClassNum { get; set; }
        /// <summary>
        /// 创建时间 "2019-01-29 00:00:00"
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 所属学校Id
        /// </summary>
        public string SchoolId { get; set; }

        /// <summary>
        /// 　课程Id
        /// </summary>
        public string CourseId { get; set; }
        /// <summary>
        /// 　课程名称
        /// </summary>
        public string CourseName { get; set; }
        /// <summary>
        /// 　课时Id
        /// </summary>
        public string LessonId { get; set; }
        /// <summary>
        /// 　课时名称
        /// </summary>
        public string LessonName { get; set; }
        /// <summary>
        /// 总学科id
        /// </summary>
        public string SubjUnionId { get; set; }
        /// <summary>
        /// 最后更新时间
        /// </summary>
        public string ModifyTime { get; set; }

        /// <summary>
        /// 是否已经和云端匹配
        /// </summary>
        private bool _isCloudLoaded;
        /// <summary>
        /// Set by the roster loaders once a reply has been parsed. A failed request leaves it
        /// unchanged.
        /// </summary>
        public bool IsCloudLoaded
        {
            get
            {
                return _isCloudLoaded;
            }
            set
            {
                _isCloudLoaded = value;
                // Raises a change notification on every set, even when the value is unchanged, so
                // bound views refresh when a roster load completes.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 班级学生
        /// </summary>
        public List<InterestStudent> Students { get; set; }

        /// <summary>
        /// 分组列表(班级观察中使用)
        /// </summary>
        public List<InterestGroup> Groups { get; set; }
        /// <summary>
        /// 班级总乐豆数
        /// </summary>
        public int ClassMemberCoins { get; set; }
        /// <summary>
        /// 班级卡识别条码规则
        /// </summary>
        public string BarCodeRules { get; set; }
        /// <summary>
        /// 是否启用 (0, "启用"), (1, "停用"), (2, "暂行"), (3, "修课/选课");
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 学段ID (ZX501产品线)
        /// </summary>
        public string LearnPeriodId { get; set; }
        /// <summary>
        /// 学科年级
        /// </summary>
        public string SubjGradeId { get; set; }
        /// <summary>
        /// 虚拟班级班主任Id,多个以“，”分割
        /// </summary>
        public string TeacherIds { get; set; }
        /// <summary>
        /// 班级Code
        /// </summary>
        public string ClassCode { get; set; }
        /// <summary>
        /// 班级学期ID
        /// </summary>
        public string SemesterId { get; set; }
    }

}
