/*
 * Describes one node of a textbook's chapter tree: the JSON gives each node its parent id and
 * depth, while Children and IsExpanded are left for code that builds and shows the tree in memory.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace IntelligentClass.CommonData.Model
{
    /// <summary>
    /// Depth and SortNum are int, so a JSON null for either fails deserialization, while IsLeaf and
    /// Status stay text. Children starts null and is not serialized, and ObservableCollection lets
    /// a bound view see added nodes.
    /// </summary>
    [Serializable]
    public class Chapter
    {
        /// <summary>
        /// 章节ID
        /// </summary>
        [JsonProperty("chapterId")]
        public string ChapterId { get; set; }

        /// <summary>
        /// 章节标题
        /// </summary>
        [JsonProperty("chapterTitle")]
        public string ChapterTitle { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        [JsonProperty("chapterPid")]
        public string ChapterPId { get; set; }

        /// <summary>
        /// 父级标题
        /// </summary>
        [JsonProperty("chapterPtitle")]
        public string ChapterPtitle { get; set; }

        /// <summary>
        /// 教材ID
        /// </summary>
        [JsonProperty("textbookId")]
        public string TextbookId { get; set; }

        /// <summary>
        /// 当前章节层级
        /// </summary>
        [JsonProperty("depth")]
        public int Depth { get; set; }

        /// <summary>
        /// 是否叶子节点
        /// </summary>
        [JsonProperty("isLeaf")]
        public string IsLeaf { get; set; }

        /// <summary>
        /// 当前章节节点排序
        /// </summary>
        [JsonProperty("sortNum")]
        public int SortNum { get; set; }

        /// <summary>
        /// 当前章节状态
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// 当前章节创建时间
        /// </summary>
        [JsonProperty("createTime")]
        public string CreateTime { get; set; }

        #region 扩展属性

        //子章节列表
        [JsonIgnore]
        /// <summary>
        /// 子章节列表
        /// </summary>
        public ObservableCollection<Chapter> Children { get; set; }

        /// <summary>
        /// Expansion state lives only in memory, and JsonIgnore keeps it out of saved and received
        /// JSON, so each freshly deserialized chapter starts collapsed (false).
        /// </summary>
        [JsonIgnore]
        public bool IsExpanded { get; set; }

        #endregion

    }
}
