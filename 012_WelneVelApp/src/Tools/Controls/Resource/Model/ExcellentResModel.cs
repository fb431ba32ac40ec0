using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.Core.PageManager;
using WelneVel.Transports;

namespace WelneVel.App.Tools.Controls.Resource.Model
{
    /// <summary>
    /// 精品资源：one entry of the boutique list, keyed by ProductCode, with its download state.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ExcellentResModel : NotifyBase
    {
        private string productCode;
        private string title;
        private string extension;
        private string fid;
        private string downloadUrl;
        private long fileLength;
        private bool isDownloading;
        private bool resIsExist;
        private bool resIsNew;
        private Point dropPoint;
        private INetTask netTask;

        [JsonProperty("productCode")]
        public string ProductCode
        {
            get { return productCode; }
            set
            {
                if (string.Equals(productCode, value, StringComparison.Ordinal)) return;
                productCode = value;
                RaisePropertyChanged(() => ProductCode);
            }
        }

        [JsonProperty("title")]
        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                RaisePropertyChanged(() => TitleEx);
                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => Title);
            }
        }

        [JsonProperty("fileExt")]
        public string Extension
        {
            get { return extension; }
            set
            {
                if (string.Equals(extension, value, StringComparison.Ordinal)) return;
                extension = value;
                RaisePropertyChanged(() => TitleEx);
                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => Extension);
            }
        }

        [JsonProperty("fid")]
        public string Fid
        {
            get { return fid; }
            set
            {
                if (string.Equals(fid, value, StringComparison.Ordinal)) return;
                fid = value;
                RaisePropertyChanged(() => Fid);
            }
        }

        [JsonProperty("downloadUrl")]
        public string DownloadUrl
        {
            get { return downloadUrl; }
            set
            {
                if (string.Equals(downloadUrl, value, StringComparison.Ordinal)) return;
                downloadUrl = value;
                RaisePropertyChanged(() => DownloadUrl);
            }
        }

        /// <summary>
        /// 文件大小（字节）。
        /// </summary>
        [JsonProperty("fileLength")]
        public long FileLength
        {
            get { return fileLength; }
            set
            {
                if (fileLength == value) return;
                fileLength = value;
                RaisePropertyChanged(() => FileLength);
            }
        }

        /// <summary>
        /// Title with Extension appended unless Title already ends with it, as in ResourceModel.
        /// </summary>
        public string TitleEx
        {
            get { return Path.GetExtension(Title).Trim('.') == Extension ? Title : Title + "." + Extension; }
        }

        public string FileName
        {
            get { return TitleEx; }
        }

        public bool IsDownloading
        {
            get { return isDownloading; }
            set
            {
                if (isDownloading == value) return;
                isDownloading = value;
                RaisePropertyChanged(() => IsDownloading);
            }
        }

        public bool ResIsExist
        {
            get { return resIsExist; }
            set
            {
                if (resIsExist == value) return;
                resIsExist = value;
                RaisePropertyChanged(() => ResIsExist);
            }
        }

        public bool ResIsNew
        {
            get { return resIsNew; }
            set
            {
                if (resIsNew == value) return;
                resIsNew = value;
                RaisePropertyChanged(() => ResIsNew);
            }
        }

        /// <summary>
        /// 拖拽到白板的坐标。
        /// </summary>
        public Point DropPoint
        {
            get { return dropPoint; }
            set
            {
                if (Equals(dropPoint, value)) return;
                dropPoint = value;
                RaisePropertyChanged(() => DropPoint);
            }
        }

        public CourseBoard DropBoard
        {
            get { return Course.Instance.CurrentBoard; }
        }

        /// <summary>
        /// 网络任务对象，使用后必须赋 null。
        /// </summary>
        public INetTask NetTask
        {
            get { return netTask; }
            set
            {
                if (Equals(netTask, value)) return;
                netTask = value;
                RaisePropertyChanged(() => NetTask);
            }
        }
    }
}
