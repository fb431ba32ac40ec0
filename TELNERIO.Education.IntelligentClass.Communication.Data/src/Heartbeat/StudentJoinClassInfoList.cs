/*
 * Keeps a flat list of per-student class records and applies pad and pen binding rules to it
 * directly, with no lock, so threads sharing one instance have to serialise access themselves.
 * Binding clears a device from every other record before assigning it, and release clears one kind
 * of binding. The count members report how many records hold a non-blank pad or pen id. Lookups
 * match by student id and use the first record found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;


namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 学生上课信息的列表
    /// </summary>
    [ProtoContract]
    public class StudentJoinClassInfoList:List<StudentJoinClassInfo>
    {
       /// <summary>
        /// 设置学生和终端的对应关系
        /// </summary>
        /// <param name="studentId">学生id</param>
        /// <param name="associatedDeviceId">要配对的终端id</param>
        /// <param name="studentTerminalType">配对的终端类型</param>
        public void SetTerminalAssociate(string studentId,string associatedDeviceId,StudentTerminalType studentTerminalType)
        {
            // There is no blank-device check here. Passing an empty string sets every holder of ""
            // to "" and then gives the target "", so it acts as a release for that student.
            var student = this.FirstOrDefault(s => studentId.Equals(s.StudentId));
            if (student == null)
            {
                return;
            }
            if (studentTerminalType == StudentTerminalType.Pad)
            {
                // Holders are collected with ToList before they are cleared, and the target is
                // assigned last. Example: with A holding P1 and B unbound, binding B to P1 leaves
                // A empty and B with P1.
                var bindStudents = this.Where(s => associatedDeviceId.Equals(s.AssociatedTerminalId)).ToList();
                if (bindStudents != null)
                {
                    foreach (var student1 in bindStudents)
                    {
                        student1.AssociatedTerminalId = string.Empty;
                    }
                }
                student.AssociatedTerminalId = associatedDeviceId;
            }
            else if (studentTerminalType == StudentTerminalType.BluetoothPen)
            {
                // Applies the same clear-then-assign order to AssociatedPenId. Terminal types
                // other than Pad and BluetoothPen change nothing.
                var bindStudents = this.Where(s => associatedDeviceId.Equals(s.AssociatedPenId)).ToList();
                if (bindStudents != null)
                {
                    foreach (var student1 in bindStudents)
                    {
                        student1.AssociatedPenId = string.Empty;
                    }
                }
                student.AssociatedPenId = associatedDeviceId;
            }
        }

        /// <summary>
        /// 释放学生的配额
        /// </summary>
        /// <param name="studentId"></param>
        public void ReleaseStudentQuota(string studentId,StudentTerminalType studentTerminalType)
        {
            // Clears only the requested kind of binding on the first matching record. Unknown
            // students and other terminal types are ignored.
            var student = this.FirstOrDefault(s => studentId.Equals(s.StudentId));
            if (student == null)
            {
                return;
            }
            if (studentTerminalType == StudentTerminalType.Pad)
            {
                student.AssociatedTerminalId = string.Empty;
            }
            else if (studentTerminalType == StudentTerminalType.BluetoothPen)
            {
                student.AssociatedPenId = string.Empty;
            }
        }

        /// <summary>
        /// 判断学生是否关联学生机
        /// </summary>
        /// <param name="studentId"></param>
        /// <returns></returns>
        public bool StudentIsAssociatedTerminal(string studentId,StudentTerminalType studentTerminalType)
        {
            // Returns true only when the requested kind of id is non-blank. An unknown student, or
            // a type other than Pad and BluetoothPen, gives false.
            var student = this.FirstOrDefault(s => s.StudentId.Equals(studentId));
            if (student == null)
            {
                return false;
            }
            if (studentTerminalType == StudentTerminalType.Pad)
            {
                if (!string.IsNullOrWhiteSpace(student.AssociatedTerminalId))
                {
                    return true;
                }
            }
            else if (studentTerminalType == StudentTerminalType.BluetoothPen)
            {
                if (!string.IsNullOrWhiteSpace(student.AssociatedPenId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 关联平板的终端数
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public int AssociatedPadCount
        {
            get
            {
                // Null records are skipped, and empty or whitespace ids count as unbound.
                return this.Count(item=>item!=null&&!string.IsNullOrWhiteSpace(item.AssociatedTerminalId));
            }
        }


        /// <summary>
        /// 关联手宝的终端数
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public int AssociatedPenCount
        {
            get
            {
                return this.Count(item => item != null && !string.IsNullOrWhiteSpace(item.AssociatedPenId));
            }
        }

        /// <summary>
        /// 根据终端类型获取关联的终端数
        /// </summary>
        /// <param name="studentTerminalType"></param>
        /// <returns></returns>
        public int GetAssociatedTerminalCount(StudentTerminalType studentTerminalType)
        {
            // Any terminal type other than Pad and BluetoothPen yields 0.
            var count = 0;
            if (studentTerminalType == StudentTerminalType.Pad)
            {
                count = AssociatedPadCount;
            }
            else if (studentTerminalType == StudentTerminalType.BluetoothPen)
            {
                count = AssociatedPenCount;
            }
            return count;
        }

        /// <summary>
        /// 通过学生id和终端类型获取这个学生绑定的同类终端id
        /// </summary>
        /// <param name="studentId"></param>
        /// <param name="studentTerminalType"></param>
        /// <returns></returns>
        public string GetTerminalIdByStudentId(string studentId, StudentTerminalType studentTerminalType)
        {
            // Returns the stored id unchanged, so it is null for a record never bound. Unknown
            // students and other terminal types get string.Empty.
            var student = this.FirstOrDefault(s => s.StudentId.Equals(studentId));
            if (student == null)
            {
                return string.Empty;
            }
            if (studentTerminalType == StudentTerminalType.Pad)
            {
                return student.AssociatedTerminalId;
            }
            else if (studentTerminalType == StudentTerminalType.BluetoothPen)
            {
                return student.AssociatedPenId;
            }
            return string.Empty;
        }

        /// <summary>
        /// 判断学生是否存在
        /// </summary>
        /// <param name="studentId"></param>
        /// <returns></returns>
        public bool IsStudentExist(string studentId)
        {
            // Existence needs only a record with this id; its bindings play no part.
            var student = this.FirstOrDefault(s => s.StudentId.Equals(studentId));
            if (student == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 正在使用中的学生配额数
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public uint CountOfStudentQuotaInPadUse
        {
            get
            {
                // Count is never negative, so the cast to uint keeps its value.
                var count = this.Count(s => !string.IsNullOrWhiteSpace(s.AssociatedTerminalId));
                return (uint)count;
            }
        }


        /// <summary>
        /// 正在使用中的学生配额数
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public uint CountOfStudentQuotaInPenUse
        {
            get
            {
                // Counts records whose pen id is not null, empty or whitespace; the cast keeps the
                // value unchanged.
                var count = this.Count(s => !string.IsNullOrWhiteSpace(s.AssociatedPenId));
                return (uint)count;
            }
        }


    }
}
