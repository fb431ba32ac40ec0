/*
 * Holds one resource entry read by Json.NET from the keys named in its JsonProperty attributes,
 * and exposes it to bindings through the change notifications inherited from NotifyBase. Each
 * mapped setter compares the new value with the stored one and returns early when they match, so
 * notifications fire only on real changes. Setters whose values feed computed members (FileName,
 * TitleEx, ExtensionEx, DropBoard and the explicit FID) also notify those members. A second group
 * of unmapped properties carries client-side state: download and existence flags, the drop point
 * and board, and the active network task.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Core.PageManager;
using WelneVel.Transports;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// 资源模型。
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ResourceModel : NotifyBase, IControlledResource
    {
        /// <summary>
        /// Appends Extension to Title unless Title already ends with it; Path.GetExtension returns
        /// the extension with its dot, Trim strips the dot, and the comparison is case-sensitive:
        /// Title "lesson.ppt" with Extension "ppt" gives "lesson.ppt", Title "lesson" gives
        /// "lesson.ppt", and Title "lesson.PPT" gives "lesson.PPT.ppt". Title must be non-null when
        /// this is read, because Path.GetExtension returns null for null and Trim is then called on
        /// that result.
        /// </summary>
        public string FileName
        {
            get
            {
                if (Path.GetExtension(this.Title).Trim(new[] { '.' }) == this.Extension)
                {
                    return this.Title;
                }

                // A null Extension gives Title followed by a trailing dot, while an empty
                // Extension with an extension-less Title takes the branch above and returns Title
                // unchanged.
                return this.Title + "." + this.Extension;
            }
        }

        #region private vars.
        /// <summary>
        /// Backing fields for the JSON-mapped properties below; every assignment to them in this
        /// class goes through the matching setter, so each change raises its notification.
        /// </summary>
        private string resource_id;
        private string shared_id;
        private string classfiiton_id;
        private int collected_count;
        private string course_id;
        private string create_time;
        private string creator_id;
        private string creator_name;
        private int download_count;
        private string download_url;
        private string file_id;
        private string file_extension;
        private string file_length;
        private string intro;
        private string md5;
        private string modify_time;
        private string preview_url;
        private string rating;
        private int rating_count;
        private string thumbnail_url;
        private string title;
        private int view_count;
        private int? is_share;
        private int? is_collect;
        private string sh_show_space_url;
        private string sub_file_ext;
        private string filelength;
        private string source;
        private string h5_data;
        #endregion

        #region json member.
        /// <summary>
        /// The payload must carry the key given in the attribute, not the C# property name; if the
        /// key is absent, Json.NET leaves the field at its default value.
        /// </summary>
        [JsonProperty("resId")]
        public string Id
        {
            get { return resource_id; }
            set
            {
                // Ordinal comparison is case-sensitive and treats null and empty as different
                // values, so changing only letter case still raises a notification; every string
                // setter in this class follows the same pattern.
                if (string.Equals(resource_id, value, StringComparison.Ordinal))
                    return;

                resource_id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        [JsonProperty("shareId")]
        public string SharedId
        {
            get { return shared_id; }
            set
            {
                if (string.Equals(shared_id, value, StringComparison.Ordinal))
                    return;

                shared_id = value;
                RaisePropertyChanged(() => SharedId);
            }
        }

        [JsonProperty("classfiitonId")]
        public string ClassfiitonId
        {
            get { return classfiiton_id; }
            set
            {
                if (string.Equals(classfiiton_id, value, StringComparison.Ordinal))
                    return;

                classfiiton_id = value;
                RaisePropertyChanged(() => ClassfiitonId);
            }
        }

        [JsonProperty("collectedCount")]
        public int CollectedCount
        {
            get { return collected_count; }
            set
            {
                // Counters are plain ints, so a null or non-numeric value under these keys makes
                // the Json.NET conversion fail instead of leaving the counter at zero.
                if (collected_count == value)
                    return;

                collected_count = value;
                RaisePropertyChanged(() => CollectedCount);
            }
        }

        [JsonProperty("courseId")]
        public string CourseId
        {
            get { return course_id; }
            set
            {
                if (string.Equals(course_id, value, StringComparison.Ordinal))
                    return;

                course_id = value;
                RaisePropertyChanged(() => CourseId);
            }
        }

        [JsonProperty("createTime")]
        public string CreateTime
        {
            get { return create_time; }
            set
            {
                if (string.Equals(create_time, value, StringComparison.Ordinal))
                    return;

                create_time = value;
                RaisePropertyChanged(() => CreateTime);
            }
        }

        [JsonProperty("creatorId")]
        public string CreatorId
        {
            get { return creator_id; }
            set
            {
                if (string.Equals(creator_id, value, StringComparison.Ordinal))
                    return;

                creator_id = value;
                RaisePropertyChanged(() => CreatorId);
            }
        }

        [JsonProperty("creatorName")]
        public string CreatorName
        {
            get { return creator_name; }
            set
            {
                if (string.Equals(creator_name, value, StringComparison.Ordinal))
                    return;

                creator_name = value;
                RaisePropertyChanged(() => CreatorName);
            }
        }

        /// <summary>
        /// 下载数。
        /// </summary>
        [JsonProperty("downCount")]
        public int DownloadCount
        {
            get { return download_count; }
            set
            {
                if (download_count == value)
                    return;

                download_count = value;
                RaisePropertyChanged(() => DownloadCount);
            }
        }

        /// <summary>
        /// 下载请求地址。
        /// </summary>
        [JsonProperty("downUrl")]
        public string DownloadUrl
        {
            get { return download_url; }
            set
            {
                if (string.Equals(download_url, value, StringComparison.Ordinal))
                    return;

                download_url = value;
                RaisePropertyChanged(() => DownloadUrl);
            }
        }

        [JsonProperty("fid")]
        public string FileId
        {
            get { return file_id; }
            set
            {
                if (string.Equals(file_id, value, StringComparison.Ordinal))
                    return;

                file_id = value;
                // Raises a notification under the fully qualified name of the explicit
                // IControlledResource.FID implementation, which returns FileId, so bindings on
                // that interface member refresh; this string must be updated if the interface or
                // its namespace is renamed.
                RaisePropertyChanged("WelneVel.App.Tools.Controls.Resource.IControlledResource.FID");
                RaisePropertyChanged(() => FileId);
            }
        }

        /// <summary>
        /// 文件扩展名。
        /// </summary>
        [JsonProperty("fileExt")]
        public string Extension
        {
            get { return file_extension; }
            set
            {
                if (string.Equals(file_extension, value, StringComparison.Ordinal))
                    return;

                // Extension feeds TitleEx, ExtensionEx and FileName, so all three are notified
                // before Extension itself.
                file_extension = value;
                RaisePropertyChanged(() => TitleEx);
                RaisePropertyChanged(() => ExtensionEx);
                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => Extension);
            }
        }

        /// <summary>
        /// 文件大小。
        /// </summary>
        [JsonProperty("fileSize")]
        public string Length
        {
            // Length comes from the fileSize key and is kept apart from Filelength, which is read
            // from the separate filelength key; neither is parsed as a number here.
            get { return file_length; }
            set
            {
                if (string.Equals(file_length, value, StringComparison.Ordinal))
                    return;

                file_length = value;
                RaisePropertyChanged(() => Length);
            }
        }

        /// <summary>
        /// 资源简介。
        /// </summary>
        [JsonProperty("intro")]
        public string Description
        {
            get { return intro; }
            set
            {
                if (string.Equals(intro, value, StringComparison.Ordinal))
                    return;

                intro = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// 文件MD5。
        /// </summary>
        [JsonProperty("md5")]
        public string MD5
        {
            get { return md5; }
            set
            {
                if (string.Equals(md5, value, StringComparison.Ordinal))
                    return;

                md5 = value;
                RaisePropertyChanged(() => MD5);
            }
        }

        [JsonProperty("modifyTime")]
        public string ModifyTime
        {
            get { return modify_time; }
            set
            {
                if (string.Equals(modify_time, value, StringComparison.Ordinal))
                    return;

                modify_time = value;
                RaisePropertyChanged(() => ModifyTime);
            }
        }

        [JsonProperty("previewUrl")]
        public string PreviewUrl
        {
            get { return preview_url; }
            set
            {
                if (string.Equals(preview_url, value, StringComparison.Ordinal))
                    return;

                preview_url = value;
                RaisePropertyChanged(() => PreviewUrl);
            }
        }

        [JsonProperty("score")]
        public string Rating
        {
            // The score arrives and is stored as a raw string, while RatingCount is an int, so the
            // two keys are converted differently.
            get { return rating; }
            set
            {
                if (string.Equals(rating, value, StringComparison.Ordinal))
                    return;

                rating = value;
                RaisePropertyChanged(() => Rating);
            }
        }

        [JsonProperty("scoreCount")]
        public int RatingCount
        {
            get { return rating_count; }
            set
            {
                if (rating_count == value)
                    return;

                rating_count = value;
                RaisePropertyChanged(() => RatingCount);
            }
        }

        /// <summary>
        /// 缩略图Url。
        /// </summary>
        [JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl
        {
            get { return thumbnail_url; }
            set
            {
                if (string.Equals(thumbnail_url, value, StringComparison.Ordinal))
                    return;

                thumbnail_url = value;
                RaisePropertyChanged(() => ThumbnailUrl);
            }
        }

        /// <summary>
        /// 标题。
        /// </summary>
        [JsonProperty("title")]
        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                // Title feeds TitleEx and FileName but not ExtensionEx, so only those two are
                // notified besides Title.
                RaisePropertyChanged(() => TitleEx);
                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => Title);
            }
        }

        [JsonProperty("viewCount")]
        public int ViewCount
        {
            get { return view_count; }
            set
            {
                if (view_count == value)
                    return;

                view_count = value;
                RaisePropertyChanged(() => ViewCount);
            }
        }

        [JsonProperty("isShare")]
        public int? IsShare
        {
            get { return is_share; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus 0 as different, so a
                // change from unset to 0 does raise a notification.
                if (Nullable.Equals(is_share, value))
                    return;

                is_share = value;
                RaisePropertyChanged(() => IsShare);
            }
        }

        [JsonProperty("isCollect")]
        public int? IsCollect
        {
            get { return is_collect; }
            set
            {
                if (Nullable.Equals(is_collect, value))
                    return;

                is_collect = value;
                RaisePropertyChanged(() => IsCollect);
            }
        }

        [JsonProperty("ShShowSpaceUrlare")]
        public string ShShowSpaceUrlare
        {
            get { return sh_show_space_url; }
            set
            {
                if (string.Equals(sh_show_space_url, value, StringComparison.Ordinal))
                    return;

                sh_show_space_url = value;
                RaisePropertyChanged(() => ShShowSpaceUrlare);
            }
        }

        /// <summary>
        /// 资源扩展名。如：TIR前缀为具体表现方式、教具；AV前缀为其它表现方式。
        /// </summary>
        [JsonProperty("subFileExt")]
        public string SubFileExt
        {
            get { return sub_file_ext; }
            set
            {
                if (string.Equals(sub_file_ext, value, StringComparison.Ordinal))
                    return;

                sub_file_ext = value;
                // ExtensionEx is the only computed member that reads SubFileExt, so it is the
                // single dependent notified here.
                RaisePropertyChanged(() => ExtensionEx);
                RaisePropertyChanged(() => SubFileExt);
            }
        }

        [JsonProperty("filelength")]
        public string Filelength
        {
            get { return filelength; }
            set
            {
                if (string.Equals(filelength, value, StringComparison.Ordinal))
                    return;

                filelength = value;
                RaisePropertyChanged(() => Filelength);
            }
        }

        [JsonProperty("source")]
        public string Source
        {
            get { return source; }
            set
            {
                if (string.Equals(source, value, StringComparison.Ordinal))
                    return;

                source = value;
                RaisePropertyChanged(() => Source);
            }
        }


        [JsonProperty("h5Data")]
        public string H5Data
        {
            get { return h5_data; }
            set
            {
                if (string.Equals(h5_data, value, StringComparison.Ordinal))
                    return;

                h5_data = value;
                RaisePropertyChanged(() => H5Data);
            }
        }


        #endregion json member.

        #region ext member.

        public string TitleEx
        {
            get
            {
                // Computes the same value as FileName with the same Path.GetExtension check, so
                // the examples and the non-null Title requirement there apply here too; it is
                // notified whenever Title or Extension changes.
                var demo = Path.GetExtension(Title).Trim(new[] { '.' });
                return demo == Extension ? Title : Title + "." + Extension;
            }
        }

        public string ExtensionEx
        {
            get
            {
                // Only an Extension of exactly lower-case "tir" is rewritten: with SubFileExt "x"
                // the result is "TIR_x", and with a null or empty SubFileExt it stays "tir"; any
                // other extension, including "TIR", is returned as it is.
                return Extension == "tir" ? ( string.IsNullOrEmpty(SubFileExt) ? Extension : "TIR_" + SubFileExt ) : Extension;
            }
        }
        #endregion ext member.

        /// <summary>
        /// Explicit implementation, reachable only through an IControlledResource reference; its
        /// change notification is raised by the FileId setter under its qualified name.
        /// </summary>
        string IControlledResource.FID { get { return FileId; } }

        /// <summary>
        /// 正在下载。
        /// </summary>
        private bool _isDownloading;
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            set
            {
                // Runtime flag outside serialization; the setter notifies only when the value
                // actually flips.
                if (_isDownloading != value)
                {
                    _isDownloading = value;
                    RaisePropertyChanged(() => IsDownloading);
                }
            }
        }

        /// <summary>
        /// 资源存在。
        /// </summary>
        private bool resIsExist;
        public bool ResIsExist
        {
            get
            {
                return resIsExist;
            }
            set
            {
                // Nothing in this class ties ResIsExist and ResIsNew together; callers set each
                // one separately.
                if (resIsExist != value)
                {
                    resIsExist = value;
                    RaisePropertyChanged(() => ResIsExist);
                }
            }
        }

        /// <summary>
        /// 资源存在且为最新
        /// </summary>
        private bool resIsNew;
        public bool ResIsNew
        {
            get
            {
                return resIsNew;
            }
            set
            {
                if (resIsNew != value)
                {
                    resIsNew = value;
                    RaisePropertyChanged(() => ResIsNew);
                }
            }
        }

        public bool ResIsAuthority
        {
            get
            {
                // IsAuthorized is called again on every read, and no setter in this class raises a
                // notification for ResIsAuthority, so a bound view sees a new value only when it
                // rereads the property or something else raises that change.
                return this.IsAuthorized();
            }
        }

        /// <summary>
        /// 拖拽到工具栏的坐标。
        /// </summary>
        private Point _dropPoint;

        public Point DropPoint
        {
            get { return _dropPoint; }
            set
            {
                // The static Equals boxes both Points and compares X and Y by value, so assigning
                // the same coordinates again changes nothing and raises no notification.
                if (Equals(_dropPoint, value)) return;
                _dropPoint = value;
                RaisePropertyChanged(() => DropPoint);
            }
        }

        /// <summary>
        /// 拖拽到工具栏的时展示板。
        /// </summary>
        public CourseBoard DropBoard
        {
            get
            {
                // Picks the board whose PageGuid equals BoardID and falls back to
                // Course.Instance.CurrentBoard when none matches, for example when BoardID names a
                // board no longer in BoardList; the lookup is repeated on every read, not cached.
                var board = Course.Instance.BoardList.FirstOrDefault(b => b.PageGuid == BoardID);
                return board ?? Course.Instance.CurrentBoard;
            }
        }

        private string _boardID;
        public string BoardID
        {
            get { return _boardID; }
            set
            {
                if (string.Equals(_boardID, value, StringComparison.Ordinal)) return;
                _boardID = value;
                // DropBoard is derived from BoardID, so it is notified along with BoardID itself.
                RaisePropertyChanged(() => DropBoard);
                RaisePropertyChanged(() => BoardID);
            }
        }
        /// <summary>
        /// 网络任务对象，使用后必须赋 null。
        /// </summary>
        private INetTask netTask;
        public INetTask NetTask
        {
            get { return netTask; }
            set
            {
                // The static Equals compares the task references unless the task type overrides
                // Equals; setting the property back to null raises a notification only when a task
                // was held.
                if (Equals(netTask, value)) return;
                netTask = value;
                RaisePropertyChanged(() => NetTask);
            }
        }
    }
}
