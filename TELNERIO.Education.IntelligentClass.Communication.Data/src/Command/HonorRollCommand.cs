/*
 * Describes an honor-roll award: which class-performance type it is, the points, a unique key, the
 * students who triggered it and the evaluation text. It also carries a sequence number and a
 * target scope. IsNeedToResponseCommand checks that scope against one terminal's id, so each
 * receiver decides for itself whether to act on a broadcast command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 光荣榜命令，包含在LoadExeOperData命令的ExecuterSubCommand子命令下
    /// </summary>
    [ProtoContract]
    public class HonorRollCommand: ICommandSequentialNumber, ICommandTargetScope
    {
        /// <summary>
        /// 命令序列号
        /// </summary>
        [JsonProperty("commandSeq")]
        [ProtoMember(1)]
        public long CommandSequentialNumber { get; set; }
        /// <summary>
        /// 命令作用域
        /// </summary>
        [JsonProperty("commandTargetType")]
        [ProtoMember(2)]
        public CommandTargetType CommandTargetType { get; set; }
        /// <summary>
        /// 命令作用域中涉及的目标列表
        /// </summary>
        [JsonProperty("commandTargetList")]
        [ProtoMember(3)]
        public List<string> CommandTargetList { get; set; }

        /// <summary>
        /// 光荣榜类型，1课堂表现，2课堂参与
        /// </summary>
        [JsonProperty("type")]
        [ProtoMember(4)]
        public int Type { get; set; }
        /// <summary>
        /// 加分
        /// </summary>
        [JsonProperty("score")]
        [ProtoMember(5)]
        public int Score { get; set; }
        /// <summary>
        /// 唯一标识
        /// </summary>
        [JsonProperty("unique")]
        [ProtoMember(6)]
        public string Unique { get; set; }

        /// <summary>
        /// 触发该课堂表现加分事件的学生
        /// </summary>
        [JsonProperty("studentIds")]
        [ProtoMember(7)]
        public List<string> StudentIds { get; set; }

        /// <summary>
        /// 评价内容
        /// </summary>
        [JsonProperty("content")]
        [ProtoMember(8)]
        public string Content { get; set; }

        /// <summary>
        /// 判断本终端是否响应该命令
        /// </summary>
        /// <param name="targetId"></param>
        /// <returns></returns>
        public bool IsNeedToResponseCommand(string targetId)
        {
            // A Global scope answers yes for every terminal, whatever CommandTargetList holds,
            // even if it is null.
            if (this.CommandTargetType == CommandTargetType.Global)
            {
                return true;
            }
            //判断命令范围类型，给出响应规则
            if (CommandTargetList == null || !CommandTargetList.Contains(targetId))
            {
                // For any other scope, a null list or a list without this exact id means the
                // terminal ignores the command. For example, with the list ["t1","t2"], target
                // "t3" returns false.
                return false;
            }
            // Reached only when the list contains targetId, compared with ordinary string
            // equality.
            return true;
        }
    }
}
