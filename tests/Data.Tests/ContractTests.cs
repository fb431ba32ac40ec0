/*
 * Checks what the classroom data contracts keep on each wire by copying values through
 * protobuf-net and Json.NET and asserting on the copies. It also drives the binding methods of
 * ClassInteractiveInfo and StudentJoinClassInfoList on small lists built by the helpers. The
 * binding tests trace one list through a sequence of calls, so each assertion depends on the steps
 * before it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ProtoBuf;
using TELNERIO.Education.IntelligentClass.Communication.Data;
using TELNERIO.Education.IntelligentClass.Communication.Data.Command;
using TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat;
using Xunit;

namespace Data.Tests
{
    /// <summary>
    /// Classroom contracts of 010: protobuf and JSON wire forms, and the student-terminal binding
    /// rules of the class lists.
    /// </summary>
    public class ContractTests
    {
        /// <summary>
        /// Returns a new object read back from the serialized bytes. The stream is rewound first
        /// because Deserialize reads from the current position.
        /// </summary>
        private static T Proto<T>(T value)
        {
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, value);
                ms.Position = 0;
                return Serializer.Deserialize<T>(ms);
            }
        }

        /// <summary>
        /// Same round trip through a JSON string, so only members that Json.NET both writes and
        /// reads survive.
        /// </summary>
        private static T Json<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        private static StudentInteractiveInfo Student(string id, string pad = null, string pen = null) =>
            new StudentInteractiveInfo { StudentId = id, StudentName = "n" + id, AssociatedTerminalId = pad, AssociatePenId = pen };

        /// <summary>
        /// One group, g1, holds all the given students, and the collection initializer adds it to
        /// the class.
        /// </summary>
        private static ClassInteractiveInfo ClassOf(params StudentInteractiveInfo[] students) =>
            new ClassInteractiveInfo { new GroupInteractiveInfo { GroupId = "g1", Students = students.ToList() } };

        /// <summary>
        /// Fills both StudentList and ClassInteractiveInfo, so each wire form shows which of the
        /// two it carries.
        /// </summary>
        private static ClassBasicInfoCommandData BasicInfo() => new ClassBasicInfoCommandData
        {
            InteractiveId = "ia",
            ClassId = "c1",
            ComandGroupPort = 5000,
            MaxClientCount = 40,
            TeacherLoginType = (LoginType)2,
            RemoteControlType = RemoteControlType.DualDevice,
            StudentList = new StudentJoinClassInfoList { new StudentJoinClassInfo { StudentId = "s1", AssociatedTerminalId = "T1" } },
            ClassInteractiveInfo = ClassOf(Student("s1", "T1", "P1")),
        };

        [Fact]
        public void ClassBasicInfo_ProtobufCarriesInteractiveInfo_JsonCarriesStudentList()
        {
            var proto = Proto(BasicInfo());
            Assert.Equal(("ia", "c1", (ushort)5000, 40u), (proto.InteractiveId, proto.ClassId, proto.ComandGroupPort, proto.MaxClientCount));
            Assert.Equal(((LoginType)2, RemoteControlType.DualDevice), (proto.TeacherLoginType, proto.RemoteControlType));
            var student = proto.ClassInteractiveInfo.GetAllStudents().Single();
            Assert.Equal(("s1", "T1", "P1"), (student.StudentId, student.AssociatedTerminalId, student.AssociatePenId));
            // Protobuf leaves StudentList out, while JSON below leaves ClassInteractiveInfo out
            // and names StudentId as sId.
            Assert.Null(proto.StudentList);

            var json = Json(BasicInfo());
            Assert.Equal("T1", json.StudentList.Single().AssociatedTerminalId);
            Assert.Null(json.ClassInteractiveInfo);
            Assert.Contains("\"sId\":\"s1\"", JsonConvert.SerializeObject(BasicInfo()));
        }

        [Fact]
        public void ClassDetailInfo_RoundTripsStudentListBothWays()
        {
            var data = new ClassDetailInfoCommandData
            {
                InteractiveId = "ia",
                StudentList = new StudentJoinClassInfoList { new StudentJoinClassInfo { StudentId = "s1", GroupId = "g1", AssociatedPenId = "P1" } },
            };
            // Here StudentList survives both forms, so the same checks run on each copy.
            foreach (var copy in new[] { Proto(data), Json(data) })
            {
                var student = copy.StudentList.Single();
                Assert.Equal(("ia", "s1", "g1", "P1"), (copy.InteractiveId, student.StudentId, student.GroupId, student.AssociatedPenId));
            }
        }

        [Fact]
        public void NetworkMonitor_ProtobufCarriesAdditionalContract()
        {
            var monitor = new NetworkMonitor(OperationType.Operation, (OperationSource)3, (OperationModule)4)
            {
                Additional = new StudentJoinClassInfo { StudentId = "s1" },
            };

            var copy = Proto(monitor);

            Assert.Equal((OperationType.Operation, (OperationSource)3, (OperationModule)4), (copy.OperationType, copy.OperationSource, copy.OperationModule));
            // Additional comes back from protobuf as a StudentJoinClassInfo, keeping its runtime
            // type as well as its values.
            Assert.Equal("s1", Assert.IsType<StudentJoinClassInfo>(copy.Additional).StudentId);
        }

        [Fact]
        public void ClassInteractiveInfo_SetTerminalAssociate_OnePadAndOnePenPerStudent()
        {
            var a = Student("a", "T1", "P1");
            var b = Student("b", pen: "P2");
            b.StudentQuotaStatusType = StudentQuotaStatusType.Reuse;
            var info = ClassOf(a, b);

            // Binding T1 to b takes it off a, leaving "", and moves b from Reuse to Available.
            info.SetTerminalAssociate("b", "T1", StudentTerminalType.Pad);
            Assert.Equal(("", "T1", StudentQuotaStatusType.Available), (a.AssociatedTerminalId, b.AssociatedTerminalId, b.StudentQuotaStatusType));

            a.StudentQuotaStatusType = StudentQuotaStatusType.Reuse;
            // Binding a pen moves P2 from b to a but leaves a's Reuse status as it was, unlike the
            // pad binding above.
            info.SetTerminalAssociate("a", "P2", StudentTerminalType.BluetoothPen);
            Assert.Equal(("P2", "", StudentQuotaStatusType.Reuse), (a.AssociatePenId, b.AssociatePenId, a.StudentQuotaStatusType));

            // A blank terminal id and an unknown student change nothing. The counts stay at one
            // pad (b on T1) and one pen (a on P2).
            info.SetTerminalAssociate("a", " ", StudentTerminalType.Pad);
            info.SetTerminalAssociate("nobody", "T9", StudentTerminalType.Pad);
            Assert.Equal((1, 1), (info.AssociatedPadCount, info.AssociatedPenCount));
            Assert.Equal("T1", info.GetTerminalIdByStudentId("b", StudentTerminalType.Pad));
        }

        [Fact]
        public void ClassInteractiveInfo_ReleaseAndReuse_ClearOnlyTheirBinding()
        {
            var a = Student("a", "T1", "P1");
            var b = Student("b", "T2", "P2");
            var info = ClassOf(a, b);

            // Releasing the pen clears only AssociatePenId, so a keeps T1.
            info.ReleaseStudentQuota("a", StudentTerminalType.BluetoothPen);
            Assert.Equal(("T1", ""), (a.AssociatedTerminalId, a.AssociatePenId));
            Assert.True(info.StudentIsAssociatedPad("a"));
            Assert.False(info.StudentIsAssociatedPen("a"));

            // Reuse clears b's pad but not its pen, and sets the status to Reuse.
            info.Reuse("b");
            Assert.Equal(("", "P2", StudentQuotaStatusType.Reuse), (b.AssociatedTerminalId, b.AssociatePenId, b.StudentQuotaStatusType));

            info.ReuseAllStudents();
            // No pad remains bound, and only b's P2 remains as a pen, since a's pen was released
            // above.
            Assert.Equal((0, 1), (info.CountOfStudentQuotaInPadUse, info.CountOfStudentQuotaInPenUse));
            Assert.All(info.GetAllStudents(), s => Assert.Equal(StudentQuotaStatusType.Reuse, s.StudentQuotaStatusType));
        }

        [Fact]
        public void StudentJoinClassInfoList_BindingRules()
        {
            var list = new StudentJoinClassInfoList
            {
                new StudentJoinClassInfo { StudentId = "a", AssociatedTerminalId = "T1", AssociatedPenId = "P1" },
                new StudentJoinClassInfo { StudentId = "b" },
            };

            // As with the class list, binding T1 and P1 to b clears them from a.
            list.SetTerminalAssociate("b", "T1", StudentTerminalType.Pad);
            list.SetTerminalAssociate("b", "P1", StudentTerminalType.BluetoothPen);
            Assert.Equal(new[] { "", "T1" }, list.Select(s => s.AssociatedTerminalId));
            Assert.Equal(new[] { "", "P1" }, list.Select(s => s.AssociatedPenId));

            list.ReleaseStudentQuota("b", StudentTerminalType.Pad);
            Assert.False(list.StudentIsAssociatedTerminal("b", StudentTerminalType.Pad));
            Assert.True(list.StudentIsAssociatedTerminal("b", StudentTerminalType.BluetoothPen));
            // After b's pad is released, only its pen P1 is counted, and no student has a phone.
            Assert.Equal((0, 1, 0), (list.GetAssociatedTerminalCount(StudentTerminalType.Pad), list.GetAssociatedTerminalCount(StudentTerminalType.BluetoothPen), list.GetAssociatedTerminalCount(StudentTerminalType.Phone)));
        }

        [Fact]
        public void HonorRollCommand_GlobalAnswersEveryone_SpecifiedOnlyItsTargets()
        {
            var command = new HonorRollCommand { CommandTargetType = CommandTargetType.Global };
            // Global needs a response from any student id.
            Assert.True(command.IsNeedToResponseCommand("s1"));

            command.CommandTargetType = CommandTargetType.Specified;
            // Specified with no target list answers no one.
            Assert.False(command.IsNeedToResponseCommand("s1"));
            command.CommandTargetList = new List<string> { "s1" };
            // With s1 in the list, s1 is answered, also on a protobuf copy, and s2 is not.
            Assert.True(Proto(command).IsNeedToResponseCommand("s1"));
            Assert.False(command.IsNeedToResponseCommand("s2"));
        }
    }
}
