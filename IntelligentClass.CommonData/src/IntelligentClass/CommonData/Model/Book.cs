/*
 * Holds one textbook record read from JSON, with each JSON key mapped by JsonProperty, plus
 * members added on top of those fields: a shortened display name, the chapter list and an index.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace IntelligentClass.CommonData.Model
{
    /// <summary>
    /// Serializable marks the type for runtime serializers, while the Newtonsoft mapping comes from
    /// the JsonProperty attributes.
    /// </summary>
    [Serializable]
    public class Book
    {
        [JsonProperty("createTime")]
        public string CreateTime { get; set; }

        [JsonProperty("editionId")]
        public string EditionId { get; set; }

        [JsonProperty("editionName")]
        public string EditionName { get; set; }

        /// <summary>
        /// 当前教材唯一ID
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("periodId")]
        public string PeriodId { get; set; }

        [JsonProperty("periodName")]
        public string PeriodName { get; set; }

        [JsonProperty("subjectId")]
        public string SubjectId { get; set; }

        [JsonProperty("subjectName")]
        public string SubjectName { get; set; }

        /// <summary>
        /// 教材ID
        /// </summary>
        [JsonProperty("textbookId")]
        public string TextbookId { get; set; }

        /// <summary>
        /// 教财名称
        /// </summary>
        [JsonProperty("textbookName")]
        public string TextbookName { get; set; }

        /// <summary>
        /// 当前账户ID
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// 当前账户名称
        /// </summary>
        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("volumeId")]
        public string VolumeId { get; set; }

        [JsonProperty("volumeName")]
        public string VolumeName { get; set; }

        /// <summary>
        /// IsOwner arrives as a string, not a bool, so any check on it works on text.
        /// </summary>
        [JsonProperty("isOwner")]
        public string IsOwner { get; set; }

        /// <summary>
        /// Drops the first two characters of TextbookName, so a name of six characters yields its
        /// last four. A null name gives null, and a name shorter than two characters makes
        /// Substring throw. Having only a getter, it is written when a Book is serialized but
        /// skipped when one is read.
        /// </summary>
        public string DisplayName => TextbookName?.Substring(2);

        #region 附加属性
        /// <summary>
        /// JsonIgnore applies to Chapters despite the comments between them, so chapters are never
        /// written to or read from the book JSON and stay null until code fills them.
        /// </summary>
        [JsonIgnore]
        //章节列表
        /// <summary>
        /// 章节列表
        /// </summary>
        public List<Chapter> Chapters { get; set; }

        //当前教材对应在电子课本中的下标
        /// <summary>
        /// 当前教材对应在电子课本中的下标
        /// </summary>
        public int DBIndex { get; set; }

        #endregion

    }
}
