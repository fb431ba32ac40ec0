/*
 * Holds one cloud resource record in JSON form and raises change notifications so WPF bindings
 * follow every edit. Opt-in serialization means only members marked JsonProperty are read or
 * written; CreateTimeEx, ModifyTimeEx, TitleExt, NetTask and IsDownLoading exist only on the
 * client. Each setter returns early when the value is unchanged. Setters whose value feeds a
 * computed property also notify that property, so changing Title, FileExt or ProductName refreshes
 * TitleExt, and changing CreateTime or ModifyTime refreshes its formatted form.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using WelneVel.CommonUtils;
using WelneVel.Transports;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// 教育云资源实体模型，用于数据交互（JSON序列化或自定义序列化）
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class EduCloudResourceModel : NotifyBase
    {
        /// <summary>
        /// Every string property here follows the same pattern: an ordinal, case-sensitive
        /// comparison with the current value (null equals null) skips both the assignment and
        /// PropertyChanged when nothing changed.
        /// </summary>
        private string _ChapterId;

        /// <summary>
        /// 章节id
        /// </summary>
        [JsonProperty("chapterId")]
        public string ChapterId
        {
            get { return _ChapterId; }
            set
            {
                if (string.Equals(_ChapterId, value, StringComparison.Ordinal)) return;
                _ChapterId = value;
                this.RaisePropertyChanged("ChapterId");
            }
        }
        private string _ChapterName;

        [JsonProperty("chapterName")]
        public string ChapterName
        {
            get { return _ChapterName; }
            set
            {
                if (string.Equals(_ChapterName, value, StringComparison.Ordinal)) return;
                _ChapterName = value;
                this.RaisePropertyChanged("ChapterName");
            }
        }

        private string _ClassificationId;

        [JsonProperty("classificationId")]
        public string ClassificationId
        {
            get { return _ClassificationId; }
            set
            {
                if (string.Equals(_ClassificationId, value, StringComparison.Ordinal)) return;
                _ClassificationId = value;
                this.RaisePropertyChanged("ClassificationId");
            }
        }
        private string _ClassificationName;

        [JsonProperty("classificationName")]
        public string ClassificationName
        {
            get { return _ClassificationName; }
            set
            {
                if (string.Equals(_ClassificationName, value, StringComparison.Ordinal)) return;
                _ClassificationName = value;
                this.RaisePropertyChanged("ClassificationName");
            }
        }
        private string _Collect;

        [JsonProperty("collect")]
        public string Collect
        {
            get { return _Collect; }
            set
            {
                if (string.Equals(_Collect, value, StringComparison.Ordinal)) return;
                _Collect = value;
                this.RaisePropertyChanged("Collect");
            }
        }
        /// <summary>
        /// Counts such as this one are typed as string, so any arithmetic or numeric sorting must
        /// parse them first.
        /// </summary>
        private string _CollectedCount;

        [JsonProperty("collectedCount")]
        public string CollectedCount
        {
            get { return _CollectedCount; }
            set
            {
                if (string.Equals(_CollectedCount, value, StringComparison.Ordinal)) return;
                _CollectedCount = value;
                this.RaisePropertyChanged("CollectedCount");
            }
        }
        private string _CommentCount;

        [JsonProperty("commentCount")]
        public string CommentCount
        {
            get { return _CommentCount; }
            set
            {
                if (string.Equals(_CommentCount, value, StringComparison.Ordinal)) return;
                _CommentCount = value;
                this.RaisePropertyChanged("CommentCount");
            }
        }
        private string _CreateTime;

        [JsonProperty("createTime")]
        public string CreateTime
        {
            get { return _CreateTime; }
            set
            {
                if (string.Equals(_CreateTime, value, StringComparison.Ordinal)) return;
                _CreateTime = value;
                // CreateTimeEx has no backing field and is recomputed on each read, so it must be
                // notified here for its bindings to pick up the new raw value.
                this.RaisePropertyChanged("CreateTimeEx");
                this.RaisePropertyChanged("CreateTime");
            }
        }
        /// <summary>
        /// Display form of CreateTime, worked out on every read and never serialized.
        /// </summary>
        public string CreateTimeEx
        {
            get
            {
                DateTime result;
                // DateTime.TryParse follows the current culture; a value it accepts is shown as
                // year-month-day with the time of day dropped.
                if (DateTime.TryParse(this.CreateTime, out result))
                    return string.Format("{0:yyyy-MM-dd}", result);
                else
                {
                    // Fallback for text that does not parse: keep everything before the first
                    // space, so "abc def" gives "abc". Text with no space is returned whole, and a
                    // null CreateTime yields -1 here and is returned as null.
                    var spaceIndex = CreateTime == null ? -1 : CreateTime.IndexOf(' ');
                    if (spaceIndex < 0) return CreateTime;
                    return CreateTime.Substring(0, spaceIndex);
                }
            }
        }

        private string _ModifyTime;

        /// <summary>
        /// 课件更新时间
        /// </summary>
        [JsonProperty("modifyTime")]
        public string ModifyTime
        {
            get { return _ModifyTime; }
            set
            {
                if (string.Equals(_ModifyTime, value, StringComparison.Ordinal)) return;
                _ModifyTime = value;
                // ModifyTimeEx is derived from ModifyTime, so it is notified together with it.
                this.RaisePropertyChanged("ModifyTimeEx");
                this.RaisePropertyChanged("ModifyTime");
            }
        }
        /// <summary>
        /// Turns ModifyTime into a string of digits running from year down to seconds, with no
        /// separators; not serialized.
        /// </summary>
        public string ModifyTimeEx
        {
            get
            {
                DateTime result;
                if (DateTime.TryParse(this.ModifyTime, out result))
                    return string.Format("{0:yyyyMMddHHmmss}", result);
                else
                {
                    // When ModifyTime is null or does not parse, each read returns a fresh random
                    // GUID string, so two reads never give the same value.
                    return Guid.NewGuid().ToString();
                }
            }
        }

        private string _DownCount;

        [JsonProperty("downCount")]
        public string DownCount
        {
            get { return _DownCount; }
            set
            {
                if (string.Equals(_DownCount, value, StringComparison.Ordinal)) return;
                _DownCount = value;
                this.RaisePropertyChanged("DownCount");
            }
        }
        private string _DownloadUrl;

        [JsonProperty("downloadUrl")]
        public string DownloadUrl
        {
            get { return _DownloadUrl; }
            set
            {
                if (string.Equals(_DownloadUrl, value, StringComparison.Ordinal)) return;
                _DownloadUrl = value;
                this.RaisePropertyChanged("DownloadUrl");
            }
        }
        private string _Fid;

        [JsonProperty("fid")]
        public string Fid
        {
            get { return _Fid; }
            set
            {
                if (string.Equals(_Fid, value, StringComparison.Ordinal)) return;
                _Fid = value;
                this.RaisePropertyChanged("Fid");
            }
        }
        private string _FileExt;

        [JsonProperty("fileExt")]
        public string FileExt
        {
            get { return _FileExt; }
            set
            {
                if (string.Equals(_FileExt, value, StringComparison.Ordinal)) return;
                _FileExt = value;
                // TitleExt compares against FileExt and appends it, so its binding is refreshed as
                // well.
                this.RaisePropertyChanged("TitleExt");
                this.RaisePropertyChanged("FileExt");
            }
        }
        private string _fileName;

        /// <summary>
        /// 课件原始名称，如果上传后修改了名称，这里不会变
        /// </summary>
        [JsonProperty("fileName")]
        public string fileName
        {
            get { return _fileName; }
            set
            {
                if (string.Equals(_fileName, value, StringComparison.Ordinal)) return;
                _fileName = value;
                this.RaisePropertyChanged("fileName");
            }
        }
        private string _FileLength;

        [JsonProperty("fileLength")]
        public string FileLength
        {
            get { return _FileLength; }
            set
            {
                if (string.Equals(_FileLength, value, StringComparison.Ordinal)) return;
                _FileLength = value;
                this.RaisePropertyChanged("FileLength");
            }
        }
        private string _FileSize;

        [JsonProperty("fileSize")]
        public string FileSize
        {
            get { return _FileSize; }
            set
            {
                if (string.Equals(_FileSize, value, StringComparison.Ordinal)) return;
                _FileSize = value;
                this.RaisePropertyChanged("FileSize");
            }
        }
        private string _ProductCode;

        [JsonProperty("productCode")]
        public string ProductCode
        {
            get { return _ProductCode; }
            set
            {
                if (string.Equals(_ProductCode, value, StringComparison.Ordinal)) return;
                _ProductCode = value;
                this.RaisePropertyChanged("ProductCode");
            }
        }
        private string _ProductName;

        /// <summary>
        /// 课件名称，即客户端本地打开课件后保存的课件名
        /// </summary>
        [JsonProperty("productName")]
        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (string.Equals(_ProductName, value, StringComparison.Ordinal)) return;
                _ProductName = value;
                // TitleExt reads the extension of ProductName, so it is notified alongside
                // ProductName.
                this.RaisePropertyChanged("TitleExt");
                this.RaisePropertyChanged("ProductName");
            }
        }
        private string _ImageUrl;

        [JsonProperty("imageUrl")]
        public string ImageUrl
        {
            get { return _ImageUrl; }
            set
            {
                if (string.Equals(_ImageUrl, value, StringComparison.Ordinal)) return;
                _ImageUrl = value;
                this.RaisePropertyChanged("ImageUrl");
            }
        }
        private string _Intro;

        [JsonProperty("intro")]
        public string Intro
        {
            get { return _Intro; }
            set
            {
                if (string.Equals(_Intro, value, StringComparison.Ordinal)) return;
                _Intro = value;
                this.RaisePropertyChanged("Intro");
            }
        }
        private string _Title;

        [JsonProperty("title")]
        public string Title
        {
            get { return _Title; }
            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal)) return;
                _Title = value;
                // TitleExt returns or embeds Title, so it is notified too.
                this.RaisePropertyChanged("TitleExt");
                this.RaisePropertyChanged("Title");
            }
        }
        private List<string> _ThumbnailUrlList;

        [JsonProperty("thumbnailUrlList")]
        public List<string> ThumbnailUrlList
        {
            get { return _ThumbnailUrlList; }
            set
            {
                // List<string> does not override Equals, so this is a reference check. Assigning a
                // different list with the same items still notifies, while adding to or removing
                // from the current list in place raises nothing.
                if (object.Equals(_ThumbnailUrlList, value)) return;
                _ThumbnailUrlList = value;
                this.RaisePropertyChanged("ThumbnailUrlList");
            }
        }
        private string _H5Data;

        [JsonProperty("h5Data")]
        public string H5Data
        {
            get { return _H5Data; }
            set
            {
                if (string.Equals(_H5Data, value, StringComparison.Ordinal)) return;
                _H5Data = value;
                this.RaisePropertyChanged("H5Data");
            }
        }
        private string _Score;

        [JsonProperty("score")]
        public string Score
        {
            get { return _Score; }
            set
            {
                if (string.Equals(_Score, value, StringComparison.Ordinal)) return;
                _Score = value;
                this.RaisePropertyChanged("Score");
            }
        }
        private string _Marks;

        [JsonProperty("marks")]
        public string Marks
        {
            get { return _Marks; }
            set
            {
                if (string.Equals(_Marks, value, StringComparison.Ordinal)) return;
                _Marks = value;
                this.RaisePropertyChanged("Marks");
            }
        }
        private string _UserId;

        [JsonProperty("userId")]
        public string UserId
        {
            get { return _UserId; }
            set
            {
                if (string.Equals(_UserId, value, StringComparison.Ordinal)) return;
                _UserId = value;
                this.RaisePropertyChanged("UserId");
            }
        }
        private string _UserName;

        [JsonProperty("userName")]
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (string.Equals(_UserName, value, StringComparison.Ordinal)) return;
                _UserName = value;
                this.RaisePropertyChanged("UserName");
            }
        }

        private List<string> _ResIdList;

        /// <summary>
        /// 可以返回avatar(头像)
        /// </summary>
        [JsonProperty("resIdList")]
        public List<string> ResIdList
        {
            get { return _ResIdList; }
            set
            {
                // Same reference comparison as ThumbnailUrlList: only assigning another list
                // instance, or null, raises ResIdList.
                if (object.Equals(_ResIdList, value)) return;
                _ResIdList = value;
                this.RaisePropertyChanged("ResIdList");
            }
        }
        private string _PreviewUrl;

        [JsonProperty("previewUrl")]
        public string PreviewUrl
        {
            get { return _PreviewUrl; }
            set
            {
                if (string.Equals(_PreviewUrl, value, StringComparison.Ordinal)) return;
                _PreviewUrl = value;
                this.RaisePropertyChanged("PreviewUrl");
            }
        }
        private string _QuoteCount;

        [JsonProperty("quoteCount")]
        public string QuoteCount
        {
            get { return _QuoteCount; }
            set
            {
                if (string.Equals(_QuoteCount, value, StringComparison.Ordinal)) return;
                _QuoteCount = value;
                this.RaisePropertyChanged("QuoteCount");
            }
        }
        private string _ViewCount;
        [JsonProperty("viewCount")]
        public string ViewCount
        {
            get { return _ViewCount; }
            set
            {
                if (string.Equals(_ViewCount, value, StringComparison.Ordinal)) return;
                _ViewCount = value;
                this.RaisePropertyChanged("ViewCount");
            }
        }

        /// <summary>
        /// Not marked JsonProperty, so it stays out of serialization; it holds whatever INetTask
        /// other code attaches to this record.
        /// </summary>
        INetTask netTask;
        public INetTask NetTask { get { return this.netTask; } set
            {
                // object.Equals returns early for the same instance or when both are null, so
                // reassigning the current task raises nothing.
                if (object.Equals(this.netTask, value)) return;
                this.netTask = value;
                this.RaisePropertyChanged("NetTask");
            }
        }
        /// <summary>
        /// 标题、后缀合并后的结果
        /// </summary>
        public string TitleExt
        {
            get
            {
                // Path.GetExtension keeps the leading dot and returns null for a null ProductName,
                // which ?? turns into empty; Trim('.') strips the dots before a case-sensitive
                // comparison with FileExt. Example: ProductName "lesson.pptx" with FileExt "pptx"
                // gives "pptx" == "pptx", so Title is returned as is.
                if ((Path.GetExtension(this.ProductName) ?? string.Empty).Trim('.') == FileExt)
                    return Title;
                // Otherwise Title and FileExt are joined with a dot. ProductName "lesson.pptx"
                // with FileExt "PPTX" gives "Title.PPTX", and a null FileExt formats as empty, so
                // Title "Intro" becomes "Intro.".
                return string.Format("{0}.{1}", Title, FileExt);
            }
        }

        /// <summary>
        /// Client-side download flag, excluded from JSON; the setter raises IsDownLoading only when
        /// the value actually flips.
        /// </summary>
        bool isDownLoading;

        public bool IsDownLoading
        {
            get { return this.isDownLoading; }
            set
            {
                if (this.isDownLoading == value) return;
                this.isDownLoading = value;
                this.RaisePropertyChanged("IsDownLoading");
            }
        }
    }
}
