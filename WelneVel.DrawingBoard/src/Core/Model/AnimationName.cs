/*
 * Builds a lookup from each designer item kind listed in the constructor to its text label, filled
 * once when an instance is created.
 */
using System.Collections.Generic;

namespace WelneVel.DrawingBoard.Core.Model
{
    public class AnimationName
    {
        /// <summary>
        /// Filled by the constructor, so a new instance is never empty.
        /// </summary>
        private Dictionary<DesignerItemType, string> animationNameCache = new Dictionary<DesignerItemType, string>();

        public Dictionary<DesignerItemType, string> AnimationNameCache
        {
            get { return animationNameCache; }
            // The setter swaps in a whole dictionary, so the constructor's entries are lost unless
            // the new dictionary also holds them.
            set { animationNameCache = value; }
        }
         
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so each kind can appear only
        /// once in this list. Reading a kind that was not added throws KeyNotFoundException through
        /// the indexer, while TryGetValue simply returns false.
        /// </summary>
        public AnimationName()
        {
            AnimationNameCache.Add(DesignerItemType.TextEditor, "文本框");
            AnimationNameCache.Add(DesignerItemType.TestQuestion, "试题");
            AnimationNameCache.Add(DesignerItemType.Table, "表格");
            AnimationNameCache.Add(DesignerItemType.Shape, "图形");
            AnimationNameCache.Add(DesignerItemType.Line, "线性图形");
            AnimationNameCache.Add(DesignerItemType.PlateContent, "内容板式");
            AnimationNameCache.Add(DesignerItemType.PlateImage, "图片板式");
            AnimationNameCache.Add(DesignerItemType.PlateMedia, "视频板式");
            AnimationNameCache.Add(DesignerItemType.Image, "图片文件");
            AnimationNameCache.Add(DesignerItemType.Media, "视频文件");
            AnimationNameCache.Add(DesignerItemType.Flash, "Flash文件");
            AnimationNameCache.Add(DesignerItemType.Audio, "音频文件");
            AnimationNameCache.Add(DesignerItemType.Other, "其它文件");
            AnimationNameCache.Add(DesignerItemType.Group, "组合");
            AnimationNameCache.Add(DesignerItemType.Resource, "资源");
            AnimationNameCache.Add(DesignerItemType.MathFomulor, "数学公式");
            AnimationNameCache.Add(DesignerItemType.ReferenceMaterials, "教材课件");
            AnimationNameCache.Add(DesignerItemType.EnglishCard, "英语学习卡片");
            AnimationNameCache.Add(DesignerItemType.ResourceType, "家校帮上传资源");
            AnimationNameCache.Add(DesignerItemType.Eduelement, "edux课件元素");
            AnimationNameCache.Add(DesignerItemType.TirResType, "互动资源");
            AnimationNameCache.Add(DesignerItemType.Url, "网址链接");
            AnimationNameCache.Add(DesignerItemType.Text, "文本");
        }

    }
}
