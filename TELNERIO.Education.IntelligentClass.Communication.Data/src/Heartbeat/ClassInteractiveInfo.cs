/*
 * Holds a class as a list of groups and tracks which student is bound to which pad and which pen.
 * Each public member takes the private lock before it reads or changes bindings. Every lookup goes
 * through AllStudents, which flattens the groups into a fresh list of the same student objects, so
 * changes made to its entries land in the groups themselves. Binding a device through
 * SetTerminalAssociate first clears it from every other student, so that device ends up on one
 * student only. Pad binding also marks the quota Available, while Reuse and ReuseAllStudents mark
 * it Reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;


namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 班级互动信息，包含平板等终端与学生绑定
    /// </summary>
    [ProtoContract]
    public class ClassInteractiveInfo:List<GroupInteractiveInfo>
    {
        /// <summary>
        /// 内部锁对象，保证公开方法获取结果的原子性防止结果不一致
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        private object innerSynlock = new object();

        /// <summary>
        /// 获取班级内的所有学生
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        private List<StudentInteractiveInfo> AllStudents 
        {
            // Each call builds a new list by appending every group's Students in group order. Null
            // groups and groups with a null Students list are skipped, so an empty class yields an
            // empty list, not null.
            get
            {
                var list = new List<StudentInteractiveInfo>();
                foreach (var item in this)
                {
                    if (item!=null&&item.Students!=null)
                    {
                        // AddRange copies references, so the entries are the same
                        // StudentInteractiveInfo objects the groups hold, and setting their fields
                        // changes the class data.
                        list.AddRange(item.Students);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// 获取班级所有学生信息列表
        /// </summary>
        /// <returns></returns>
        public List<StudentInteractiveInfo> GetAllStudents()
        {
            List<StudentInteractiveInfo> students = null;
            // The lock covers only the building of the snapshot list. The caller can enumerate the
            // returned list freely, but its entries are still shared objects that later calls may
            // change.
            lock (innerSynlock)
            {
                students = AllStudents;
            }
            return students;
        }

        /// <summary>
        /// 设置学生和终端的对应关系
        /// </summary>
        /// <param name="studentId">学生id</param>
        /// <param name="associatedDeviceId">要配对的终端id</param>
        /// <param name="studentTerminalType">配对的终端类型</param>
        public void SetTerminalAssociate(string studentId,string associatedDeviceId,StudentTerminalType studentTerminalType)
        {
            lock (innerSynlock)
            {
                // A blank or whitespace device id is rejected before any lookup, so this call can
                // never clear existing bindings.
                if (string.IsNullOrWhiteSpace(associatedDeviceId))
                {
                    return;
                }
                //将已绑定该终端的学生设置未绑定，防止重复绑定
                var students = AllStudents;
                // Matches with string Equals against each StudentId and takes the first hit in
                // group order. An unknown student leaves every binding untouched, including
                // another student's hold on this device.
                var student = students.FirstOrDefault(s => studentId.Equals(s.StudentId));
                if (student == null)
                {
                    return;
                }
                if (studentTerminalType==StudentTerminalType.Pad)
                {
                    // ToList collects the current holders before their ids are cleared. The target
                    // is assigned only after that, so a target that already held the device still
                    // ends up bound. Example: A holds P1 and B is bound to P1, so A ends with an
                    // empty id and B ends with P1.
                    var bindStudents = students.Where(s => associatedDeviceId.Equals(s.AssociatedTerminalId)).ToList();
                    if (bindStudents!=null)
                    {
                        foreach (var student1 in bindStudents)
                        {
                            student1.AssociatedTerminalId = string.Empty;
                        }
                    }
                    student.AssociatedTerminalId = associatedDeviceId;
                    // Only pad binding marks the quota Available, which undoes the Reuse state
                    // that Reuse and ReuseAllStudents set.
                    student.StudentQuotaStatusType = StudentQuotaStatusType.Available;
                }
                else if(studentTerminalType == StudentTerminalType.BluetoothPen)
                {
                    // Pen binding follows the same clear-then-assign order on AssociatePenId but
                    // leaves the quota status as it was. Any other terminal type changes nothing.
                    var bindStudents = students.Where(s => associatedDeviceId.Equals(s.AssociatePenId)).ToList();
                    if (bindStudents != null)
                    {
                        foreach (var student1 in bindStudents)
                        {
                            student1.AssociatePenId = string.Empty;
                        }
                    }
                    student.AssociatePenId = associatedDeviceId;
                }
            }
        }

        /// <summary>
        /// 释放学生的配额
        /// </summary>
        /// <param name="studentId"></param>
        public void ReleaseStudentQuota(string studentId, StudentTerminalType studentTerminalType)
        {
            lock (innerSynlock)
            {
                // Releasing clears only the id of the given kind and leaves StudentQuotaStatusType
                // alone, so a student in Reuse state stays in it. An unknown student or another
                // terminal type is a no-op.
                var student = AllStudents.FirstOrDefault(s => studentId.Equals(s.StudentId));
                if (student == null)
                {
                    return;
                }
                if (studentTerminalType == StudentTerminalType.Pad)
                {
                    student.AssociatedTerminalId = string.Empty;
                }
                else if(studentTerminalType == StudentTerminalType.BluetoothPen)
                {
                    student.AssociatePenId = string.Empty;
                }
            }

        }

        /// <summary>
        /// 判断学生是否关联平板
        /// </summary>
        /// <param name="studentId"></param>
        /// <returns></returns>
        public bool StudentIsAssociatedPad(string studentId)
        {
            lock (innerSynlock)
            {
                // An empty or whitespace terminal id counts as not bound, the same as a missing
                // student.
                var student = AllStudents.FirstOrDefault(s => s.StudentId.Equals(studentId));
                if (student != null && !string.IsNullOrWhiteSpace(student.AssociatedTerminalId))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断学生是否关联手宝
        /// </summary>
        /// <param name="studentId"></param>
        /// <returns></returns>
        public bool StudentIsAssociatedPen(string studentId)
        {
            lock (innerSynlock)
            {
                // Follows the same rule as StudentIsAssociatedPad, applied to AssociatePenId.
                var student = AllStudents.FirstOrDefault(s => s.StudentId.Equals(studentId));
                if (student != null && !string.IsNullOrWhiteSpace(student.AssociatePenId))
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
                lock (innerSynlock)
                {
                    // Counts entries across all groups whose pad id is not null, empty or
                    // whitespace. A student listed in two groups is counted twice, because
                    // AllStudents keeps repeats.
                    return AllStudents.Count(s => !string.IsNullOrWhiteSpace(s.AssociatedTerminalId));
                }
            }
        }


        /// <summary>
        /// 获取关联手宝的数量
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public int AssociatedPenCount
        {
            get
            {
                lock (innerSynlock)
                {
                    return AllStudents.Count(s => !string.IsNullOrWhiteSpace(s.AssociatePenId));
                }
            }
        }
        

        /// <summary>
        /// 通过学生id和终端类型获取这个学生绑定的同类终端id
        /// </summary>
        /// <param name="studentId"></param>
        /// <param name="studentTerminalType"></param>
        /// <returns></returns>
        public string GetTerminalIdByStudentId(string studentId, StudentTerminalType studentTerminalType)
        {
            lock (innerSynlock)
            {
                // Returns the stored id as it is, which is null for a student never bound and
                // empty after a release. Unknown students, and terminal types other than Pad and
                // BluetoothPen, get string.Empty.
                var student = AllStudents.FirstOrDefault(s => s.StudentId.Equals(studentId));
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
                    return student.AssociatePenId;
                }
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
            lock (innerSynlock)
            {
                // True when any group lists a student with this id, whether or not a device is
                // bound.
                var student = AllStudents.FirstOrDefault(s=>s.StudentId.Equals(studentId));
                return student != null;
            }
        }

        /// <summary>
        /// 正在使用中的学生配额数
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public int CountOfStudentQuotaInPadUse
        {
            get
            {
                lock (innerSynlock)
                {
                    // Uses the same rule as AssociatedPadCount, so both properties return the same
                    // number.
                    return AllStudents.Count(s => !string.IsNullOrWhiteSpace(s.AssociatedTerminalId));
                }
            }
        }

        /// <summary>
        /// 正在使用中的学生配额数
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public int CountOfStudentQuotaInPenUse
        {
            get
            {
                lock (innerSynlock)
                {
                    return AllStudents.Count(s => !string.IsNullOrWhiteSpace(s.AssociatePenId));
                }
            }
        }

        /// <summary>
        /// 通过学生id复用其配额
        /// </summary>
        /// <param name="studentId"></param>
        public void Reuse(string studentId)
        {
            lock (innerSynlock)
            {
                // Clears only the pad binding and marks the student Reuse, keeping any pen
                // binding. A later pad SetTerminalAssociate sets the status back to Available.
                var student = AllStudents.FirstOrDefault(s => studentId.Equals(s.StudentId));
                if (student == null)
                {
                    return;
                }
                student.AssociatedTerminalId = string.Empty;
                student.StudentQuotaStatusType = StudentQuotaStatusType.Reuse;
            }
        }

        /// <summary>
        /// 将学生全部复用
        /// </summary>
        public void ReuseAllStudents()
        {
            lock (innerSynlock)
            {
                // Applies the Reuse change to every student in every group under one lock, so the
                // other locked members never observe a partly reset class.
                AllStudents.ForEach(s =>
                    {
                        s.AssociatedTerminalId = string.Empty;
                        s.StudentQuotaStatusType = StudentQuotaStatusType.Reuse;
                    });
            }
        }

    }
}
