/*
 * Video clip on the timeline that adds file name, rotation, volume, source dimensions and a
 * detached flag to the inherited timing. It also prepares the timeline strip. UnitWidth sizes one
 * 40-pixel-high thumbnail tile from the video's aspect ratio, and CanvasBackgroundViewPort uses
 * that as its tiling rectangle. CanvasBackgroundImage follows the first entry of ImageList
 * whenever that collection changes. Properties marked BsonIgnore, including the thumbnails, are
 * not stored by LiteDB.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model {
    /// <summary>
    /// 视频裁切模型
    /// </summary>
    public class CutVideoModel : BaseTimeModel {
        private string fileName;
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName {
            get {
                return this.fileName;
            }
            set {
                if(string.Equals(this.fileName, value)) {
                    return;
                }
                this.fileName = value;
                // AudioPicName is computed from the file name, so it is announced together with
                // it.
                this.OnPropertyChanged(nameof(this.AudioPicName));
                this.OnPropertyChanged(nameof(FileName));
            }
        }

        private int rotate = 0;
        /// <summary>
        /// 角度
        /// </summary>
        public int Rotate {
            get {
                return this.rotate;
            }
            set {
                if(this.rotate == value) {
                    return;
                }
                this.rotate = value;
                this.OnPropertyChanged(nameof(Rotate));
            }
        }

        private double volume = 1d;
        /// <summary>
        /// 音量
        /// </summary>
        public double Volume {
            get {
                return this.volume;
            }
            set {
                if(this.volume == value) {
                    return;
                }
                this.volume = value;
                this.OnPropertyChanged(nameof(Volume));
            }
        }

        /// <summary>
        /// Plain source dimensions without change notification; UnitWidth reads them.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// -1 marks the tile width as not yet computed.
        /// </summary>
        private int _unitWidth = -1;
        /// <summary>
        /// 根据视频高宽计算出来的单位宽度
        /// </summary>
        [BsonIgnore]
        public int UnitWidth {
            get {
                if(this._unitWidth < 0) {
                    // Width that keeps the aspect ratio at height 40: a 1920 by 1080 video gives
                    // 40 / 1080 * 1920 = 71.1, truncated to 71. The result is cached, so Width and
                    // Height must be set before the first read, and later changes are not picked
                    // up.
                    this._unitWidth = (int) ((40d / this.Height) * this.Width);
                }
                return this._unitWidth;
            }
        }

        /// <summary>
        /// 图片列表
        /// </summary>
        [BsonIgnore]
        public ObservableCollection<VideoImageModel> ImageList { get; } = new ObservableCollection<VideoImageModel>();

        /// <summary>
        /// Canvas需要的可视区域
        /// </summary>
        [BsonIgnore]
        public Rect CanvasBackgroundViewPort {
            get {
                // One tile at the origin, UnitWidth wide and 40 high, matching the height used in
                // UnitWidth.
                return new Rect(0, 0, this.UnitWidth, 40);
            }
        }

        private BitmapImage canvasBackgroundImage;
        [BsonIgnore]
        public BitmapImage CanvasBackgroundImage {
            get {
                return this.canvasBackgroundImage;
            } set {
                if(object.Equals(this.canvasBackgroundImage, value)) {
                    return;
                }
                this.canvasBackgroundImage = value;
                this.OnPropertyChanged(nameof(this.CanvasBackgroundImage));
            }
        }

        /// <summary>
        /// 音频图片
        /// </summary>
        [BsonIgnore]
        public string AudioPicName {
            get {
                // A file named clip.mp4 yields clip.png.
                return Path.GetFileNameWithoutExtension(this.FileName) + ".png";
            }
        }

        private bool isDetached = false;
        /// <summary>
        /// 这个是否是分离出来的视频
        /// </summary>
        public bool IsDetached {
            get {
                return this.isDetached;
            }
            set {
                if(this.isDetached == value) {
                    return;
                }
                this.isDetached = value;
                this.OnPropertyChanged(nameof(IsDetached));
            }
        }

        public CutVideoModel() {
            // Subscribed in the constructor so the background follows the thumbnail list from the
            // start.
            this.ImageList.CollectionChanged += this.ImageList_CollectionChanged;
        }

        private void ImageList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Any add, remove, replace or reset re-reads the first item; when the list becomes
            // empty, the previous background stays.
            if(this.ImageList.Count > 0) {
                this.CanvasBackgroundImage = this.ImageList.First().BitmapImage;
            }
        }

        private void OnImageListChanged() {
            if(this.ImageList.Count > 0) {
                this.CanvasBackgroundImage = this.ImageList.First().BitmapImage;
            }
        }
    }
}
