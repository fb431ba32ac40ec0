/*
 * Holds the whole state of one video-editing draft and the timeline operations on it. Four
 * observable tracks (video, detached audio, music and effects), together with header, watermark
 * and export settings, form the document stored through LiteDB. Properties marked BsonIgnore or
 * JsonIgnore are left out of serialization and are recomputed from the tracks, TimeScale and
 * CurrentAxisTime. Zoom, cut, delete, copy, auto-fill and detach commands change the tracks and
 * push OperateHistory entries onto UndoStack. Undo and redo replay one entry in opposite
 * directions by swapping stored snapshots with live clip state. Positioning and player state go
 * out as named GlobalEvent events, and each UndoStack event writes the model back through
 * LiteDBW.DB.Update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using LiteDB;
using Newtonsoft.Json;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Extensions;
using WelneVel.App.Modules.Edit.Model.Effect;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using WelneVel.App.Controls;
using WelneVel.App.Properties;
using TELNERIO.Toolkit.MathCompute;
using TY.WPF.ToolKit.Imaging;
using System.Drawing;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using Color = System.Drawing.Color;
using Mdeia = System.Windows.Media;

namespace WelneVel.App.Modules.Edit.Model
{
    /// <summary>
    /// Notifications go out two ways: through OnPropertyChanged with nameof, and through the
    /// RaisePropertyChanged extension called with a property lambda. Many setters raise the names
    /// of derived properties such as ExportPath or IsShowDefaultSize before their own name, so
    /// bindings on the derived values re-read them.
    /// </summary>
    public class EditorModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each folder property returns an empty string while IsFirst is true. Otherwise it builds
        /// its path from App.BaseEditFolder and Id and calls CreateFolderIfNotExist on every read,
        /// not once. LocalVideo, Music, Header, Effect and CustomImage all sit under BaseFolder.
        /// </summary>
        [BsonIgnore]
        public string BaseFolder => IsFirst ? "" : App.BaseEditFolder.PathCombine(Id).CreateFolderIfNotExist() ;        //当前草稿文件夹存储路径

        [BsonIgnore]
        public string LocalVideoFolder => IsFirst ? "" : BaseFolder.PathCombine("LocalVideo").CreateFolderIfNotExist();                //当前草稿本地视频存储路径

        [BsonIgnore]
        public string MusicFolder => IsFirst ? "" : BaseFolder.PathCombine("Music").CreateFolderIfNotExist();                            //当前草稿音频存储路径

        [BsonIgnore]
        public string HeaderFolder => IsFirst ? "" : BaseFolder.PathCombine("Header").CreateFolderIfNotExist();                            //当前草稿头尾存储路径

        [BsonIgnore]
        public string EffectFolder => IsFirst ? "" : BaseFolder.PathCombine("Effect").CreateFolderIfNotExist();                            //当前草稿特效存储路径

        /// <summary>
        /// Follows the same IsFirst rule and folder pattern as the paths above, under a CustomImage
        /// subfolder.
        /// </summary>
        public string CustomImageFolder => IsFirst ? "" : BaseFolder.PathCombine("CustomImage").CreateFolderIfNotExist();                            //当前草稿自定义图片存储路径

        #region Basic

        /// <summary>
        /// This is a bare file name, not a full path, so any reader has to combine it with a
        /// folder.
        /// </summary>
        [BsonIgnore]
        public string ThumbnailPath => "thumbnail.jpg";        //当前草稿缩略图存储路径

        private string name;
        public string Name
        {
            get => name;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a new
                // value and raises both notifications.
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }
                name = value;
                // ExportPath is built from Name, so it is announced first, before Name itself.
                OnPropertyChanged(nameof(ExportPath));
                OnPropertyChanged(nameof(Name));
            }
        }

        private string author;
        public string Author
        {
            get => author;
            set
            {
                if (string.Equals(author, value, StringComparison.Ordinal))
                {
                    return;
                }
                author = value;
                OnPropertyChanged(nameof(Author));
            }
        }

        /// <summary>
        /// The lowercased name of the enum member becomes the file extension in ExportPath, so a
        /// change here also raises ExportPath.
        /// </summary>
        private ExportVideoType exportVideoType;
        public ExportVideoType ExportVideoType
        {
            get => exportVideoType;
            set
            {
                if (exportVideoType == value)
                {
                    return;
                }
                exportVideoType = value;
                OnPropertyChanged(nameof(ExportPath));
                OnPropertyChanged(nameof(ExportVideoType));
            }
        }

        /// <summary>
        /// Starts at P720. Every effective change through this setter marks HasSetExportSize,
        /// including the changes that IsShowDefaultSize makes itself.
        /// </summary>
        private ExportSize exportSize = ExportSize.P720;
        public ExportSize ExportSize
        {
            get => exportSize;
            set
            {
                if (exportSize == value)
                {
                    return;
                }
                exportSize = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                // OnExportSizeChanged only sets HasSetExportSize to true. Nothing in this class
                // sets it back to false.
                OnExportSizeChanged();
                OnPropertyChanged(nameof(ExportSize));
            }
        }

        private void OnExportSizeChanged()
        {
            HasSetExportSize = true;
        }

        /// <summary>
        /// This flag is persisted. Once any size has been assigned through the setter, it stops
        /// IsShowDefaultSize from switching the size to 默认 again.
        /// </summary>
        public bool HasSetExportSize { get; set; } 

        /// <summary>
        /// This getter has side effects. Besides reporting whether the draft is still one untouched
        /// clip, it may rewrite ExportSize. The ExportSize setter raises IsShowDefaultSize again,
        /// so one change can lead to this getter being read more than once.
        /// </summary>
        [BsonIgnore]
        public bool IsShowDefaultSize
        {
            get
            {
                // isHasChanged starts true only when the audio track holds zero or one clip. Two
                // or more detached audio clips rule out the default size at once.
                var isHasChanged = CutAudioList.Count <= 1;

                // With exactly one audio clip and one video clip, all of these must hold: the
                // audio starts at 0, it starts where the video starts, the two Durations differ by
                // less than 5, and the video runs at SpeedRatio 1. Example: audio 0/60,002 against
                // video 0/60,000 passes, but audio starting at 100 fails.
                if (isHasChanged && CutAudioList.Count == 1 && CutVideoList.Count == 1)
                {
                    var audio = CutAudioList.FirstOrDefault();
                    var video = CutVideoList.FirstOrDefault();
                    isHasChanged = (audio.StartPosition == 0) && (audio.StartPosition == video.StartPosition) && (Math.Abs(audio.Duration - video.Duration) < 5) && (video.SpeedRatio == 1);
                }

                // The single video must also be untrimmed: it starts at 0, its Duration equals
                // OriginDuration, and its SpeedRatio is 1. A clip cut from 60,000 down to 59,000
                // makes this false.
                if (isHasChanged && CutVideoList.Count == 1)
                {
                    var video = CutVideoList.FirstOrDefault();
                    isHasChanged = video.StartPosition == 0 && video.Duration == video.OriginDuration && video.SpeedRatio == 1;
                }

                // The default size applies only when nothing else was added: no effects, no music,
                // no watermarks, no header, and exactly one video clip. An empty draft gives
                // false, because CutVideoList.Count must be 1.
                var result = CutEffectList.Count == 0 && CutMusicList.Count == 0 && !IsUseTextWatermark && !IsUseImageWatermark && !IsUseHeader 
                             && CutVideoList.Count == 1 && isHasChanged && CutVideoList.FirstOrDefault().SpeedRatio == 1;

                // Switches to 默认 only the first time. The assignment itself sets HasSetExportSize,
                // so a size picked earlier is kept.
                if (result && !HasSetExportSize)
                {
                    ExportSize = ExportSize.默认;
                }
                // When the draft no longer qualifies, a 默认 size is replaced by P720 as soon as
                // this getter is read.
                if (!result && ExportSize == ExportSize.默认)
                {
                    ExportSize = ExportSize.P720;
                }
                return result;
            }
        }

        /// <summary>
        /// Reads and writes App.BaseExportFolder instead of a field of this draft, and is
        /// BsonIgnore. The setter also calls LiteDBW.SaveConfig with the key ExportFolder and the
        /// new value.
        /// </summary>
        [BsonIgnore]
        public string ExportFolder
        {
            get => App.BaseExportFolder;
            set
            {
                if (string.Equals(ExportFolder, value, StringComparison.Ordinal))
                {
                    return;
                }
                App.BaseExportFolder = value;
                LiteDBW.SaveConfig("ExportFolder", value);
                this.RaisePropertyChanged(r => r.ExportPath);
                OnPropertyChanged(nameof(ExportPath));
                OnPropertyChanged(nameof(ExportFolder));
            }
        }

        /// <summary>
        /// Formatted as yyyyMMdd-HHmmss when the model is constructed. Because it is BsonIgnore, a
        /// draft read back from LiteDB gets the time it was read instead.
        /// </summary>
        private string nameDateStr = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        [BsonIgnore]
        public string NameDateStr
        {
            get => nameDateStr;
            set
            {
                if (string.Equals(nameDateStr, value, StringComparison.Ordinal))
                {
                    return;
                }
                nameDateStr = value;
                OnPropertyChanged(nameof(ExportPath));
                OnPropertyChanged(nameof(NameDateStr));
            }
        }

        /// <summary>
        /// With Name empty, the file name is 微课通视频 followed by NameDateStr. With Name set, the file
        /// name is Name after ReplaceInvalidChar. Either way it is combined with ExportFolder and
        /// followed by a dot and the lowercased ExportVideoType name. A change to Name,
        /// NameDateStr, ExportVideoType or ExportFolder raises this property.
        /// </summary>
        [BsonIgnore]        
        [JsonIgnore]
        public string ExportPath => ExportFolder.PathCombine(string.IsNullOrEmpty(Name) ? "微课通视频" + NameDateStr : Name.ReplaceInvalidChar()) + "." + ExportVideoType.ToString().ToLower();        //当前草稿导出路径

        #endregion

        #region Edit
        
        /// <summary>
        /// The header switch counts against IsShowDefaultSize, so toggling it re-raises that
        /// property.
        /// </summary>
        private bool isUseHeader;
        public bool IsUseHeader
        {
            get => isUseHeader;
            set
            {
                if (isUseHeader == value)
                {
                    return;
                }
                isUseHeader = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                OnPropertyChanged(nameof(IsUseHeader));
            }
        }

        /// <summary>
        /// 点击头尾的添加后，添加的头尾都会被加进该集合。
        /// 本地所有的头尾也会被加入该集合
        /// </summary>
        private  List<HeaderModel> headerList = new List<HeaderModel>();
        /// <summary>
        /// Only replacing the whole list raises a notification. HeaderList is a plain List, so Add
        /// or Remove on it, as in DeleteHeaderAsync, raises nothing.
        /// </summary>
        public List<HeaderModel> HeaderList
        {
            get => headerList;
            set
            {
                if (Equals(headerList, value))
                {
                    return;
                }

                headerList = value;
                OnPropertyChanged(nameof(HeaderList));
            }
        }

        /// <summary>
        /// The index is stored as given; no range check against HeaderList is done here.
        /// </summary>
        private int headerSelectedIndex;
        public int HeaderSelectedIndex
        {
            get => headerSelectedIndex;
            set
            {
                if (headerSelectedIndex == value)
                {
                    return;
                }
                headerSelectedIndex = value;
                OnPropertyChanged(nameof(HeaderSelectedIndex));
            }
        }


        /// <summary>
        /// Every change also re-raises HeaderGeneratedPath, which is derived from this name.
        /// </summary>
        private string headerGeneratedName;
        public string HeaderGeneratedName
        {
            get => headerGeneratedName;
            set
            {
                if (string.Equals(headerGeneratedName, value, StringComparison.Ordinal))
                {
                    return;
                }
                headerGeneratedName = value;
                OnPropertyChanged(nameof(HeaderGeneratedPath));
                OnPropertyChanged(nameof(HeaderGeneratedName));
            }
        }

        /// <summary>
        /// Names starting with "/WelneVel.App;Component" are used as resource paths unchanged.
        /// Other names resolve inside HeaderFolder, and an empty name gives null.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public string HeaderGeneratedPath => string.IsNullOrEmpty(HeaderGeneratedName) ? null : HeaderGeneratedName.StartsWith("/WelneVel.App;Component") ? HeaderGeneratedName : HeaderFolder.PathCombine(HeaderGeneratedName);

        private int headerStyleIndex;
        public int HeaderStyleIndex
        {
            get => headerStyleIndex;
            set
            {
                if (headerStyleIndex == value)
                {
                    return;
                }
                headerStyleIndex = value;
                OnPropertyChanged(nameof(HeaderStyleIndex));
            }
        }


        /// <summary>
        /// Both watermark switches feed IsShowDefaultSize. Turning either one on moves a 默认 export
        /// size back to P720 the next time that getter is read.
        /// </summary>
        private bool isUseImageWatermark;
        public bool IsUseImageWatermark
        {
            get => isUseImageWatermark;
            set
            {
                if (isUseImageWatermark == value)
                {
                    return;
                }
                isUseImageWatermark = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                OnPropertyChanged(nameof(IsUseImageWatermark));
            }
        }

        private bool isUseTextWatermark;
        public bool IsUseTextWatermark
        {
            get => isUseTextWatermark;
            set
            {
                if (isUseTextWatermark == value)
                {
                    return;
                }
                isUseTextWatermark = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                OnPropertyChanged(nameof(IsUseTextWatermark));
            }
        }

        private bool isUseTextBackground;
        public bool IsUseTextBackground
        {
            get => isUseTextBackground;
            set
            {
                if (isUseTextBackground == value)
                {
                    return;
                }
                isUseTextBackground = value;
                OnPropertyChanged(nameof(IsUseTextBackground));
            }
        }

        private WatermarkPosition imageWatermarkPosition;
        public WatermarkPosition ImageWatermarkPosition
        {
            get => imageWatermarkPosition;
            set
            {
                if (imageWatermarkPosition == value)
                {
                    return;
                }
                imageWatermarkPosition = value;
                OnPropertyChanged(nameof(ImageWatermarkPosition));
            }
        }

        private WatermarkPosition textWatermarkPosition;
        public WatermarkPosition TextWatermarkPosition
        {
            get => textWatermarkPosition;
            set
            {
                if (textWatermarkPosition == value)
                {
                    return;
                }
                textWatermarkPosition = value;
                OnPropertyChanged(nameof(TextWatermarkPosition));
            }
        }

        /// <summary>
        /// Kept as a #RRGGBB string, defaulting to #FFFFFF.
        /// </summary>
        private string watermarkColor = "#FFFFFF";
        public string WatermarkColor
        {
            get => watermarkColor;
            set
            {
                if (string.Equals(watermarkColor, value, StringComparison.Ordinal))
                {
                    return;
                }
                watermarkColor = value;
                OnPropertyChanged(nameof(WatermarkColor));
            }
        }

        private string watermarkText;
        public string WatermarkText
        {
            get => watermarkText;
            set
            {
                if (string.Equals(watermarkText, value, StringComparison.Ordinal))
                {
                    return;
                }
                // The change is handed to OnWatermarkTextChanged. That method copies the new text
                // into WatermarkTextAdjust after a short delay, so the two values differ briefly.
                var oldValue = WatermarkText;
                watermarkText = value;
                var newValue = WatermarkText;
                OnWatermarkTextChanged(oldValue, newValue);
                OnPropertyChanged(nameof(WatermarkText));
            }
        }

        //WatermarkText修改过程中的值，修改结束时转为WatermarkText
        private string watermarkTextAdjust;
        /// <summary>
        /// Not persisted. In this class only OnWatermarkTextChanged writes it, about 10 ms after
        /// each WatermarkText change.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public string WatermarkTextAdjust
        {
            get => watermarkTextAdjust;
            set
            {
                if (string.Equals(watermarkTextAdjust, value, StringComparison.Ordinal))
                {
                    return;
                }
                watermarkTextAdjust = value;
                OnPropertyChanged(nameof(WatermarkTextAdjust));
            }
        }

        /// <summary>
        /// Default font size is 14.
        /// </summary>
        private int watermarkFontSize = 14;
        public int WatermarkFontSize
        {
            get => watermarkFontSize;
            set
            {
                if (watermarkFontSize == value)
                {
                    return;
                }
                watermarkFontSize = value;
                OnPropertyChanged(nameof(WatermarkFontSize));
            }
        }

        private string watermarkPath;
        public string WatermarkPath
        {
            get => watermarkPath;
            set
            {
                // This setter has no equality check, so assigning the same path again still raises
                // PropertyChanged.
                watermarkPath = value;
                OnPropertyChanged(nameof(WatermarkPath));
            }
        }

        /// <summary>
        /// Both generated watermark images use fixed file names in BaseFolder, so a draft has one
        /// path for the text watermark image and one for the image watermark.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public string WatermarkTextGenFullPath => BaseFolder.PathCombine("genTextWatermark.png");

        [BsonIgnore]
        [JsonIgnore]
        public string WatermarkImageGenFullPath => BaseFolder.PathCombine("genImageWatermark.png");

        /// <summary>
        /// Both offsets are BsonIgnore and JsonIgnore, so they start at (0,0) whenever a model is
        /// created or loaded.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public System.Windows.Point WatermarkImageOffset { get; set; }

        [BsonIgnore]
        [JsonIgnore]
        public System.Windows.Point WatermarkTextOffset { get; set; }

        #endregion

        #region TimeLine

        /// <summary>
        /// Zoom level, kept between 0 and 1 by AxisZoomCommand. The default of 0.6 falls in the
        /// band whose TimeUnit is 20.
        /// </summary>
        private double timeScale = 0.6;
        public double TimeScale
        {
            get => timeScale;
            set
            {
                if (timeScale == value)
                {
                    return;
                }
                // Every value derived from TimeUnit is announced first, then OnTimeScaleChanged
                // pushes the new TimeUnit into each clip.
                timeScale = value;
                OnPropertyChanged(nameof(TimeUnit));
                OnPropertyChanged(nameof(TimeUnitList));
                OnPropertyChanged(nameof(MaxElementWidth));
                OnPropertyChanged(nameof(CurrentAxisOffsetX));
                OnTimeScaleChanged();
                OnPropertyChanged(nameof(TimeScale));
            }
        }

        /// <summary>
        /// The number of seconds in one ruler step; MaxElementWidth and CurrentAxisOffsetX draw
        /// each step 160 wide. TimeScale falls into one of fifteen bands, and a larger TimeScale
        /// gives fewer seconds per step.
        /// </summary>
        [BsonIgnore]
        public double TimeUnit
        {
            get
            {
                // The step is 1/14, so band k covers TimeScale from k/14 up to (k+1)/14. Example:
                // 0.3 × 14 = 4.2 falls in band 4, below 5/14, and returns 60.
                const double timeOneOfFive = 0.07142857142857142;

                if (TimeScale < 1 * timeOneOfFive)
                {
                    return 10 * 60;
                }

                if (TimeScale < 2 * timeOneOfFive)
                {
                    return 7.5 * 60;
                }

                if (TimeScale < 3 * timeOneOfFive)
                {
                    return 5 * 60;
                }

                if (TimeScale < 4 * timeOneOfFive)
                {
                    return 2.5 * 60;
                }

                if (TimeScale < 5 * timeOneOfFive)
                {
                    return 1 * 60;
                }

                if (TimeScale < 6 * timeOneOfFive)
                {
                    return 50;
                }

                if (TimeScale < 7 * timeOneOfFive)
                {
                    return 30;
                }

                if (TimeScale < 8 * timeOneOfFive)
                {
                    return 25;
                }

                if (TimeScale < 9 * timeOneOfFive)
                {
                    return 20;
                }

                if (TimeScale < 10 * timeOneOfFive)
                {
                    return 15;
                }

                if (TimeScale < 11 * timeOneOfFive)
                {
                    return 10;
                }

                if (TimeScale < 12 * timeOneOfFive)
                {
                    return 5;
                }

                if (TimeScale < 13 * timeOneOfFive)
                {
                    return 2.5;
                }

                if (TimeScale < 14 * timeOneOfFive)
                {
                    return 1;
                }

                // The top band, which includes the zoom-in limit of 1, gives 0.4 seconds per step.
                return 0.4;
            }
        }

        /// <summary>
        /// Called only from the TimeScale setter. The null-coalescing guards against a track set to
        /// null. The array relies on IEnumerable covariance, so the four differently typed tracks
        /// share one loop.
        /// </summary>
        private void OnTimeScaleChanged()
        {
            var cutList = new IEnumerable<BaseTimeModel>[] {CutVideoList, CutAudioList, CutMusicList, CutEffectList};
            foreach (var list in cutList)
            {
                foreach (var cut in list ?? Enumerable.Empty<BaseTimeModel>())
                {
                    cut.TimeUnit = TimeUnit;
                }
            }

            this.RaisePropertyChanged(r => r.MaxElementWidth);
            this.RaisePropertyChanged(r => r.TimeUnitList);
        }

        /// <summary>
        /// Pushes TimeUnit into every clip like OnTimeScaleChanged, but raises nothing. This
        /// matters when clips carry a stale TimeUnit while TimeScale itself has not changed,
        /// because the TimeScale setter returns early on an equal value.
        /// </summary>
        public void RefreshTimeScale()
        {
            var cutList = new IEnumerable<BaseTimeModel>[] { CutVideoList, CutAudioList, CutMusicList, CutEffectList };
            foreach (var list in cutList)
            {
                foreach (var cut in list ?? Enumerable.Empty<BaseTimeModel>())
                {
                    cut.TimeUnit = TimeUnit;
                }
            }
        }

        /// <summary>
        /// Builds a new label list on every read. It has one label per 160-wide step of
        /// MaxElementWidth plus one, and never fewer than 30.
        /// </summary>
        [BsonIgnore]
        public List<string> TimeUnitList
        {
            get
            {
                var tempTimeUnity = TimeUnit;
                var result = new List<string>();

                // Example: a 120,000 ms timeline at TimeUnit 20 is 960 wide, giving 960 / 160 + 1
                // = 7 labels, which is raised to the minimum of 30.
                var maxIndex = MaxElementWidth / 160 + 1;
                if (maxIndex < 30)
                {
                    maxIndex = 30;
                }
                for (var i = 0; i < maxIndex; i++)
                {
                    var timeSeconse = TimeSpan.FromSeconds(tempTimeUnity * i);
                    // Minutes come from TotalMinutes, so they can go past 59; seconds and
                    // hundredths follow. Example: step 20, index 4 is 80 s and prints 01:20.00;
                    // step 0.4, index 1 prints 00:00.40.
                    result.Add(((int)timeSeconse.TotalMinutes).ToString("00") + ":" + timeSeconse.ToString(@"ss") + "." + timeSeconse.ToString(@"ff"));
                }

                return result;
            }
        }

        [BsonIgnore]
        public double MaxElementWidth
        {
            get
            {
                var maxTotalDuration = MaxTotalDuration;
                // Converts milliseconds to seconds, then to ruler steps, then multiplies by 160.
                // Example: 120,000 ms at TimeUnit 20 gives 120 / 20 × 160 = 960.
                return maxTotalDuration / 1000 / TimeUnit * 160;
            }
        }

        /// <summary>
        /// Each Max*Duration is the latest end on its track, where a clip ends at StartPosition +
        /// Duration × SpeedRatio. An empty track gives 0. Example: start 5,000, Duration 10,000 and
        /// SpeedRatio 0.5 end at 10,000.
        /// </summary>
        [BsonIgnore]
        public double MaxVideoDuration
        {
            get
            {
                return CutVideoList.Count > 0 ? CutVideoList.Max(c => c.StartPosition + c.Duration * c.SpeedRatio) : 0;
            }
        }

        [BsonIgnore]
        public double MaxMusicDuration
        {
            get
            {
                return CutMusicList.Count > 0 ? CutMusicList.Max(c => c.StartPosition + c.Duration * c.SpeedRatio) : 0;
            }
        }

        [BsonIgnore]
        public double MaxAudioDuration
        {
            get
            {
                return CutAudioList.Count > 0 ? CutAudioList.Max(c => c.StartPosition + c.Duration * c.SpeedRatio) : 0;
            }
        }

        /// <summary>
        /// The longest of the three media tracks. Effects are not counted, so an effect past the
        /// last clip does not lengthen the timeline.
        /// </summary>
        [BsonIgnore]
        public double MaxTotalDuration
        {
            get { return Math.Max(MaxVideoDuration, Math.Max(MaxMusicDuration, MaxAudioDuration)); }
        }

        /// <summary>
        /// Both stacks are BsonIgnore, so a reloaded draft starts with empty history. The
        /// constructor wires their CollectionChanged events.
        /// </summary>
        [BsonIgnore]
        public WelneVel.App.StackEx<OperateHistory> UndoStack { set; get; } = new StackEx<OperateHistory>();

        [BsonIgnore]
        public WelneVel.App.StackEx<OperateHistory> RedoStack { set; get; } = new StackEx<OperateHistory>();

        private ObservableCollection<LocalVideo> localVideoList = new ObservableCollection<LocalVideo>();
        /// <summary>
        /// 所有的视频（原视频和分割后的视频）
        /// </summary>
        public ObservableCollection<LocalVideo> LocalVideoList
        {
            get => localVideoList;
            set
            {
                if (Equals(localVideoList, value))
                {
                    return;
                }

                localVideoList = value;
                OnPropertyChanged(nameof(LocalVideoList));
            }
        }

        /// <summary>
        /// Replacing a track collection attaches CutList_CollectionChanged to the new instance and
        /// re-raises IsShowDefaultSize and IsVolumeEnabled.
        /// </summary>
        private ObservableCollection<CutVideoModel> cutVideoList = new ObservableCollection<CutVideoModel>();
        public ObservableCollection<CutVideoModel> CutVideoList
        {
            get => cutVideoList;
            set
            {
                if (Equals(cutVideoList, value))
                {
                    return;
                }
                cutVideoList = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                OnPropertyChanged(nameof(IsVolumeEnabled));
                OnCutVideoListChanged();
                OnPropertyChanged(nameof(CutVideoList));
            }
        }

        private ObservableCollection<CutAudioModel> cutAudioList = new ObservableCollection<CutAudioModel>();
        public ObservableCollection<CutAudioModel> CutAudioList
        {
            get => cutAudioList;
            set
            {
                if (Equals(cutAudioList, value))
                {
                    return;
                }

                cutAudioList = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                OnPropertyChanged(nameof(IsVolumeEnabled));
                OnCutAudioListChanged();
                OnPropertyChanged(nameof(CutAudioList));
            }
        }

        /// <summary>
        /// 音乐是没有音视频分离的
        /// </summary>
        private ObservableCollection<CutAudioModel> cutMusicList = new ObservableCollection<CutAudioModel>();
        public ObservableCollection<CutAudioModel> CutMusicList
        {
            get => cutMusicList;
            set
            {
                if (Equals(cutMusicList, value))
                {
                    return;
                }

                cutMusicList = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                OnPropertyChanged(nameof(IsVolumeEnabled));
                // AxisAutoFillCommand is raised too, so bindings read the getter again and get a
                // new command object.
                OnPropertyChanged(nameof(AxisAutoFillCommand));
                OnCutMusicListChanged();
                OnPropertyChanged(nameof(CutMusicList));
            }
        }

        /// <summary>
        /// Effects are not wired to CutList_CollectionChanged. Replacing this collection instead
        /// starts the PNG cleanup in OnCutEffectListChanged.
        /// </summary>
        private ObservableCollection<CutEffectModel> cutEffectList = new ObservableCollection<CutEffectModel>();
        public ObservableCollection<CutEffectModel> CutEffectList
        {
            get => cutEffectList;
            set
            {
                if (Equals(cutEffectList, value))
                {
                    return;
                }

                cutEffectList = value;
                OnPropertyChanged(nameof(IsShowDefaultSize));
                OnCutEffectListChanged();
                OnPropertyChanged(nameof(CutEffectList));
            }
        }

        /// <summary>
        /// One handler serves the video, audio and music collections. After any add or remove it
        /// re-raises the length-derived values. If the timeline shrank below the playhead, it pulls
        /// CurrentAxisTime back to the new end. Example: with the axis at 50,000, deleting the last
        /// clip leaves MaxTotalDuration at 40,000, so the axis moves to 40,000.
        /// </summary>
        private void CutList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(r => r.MaxElementWidth);
            this.RaisePropertyChanged(r => r.MaxTotalDuration);
            this.RaisePropertyChanged(r => r.TimeUnitList);
            if (CurrentAxisTime > MaxTotalDuration)
            {
                CurrentAxisTime = MaxTotalDuration;
            }
            this.RaisePropertyChanged(r => r.IsShowDefaultSize);
            this.RaisePropertyChanged(r => r.IsVolumeEnabled);
        }

        /// <summary>
        /// This is async void, so the setter does not wait for the cleanup. Only a non-empty
        /// replacement list starts it; an empty or null list leaves every file in place.
        /// </summary>
        private async void OnCutEffectListChanged()
        {
            if (CutEffectList != null && CutEffectList.Count !=0)
            {
                // The paths are captured on the calling thread before the background work begins,
                // so later list changes do not affect this pass.
                var effectImageFilePathList = CutEffectList.Select(c => c.EffectImageFilePath).ToList();

                await Task.Run(() =>
                {
                    try
                    {
                        var effectFolderInfo = new DirectoryInfo(EffectFolder);

                        // Only top-level *.png files are looked at, so the Combined subfolder
                        // written by CombineEffect is left alone. Matching compares full path
                        // strings exactly: any PNG whose FullName is not listed as some effect's
                        // EffectImageFilePath is deleted.
                        foreach (var fullName in effectFolderInfo.GetFiles("*.png",SearchOption.TopDirectoryOnly).Select(f => f.FullName))
                        {
                            if (!effectImageFilePathList.Contains(fullName))
                            {
                                fullName.DeleteFileIfExist();
                            }
                        }
                    }
                    catch (Exception thisException)
                    {
                        Log.Error(string.Format("节省存储空间,删除多余PNG图片失败"), thisException);
                    }
                });
            }
        }

        /// <summary>
        /// Each of these helpers attaches the shared handler to the current collection and skips a
        /// null assignment.
        /// </summary>
        private void OnCutVideoListChanged()
        {
            if (CutVideoList != null)
            {
                CutVideoList.CollectionChanged += CutList_CollectionChanged;
            }
        }

        private void OnCutAudioListChanged()
        {
            if (CutAudioList != null)
            {
                CutAudioList.CollectionChanged += CutList_CollectionChanged;
            }
        }

        private void OnCutMusicListChanged()
        {
            if (CutMusicList != null)
            {
                CutMusicList.CollectionChanged += CutList_CollectionChanged;
            }
        }

        /// <summary>
        /// Fire-and-forget: the WatermarkText setter returns before WatermarkTextAdjust changes,
        /// which happens after a 10 ms Task.Delay.
        /// </summary>
        private async void OnWatermarkTextChanged(string oldValue, string newValue)
        {
            await Task.Delay(10);
            WatermarkTextAdjust = newValue;
        }

        /// <summary>
        /// Removes only the LocalVideoList entry, and does so synchronously. No file is deleted,
        /// and timeline clips with the same FileName stay.
        /// </summary>
        public void DeleteLocalVideoAsync(LocalVideo localVideo)
        {
            LocalVideoList.Remove(localVideo);
        }

        /// <summary>
        /// The list entry goes at once. The two files are deleted on a thread-pool task after a
        /// one-second sleep, and that task is not awaited, so the method returns before either file
        /// is gone.
        /// </summary>
        public void DeleteHeaderAsync(HeaderModel headerModel)
        {
            HeaderList.Remove(headerModel);

            Task.Run(() =>
            {
                Thread.Sleep(1000);
                headerModel.OriginPath.DeleteFileIfExist();
                headerModel.ThumbnailPath.DeleteFileIfExist();
            });
        }

        /// <summary>
        /// 调整视频的位置
        /// </summary>
        public void ResetVideoPosition()
        {
            // OrderBy sorts all clips once, before the first step of the loop, so rewriting
            // StartPosition inside the loop does not disturb the order. It is stable, so clips
            // with equal starts keep their collection order. Clips are packed end to end from 0.
            // Example: clips at 0 (Duration 3,000) and 2,000 (Duration 4,000, SpeedRatio 0.5)
            // become 0 and 3,000, ending at 5,000.
            var sortedVideos = CutVideoList.OrderBy(c => c.StartPosition);
            double nextStartPosition = 0;
            foreach (var video in sortedVideos)
            {
                video.StartPosition = nextStartPosition;
                nextStartPosition = video.StartPosition + video.Duration * video.SpeedRatio;
            }
            this.RaisePropertyChanged(r => r.MaxTotalDuration);
        }

        /// <summary>
        /// 增加时间轴元素
        /// </summary>
        public void AddBaseTimeModel(BaseTimeModel baseTimeModel, bool canUndo = true)
        {
            // The clip receives the current TimeUnit first. Types other than effects and videos
            // only get the TimeUnit and are not added to any track.
            baseTimeModel.TimeUnit = TimeUnit;
            if (baseTimeModel is CutEffectModel)
            {
                // An effect starts 10 ms before the playhead and is added without an undo entry or
                // any repositioning.
                baseTimeModel.StartPosition = CurrentAxisTime - 10;
                CutEffectList.Add(baseTimeModel as CutEffectModel);
                return;
            }

            if (baseTimeModel is CutVideoModel)
            {
                var video = baseTimeModel as CutVideoModel;
                // A video whose StartPosition is exactly 0 is placed at the current video end.
                // ResetVideoPosition then packs the track, so any start value only decides where
                // the clip falls in the order.
                if (video.StartPosition == 0)
                {
                    video.StartPosition = MaxVideoDuration;
                }
                CutVideoList.Add(video);
                ResetVideoPosition();
            }
        }

        /// <summary>
        /// 更新特效
        /// </summary>
        public void UpdateCutEffectModel(CutEffectModel oldModel, CutEffectModel newModel)
        {
            // Records the 修改 entry, then asks newModel to refresh its snapshot through
            // NotifyEffectShot. CutEffectList itself is not changed here.
            ModifyEffect(oldModel, newModel);
            newModel.NotifyEffectShot();
        }

        /// <summary>
        /// 移除特效
        /// </summary>
        public void RemoveCutEffectModel(CutEffectModel model, bool canUndo = true)
        {
            // Unsubscribes before removing the effect. With canUndo false, the removal leaves no
            // history entry.
            model.EffectShotNotify -= EffectShotNotify;
            CutEffectList.Remove(model);
            if (canUndo)
            {
                DeleteEffect(model);
            }
        }

        /// <summary>
        /// 按当前时间设置各轨道的播放位置
        /// </summary>
        public void SetPlayPosition(TrackType trackType)
        {
            // The playhead is read once, so every track in the mask is positioned against the same
            // time. TrackType is tested as a set of flags, so one call can handle several tracks.
            var axisTime = CurrentAxisTime;

            if ((trackType & TrackType.视频) == TrackType.视频)
            {
                var maxVideoDuration = MaxVideoDuration;
                // At or past the video end nothing plays. This method only ever sets
                // CurrentPlayVideo to null; it never assigns a clip to it.
                if (axisTime >= maxVideoDuration)
                {
                    CurrentPlayVideo = null;
                }
                else
                {
                    // A video covers [StartPosition, StartPosition + AxisDuration − 1]. At an
                    // exact boundary the later clip is chosen, not the one ending there. Audio and
                    // music below use an inclusive end with no − 1.
                    var nextVideo = CutVideoList.FirstOrDefault(c => axisTime >= c.StartPosition && axisTime <= c.StartPosition + c.AxisDuration - 1);
                    if (nextVideo != null)
                    {
                        // The source position is the axis offset divided by SpeedRatio, plus
                        // OriginStartPosition. Example: start 10,000, OriginStartPosition 2,000,
                        // SpeedRatio 2 and axis 14,000 give 4,000 / 2 + 2,000 = 4,000. The final
                        // argument is true only when the clip differs from CurrentPlayVideo.
                        if (CurrentPlayVideo != nextVideo)
                        {
                            GlobalEvent.FireEvent("编辑窗口跳转时间", TrackType.视频, (BaseTimeModel)nextVideo, (axisTime - nextVideo.StartPosition) / nextVideo.SpeedRatio + nextVideo.OriginStartPosition, true);
                        }
                        else
                        {
                            GlobalEvent.FireEvent("编辑窗口跳转时间", TrackType.视频, (BaseTimeModel)nextVideo, (axisTime - CurrentPlayVideo.StartPosition) / CurrentPlayVideo.SpeedRatio + CurrentPlayVideo.OriginStartPosition, false);
                        }
                    }
                }
            }

            if ((trackType & TrackType.音频) == TrackType.音频)
            {
                // Audio and music fire with false even when the clip is already playing. When no
                // clip covers the time, the current one is cleared instead.
                var nextAudio = CutAudioList.FirstOrDefault(c => axisTime >= c.StartPosition && axisTime <= c.StartPosition + c.AxisDuration);
                if (nextAudio == null)
                {
                    CurrentPlayAudio = null;
                }
                else
                {
                    GlobalEvent.FireEvent("编辑窗口跳转时间", TrackType.音频, (BaseTimeModel)nextAudio, nextAudio.OriginStartPosition + (axisTime - nextAudio.StartPosition) / nextAudio.SpeedRatio, false);
                }
            }

            if ((trackType & TrackType.音乐) == TrackType.音乐)
            {
                var nextMusic = CutMusicList.FirstOrDefault(c => axisTime >= c.StartPosition && axisTime <= c.StartPosition + c.AxisDuration);
                if (nextMusic == null)
                {
                    CurrentPlayMusic = null;
                }
                else
                {
                    GlobalEvent.FireEvent("编辑窗口跳转时间", TrackType.音乐, (BaseTimeModel)nextMusic, nextMusic.OriginStartPosition + (axisTime - nextMusic.StartPosition) / nextMusic.SpeedRatio, false);
                }
            }
        }

        /// <summary>
        /// 增加特效
        /// </summary>
        public void AddEffect(CutEffectModel baseTimeModel)
        {
            // AddEffect, DeleteEffect and ModifyEffect only push history; CutEffectList and the
            // models must already have been changed. The handler wired in the constructor clears
            // RedoStack on UndoStack events flagged as pushes.
            UndoStack.Push(new OperateHistory(TrackType.特效) { OperateType = OperateType.增加, Added = new Tuple<BaseTimeModel, BaseTimeModel>(baseTimeModel, null) });
        }

        /// <summary>
        /// 删除特效
        /// </summary>
        public void DeleteEffect(CutEffectModel baseTimeModel)
        {
            UndoStack.Push(new OperateHistory(TrackType.特效) { OperateType = OperateType.删除, Removed = baseTimeModel });
        }

        /// <summary>
        /// 修改特效
        /// </summary>
        public void ModifyEffect(CutEffectModel originalModel,CutEffectModel currentModel)
        {
            UndoStack.Push(new OperateHistory(TrackType.特效) { OperateType = OperateType.修改, Modified = new Tuple<BaseTimeModel, BaseTimeModel>(originalModel, currentModel) });
        }

        /// <summary>
        /// 合并特效关联的位图并获取合并的文件，仅供导出视频使用
        /// </summary>
        public List<Tuple<System.Windows.Rect, double, double, string>> CombineEffect()
        {
            // Each result tuple is (full frame rectangle, region start, region end, combined PNG
            // path). There is one tuple per region whose combine succeeded.
            var result = new List<Tuple<System.Windows.Rect, double, double, string>>();

            // Intermediate images go into a Combined subfolder that is deleted and recreated on
            // each call. A failed delete is ignored, so files from an earlier run can remain next
            // to the new GUID-named ones.
            var totalEffectImageFolder = EffectFolder.PathCombine("Combined");

            //清除中间目录
            try
            {
                totalEffectImageFolder.DeleteFolderIfExist();
            }
            catch
            {
                // ignored
            }
            totalEffectImageFolder.CreateFolderIfNotExist();

            var effectIdEffectDic = new Dictionary<string, Tuple<double, double, double, double, string>>();
            var inputDataRegionList = new List<InputDataRegionInfo>();

            // Dispatcher.Invoke runs this loop synchronously on the UI thread, where the effect
            // models and their controls are accessed. The method continues only after the loop has
            // finished.
            Application.Current.Dispatcher.Invoke(() => {
                foreach (var model in CutEffectList)
                {
                    // MosaicImageModel effects are left out of both the regions and the combined
                    // images.
                    if (model is MosaicImageModel)
                    {
                        continue;
                    }

                    // For each effect, shot notification is enabled and fired before its geometry
                    // and EffectImageFilePath are recorded.
                    model.IsEnableShotNotify = true;
                    model.NotifyEffectShot();

                    // A region spans StartPosition to StartPosition + Duration; Duration is not
                    // scaled by SpeedRatio here. The ID links the region back to the geometry
                    // dictionary.
                    inputDataRegionList.Add(new InputDataRegionInfo()
                    {
                        ID = model.ID,
                        StartValue = model.StartPosition,
                        EndValue = model.StartPosition + model.Duration
                    });

                    effectIdEffectDic[model.ID] = new Tuple<double, double, double, double, string>(model.LeftInCanvas, model.TopInCanvas, model.Width, model.Height, model.EffectImageFilePath);
                }
            });

            // Each returned region carries StartValue, EndValue and the InputDataRegionIds that
            // apply to it. The loop below turns every region into one combined image.
            var regionInfoList = MathHelper.ComputeIndividualRegions(inputDataRegionList);

            // Canvas geometry is treated as measured on a 720-high frame and scaled to the export
            // height, rounded to four places. Example: if (int)ExportSize were 1080, the factor
            // would be 1.5, so an effect at left 100 with width 200 would become left 150 with
            // width 300.
            var rotateImageSize = Math.Round((int)ExportSize / 720d, 4);

            foreach (var regionInfo in regionInfoList)
            {
                var inputModels = new List<Tuple<double, double, double, double, string>>();
                foreach (var id in regionInfo.InputDataRegionIds)
                {
                    Tuple<double, double, double, double, string> effect = null;
                    // IDs without a dictionary entry, and images whose file is missing, are
                    // skipped. A region can therefore be combined from fewer images than it lists,
                    // or from none.
                    if (effectIdEffectDic.ContainsKey(id))
                    {
                        effect = effectIdEffectDic[id];
                    }

                    if (effect == null)
                    {
                        continue;
                    }

                    var imagePath = effect.Item5;
                    if (File.Exists(imagePath))
                    {
                        var left = effect.Item1 * rotateImageSize;
                        var top = effect.Item2 * rotateImageSize;
                        var width = effect.Item3 * rotateImageSize;
                        var height = effect.Item4 * rotateImageSize;
                        inputModels.Add(new Tuple<double, double, double, double, string>(left, top, width, height, imagePath));
                    }
                }

                // Every region gets a fresh GUID file name, so regions cannot overwrite each
                // other's output.
                var generatePath = Path.Combine(totalEffectImageFolder, $"{Guid.NewGuid().ToString("N")}.png");
                var success = false;
                // Up to three attempts are made. An exception counts as a failed attempt and is
                // logged. A region that fails all three is left out of the result.
                for (var i = 0; i < 3; i++)
                {
                    try
                    {
                        success = TELNERIO.WPF.ToolKit.Imaging.ImageHelper.CombinePngImages(inputModels, ((int)ExportSize).Get16v9Width(), (int)ExportSize, generatePath);
                    }
                    catch (Exception e)
                    {
                        Log.Error("合并图片失败,异常信息:", e);
                    }

                    if (success)
                    {
                        break;
                    }
                }

                if (success)
                {
                    result.Add(new Tuple<Rect, double, double, string>(new System.Windows.Rect(0, 0, ((int)ExportSize).Get16v9Width(), (int)ExportSize), regionInfo.StartValue, regionInfo.EndValue, generatePath));
                }     
            }

            return result;
        }

        private bool isFinishEffectEdit;

        /// <summary>
        /// BsonIgnore, with no equality check in the setter, so each assignment of true walks all
        /// effects again.
        /// </summary>
        [BsonIgnore]
        public bool IsFinishEffectEdit
        {
            get => isFinishEffectEdit;
            set
            {
                isFinishEffectEdit = value;
                if (isFinishEffectEdit)
                {
                    // Each effect loses its Control reference and its snapshot subscription, and a
                    // 删除 entry is pushed for it through DeleteEffect. The effects themselves stay
                    // in CutEffectList.
                    foreach (var effect in CutEffectList)
                    {
                        //释放控件引用
                        effect.Control = null;
                        effect.EffectShotNotify -= EffectShotNotify;
                        DeleteEffect(effect);
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot handler for effects: it renders the effect's control to
        /// EffectFolder/&lt;ID&gt;.png. Nothing is produced for a null model, a null control, a
        /// control that is not a FrameworkElement, or a zero-size layout.
        /// </summary>
        public void EffectShotNotify(CutEffectModel model)
        {
            if (model == null || model.Control == null)
            {
                return;
            }

            // The file name depends only on the ID, so repeated snapshots of one effect reuse a
            // single path. OnCutEffectListChanged keeps a PNG only if it is listed as some
            // effect's EffectImageFilePath.
            var fileName = Path.Combine(EffectFolder, model.ID + ".png");

            var result = false;
            try
            {
                // Rendering exceptions are swallowed. EffectImageFilePath is updated only when
                // CreateImageFile reports success, so a failed render keeps the previous path.
                if (model.Control is FrameworkElement fe && fe.ActualWidth > 0 && fe.ActualHeight > 0)
                {
                    result = TELNERIO.WPF.ToolKit.Imaging.ImageHelper.CreateImageFile(fe, ImageFormatType.Png, 1, fileName);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            if (result)
            {
                model.EffectImageFilePath = fileName;
            }
        }

        /// <summary>
        /// Finishes a video drop without adding the clip to CutVideoList itself. It makes the
        /// waveform if it is missing, records the 增加 entry, moves the playhead to the clip and
        /// waits for the thumbnails. Returns whether an audio picture is available.
        /// </summary>
        public async Task<bool> DragDropVideoAsync(CutVideoModel cutVideoModel)
        {
            // Fires 设置播放器状态 with false before touching the timeline, as every editing path in this
            // class does.
            GlobalEvent.FireEvent("设置播放器状态", false);
            var originFilepath = LocalVideoFolder.PathCombine(cutVideoModel.FileName);
            var savePath = LocalVideoFolder.PathCombine(cutVideoModel.AudioPicName);
            // Height 15 selects the small 1,800 × 15 waveform in SaveAudioPicIfNeed. An existing
            // picture file is reused as it is.
            var hasAudio = await SaveAudioPicIfNeed(originFilepath, savePath, cutVideoModel.OriginDuration, 15);
            cutVideoModel.RaisePropertyChanged(r => r.AudioPicName);

            UndoStack.Push(new OperateHistory(TrackType.视频) { OperateType = OperateType.增加, Added = new Tuple<BaseTimeModel, BaseTimeModel>(cutVideoModel, null) });
            CurrentAxisTime = cutVideoModel.StartPosition;
            // The thumbnail fetch that follows is awaited. It covers 6.25 × TimeUnit × 1,000 ms
            // from the clip start, rounded with GetDivisibleInt(100). At 160 per step that span is
            // 1,000 wide on the ruler; at TimeUnit 20 it is 125,000 ms.
            SetPlayPosition(TrackType.视频);
            //等待目标加载缩略图
            await ImageCacheManager.Instance.FetchImageAsync(this, ((int)cutVideoModel.StartPosition).GetDivisibleInt(100), (int)(6.25 * TimeUnit * 1000));
            return hasAudio;
        }

        /// <summary>
        /// 导入素材并返回视频信息
        /// </summary>
        public async Task<CutVideoModel> ImportVideoAsync(string filePath)
        {
            // Import steps: copy the file under a GUID name, read its size, duration and rotation,
            // make a thumbnail, register it in LocalVideoList, then append a clip.
            GlobalEvent.FireEvent("设置播放器状态", false);
            // The GUID name keeps the source extension, so importing the same file twice yields
            // two separate copies.
            var fileName = Guid.NewGuid().ToString() + Path.GetExtension(filePath);
            var dstFilePath = LocalVideoFolder.PathCombine(fileName);
            var duration = 0;
            var rotate = 0;
            var width = 0;
            var height = 0;
            try
            {
                // Copying, probing and thumbnailing run on the thread pool. The captured locals
                // are filled through the ref arguments before the await resumes.
                await Task.Run(() =>
                {
                    File.Copy(filePath, dstFilePath, true);
                    FFmpegTool.Vike_GetVideoInfo(dstFilePath, ref width, ref height, ref duration, ref rotate);
                    var thumPath = LocalVideoFolder.PathCombine(Path.GetFileNameWithoutExtension(fileName) + ".jpg");
                    // The thumbnail is taken at 2,000 when the duration is at least 2,000,
                    // otherwise at 0. It is sized 162 × 92 and named after the GUID with a .jpg
                    // extension.
                    WelneVel.CommonUtils.ImageHelper.GenThumbnailPath(dstFilePath, thumPath, duration >= 2000 ? 2000 : 0, 162, 92);
                });
            }
            catch (Exception e)
            {
                // Any failure in copying, probing or thumbnailing ends the import with a user
                // message and a null result. A file already copied stays in LocalVideoFolder.
                MessageNotifier.Error("文件打开失败");
                Log.Warning("EditorWindow.OnOpenLocalVideoCommand操作失败：" + e.ToString());
                return null;
            }

            LocalVideoList.Add(new LocalVideo()
            {
                FileName = fileName,
                Duration = duration,
                Rotate = rotate,
                Width = width,
                Height = height
            });

            // The clip starts at the current video end and covers the whole source:
            // OriginStartPosition is 0 and Duration equals OriginDuration.
            var cutVideoModel = new CutVideoModel
            {
                FileName = fileName,
                Duration = duration,
                OriginStartPosition = 0,
                Width= width,
                Height= height,
                Rotate = rotate,
                OriginDuration = duration,
                StartPosition = MaxVideoDuration,
                TimeUnit = TimeUnit
            };
            var savePath = LocalVideoFolder.PathCombine(cutVideoModel.AudioPicName);
            // The waveform is read from the filePath passed in, not from the copy. When no audio
            // picture results, the clip is marked detached, which makes CanDetach false and leaves
            // the clip out of IsVolumeEnabled.
            var isGetAudio = await SaveAudioPicIfNeed(filePath, savePath, cutVideoModel.OriginDuration, 15);
            if (!isGetAudio)
            {
                cutVideoModel.IsDetached = true;
            }
            // Adding the clip raises CutList_CollectionChanged before ResetVideoPosition packs the
            // track. The AudioPicName notification afterwards lets views pick up the picture made
            // above.
            CutVideoList.Add(cutVideoModel);
            ResetVideoPosition();
            cutVideoModel.RaisePropertyChanged(r => r.AudioPicName);
            // Same ending as DragDropVideoAsync: record history, move the playhead to the clip
            // start, refresh the video play position, then await the thumbnail fetch.
            UndoStack.Push(new OperateHistory(TrackType.视频)
                    { OperateType = OperateType.增加, Added = new Tuple<BaseTimeModel, BaseTimeModel>(cutVideoModel, null) });
            CurrentAxisTime = cutVideoModel.StartPosition;
            SetPlayPosition(TrackType.视频);
            //等待目标加载缩略图
            await ImageCacheManager.Instance.FetchImageAsync(this, ((int)cutVideoModel.StartPosition).GetDivisibleInt(100), (int)(6.25 * TimeUnit * 1000));
            return cutVideoModel;
        }

        /// <summary>
        /// 导入素材
        /// </summary>
        public async Task ImportAudioAsync(string fileName)
        {
            // The copied music file and its waveform PNG share one GUID. The clip is appended at
            // the music end, and a 音乐 增加 entry is pushed.
            GlobalEvent.FireEvent("设置播放器状态", false);
            var musicGuid = Guid.NewGuid().ToString(); 
            string picFileName = musicGuid + ".png";
            string musicFileName = musicGuid + Path.GetExtension(fileName);
            var dstFilePath = MusicFolder.PathCombine(musicFileName);
            var duration = 0;
            try
            {
                await Task.Run(() =>
                {
                    File.Copy(fileName, dstFilePath, true);
                    // A negative result means no waveform was made, and the bundled DefaultMusic
                    // image is saved under the same name instead. The same call fills duration
                    // through ref.
                    if (FFmpegTool.Vike_getWavesPic(dstFilePath, MusicFolder.PathCombine(picFileName), 4800, 40, 0xFF425C75, ref duration) < 0)
                    {
                        Resources.DefaultMusic.Save(MusicFolder.PathCombine(picFileName), System.Drawing.Imaging.ImageFormat.Png);
                    }
                    
                });
                // A zero or negative duration stops the import with a dialog. The copied file and
                // image stay in MusicFolder, and no clip is created.
                if (duration <= 0)
                {
                    //错误提示
                    var window = Singleton<InfoWindow>.Instance;
                    window.InfoText = "未获取到音频时长，请重试";
                    window.ShowDialog();
                    return;
                }
            }
            catch (Exception e)
            {
                MessageNotifier.Error("文件打开失败");
                Log.Warning("EditorWindow.OnOpenLocalVideoCommand操作失败：" + e.ToString());
                return;
            }
            var cut = new CutAudioModel()
            {
                FileName = musicFileName,
                Duration = duration,
                OriginStartPosition = 0,
                OriginDuration = duration,
                TimeUnit = TimeUnit,
                StartPosition = MaxMusicDuration,
            };
            CutMusicList.Add(cut);
            UndoStack.Push(new OperateHistory(TrackType.音乐)
                    { OperateType = OperateType.增加, Added = new Tuple<BaseTimeModel, BaseTimeModel>(cut, null) });
        }

        /// <summary>
        /// Handler behind AxisDetachCommand. It snapshots the selected video, marks it detached,
        /// builds a 40-high waveform and creates a matching CutAudioModel. One 音视频分离 entry records
        /// both the video's before and after states and the new audio clip.
        /// </summary>
        private async void DetachAudio()
        {
            if (!CanDetach)
            {
                return;
            }

            // When CheckOverMemory returns true, the detach is cancelled without a message.
            if (MemoryHelper.CheckOverMemory())
            {
                return;
            }

            GlobalEvent.FireEvent("设置播放器状态", false);
            GlobalEvent.FireEvent<string>("设置加载状态", "正在分离音频…");
            try
            {
                var model = SelectedTimeModel as CutVideoModel;
                // The clone is taken before IsDetached is set, so undo can restore the attached
                // state by copying the clone back.
                var cutVideoOrig = model.BsonDeepClone();
                model.IsDetached = true;
                this.RaisePropertyChanged(r => r.CanDetach);
                var originFilepath = LocalVideoFolder.PathCombine(model.FileName);
                // This waveform goes to MusicFolder under the clip's AudioPicName at height 40.
                // The 15-high picture in LocalVideoFolder is a separate file.
                var savePath = MusicFolder.PathCombine(model.AudioPicName);
                await SaveAudioPicIfNeed(originFilepath, savePath, model.OriginDuration, 40);
                var isOtherAudioContainPosition = false;

                var sortedAudioList = CutAudioList.OrderBy(c => c.StartPosition);
                // isOtherAudioContainPosition is true when no audio clip covers the video's start,
                // and is cleared again if the next audio clip begins before the video ends.
                // Example: audio at [0, 5,000] and a video from 8,000 lasting 4,000 puts the audio
                // at 8,000. If another audio clip starts at 10,000, the two would overlap, so the
                // new clip is appended at MaxAudioDuration.
                isOtherAudioContainPosition = sortedAudioList.FirstOrDefault(c => model.StartPosition >= c.StartPosition && model.StartPosition <= c.StartPosition + c.Duration * c.SpeedRatio) == null;
                if (isOtherAudioContainPosition)
                {
                    CutAudioModel nextAudio = sortedAudioList.FirstOrDefault(c => c.StartPosition > model.StartPosition);
                    if (nextAudio != null && model.StartPosition + model.Duration * model.SpeedRatio > nextAudio.StartPosition)
                    {
                        isOtherAudioContainPosition = false;
                    }
                }
                
                // The audio clip copies the video's source range, speed and volume.
                var cut = new CutAudioModel()
                {
                    FileName = model.FileName,
                    Duration = model.Duration,
                    OriginStartPosition = model.OriginStartPosition,
                    OriginDuration = model.OriginDuration,
                    TimeUnit = TimeUnit,
                    SpeedRatio = model.SpeedRatio,
                    Volume = model.Volume,
                    StartPosition = isOtherAudioContainPosition ? model.StartPosition : MaxAudioDuration
                };
                CutAudioList.Add(cut);
                // Recorded under TrackType.视频, so undo and redo take the 音视频分离 branch, which
                // handles the video state and the audio clip together.
                UndoStack.Push(new OperateHistory(TrackType.视频)
                        { OperateType = OperateType.音视频分离, Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cutVideoOrig, model), Added = new Tuple<BaseTimeModel, BaseTimeModel>(cut, null) });
            }
            catch (Exception e)
            {
                // A failure is logged, reported to AppCenter and shown in a dialog, and finally
                // clears the loading state either way. If the failure comes after IsDetached was
                // set, the video stays marked detached.
                Log.Error(e.ToString());
                AppCenter.TrackException(e, "分离音频失败");
                InfoWindow window = Singleton<InfoWindow>.Instance;
                window.InfoText = "分离音频失败";
                window.OKText = "确定";
                window.ShowDialog();
            }
            finally
            {
                GlobalEvent.FireEvent<string>("设置加载状态", null);
            }
        }


        /// <summary>
        /// 缩放命令
        /// </summary>
        [BsonIgnore]
        public ICommand AxisZoomCommand
        {
            // Each read of this property builds a new DelegateCommand instance.
            get
            {
                return new DelegateCommand<string>(args =>
                {
                    switch (args)
                    {
                        case "ZoomIn":
                            {
                                // Only zooming in checks CheckOverMemory; zooming out always goes
                                // ahead.
                                if (MemoryHelper.CheckOverMemory())
                                {
                                    return;
                                }
                                // The step is 0.067 in and 0.066 out, clamped to [0, 1]. Example:
                                // zooming in from 0.6 gives 0.667 and TimeUnit 15; zooming out
                                // from 0.6 gives 0.534 and TimeUnit 25.
                                if (TimeScale + 0.067 > 1)
                                {
                                    TimeScale = 1;
                                }
                                else
                                {
                                    TimeScale += 0.067;
                                }
                            }
                            break;
                        case "ZoomOut":
                            {
                                if (TimeScale - 0.066 < 0)
                                {
                                    TimeScale = 0;
                                }
                                else
                                {
                                    TimeScale -= 0.066;
                                }
                            }
                            break;
                    }
                });
            }
        }


        /// <summary>
        /// 裁剪命令
        /// </summary>
        [BsonIgnore]
        public ICommand AxisCutCommand
        {
            get
            {
                // Splits the selected video or audio clip at the playhead into the shortened clip
                // and a new clip after it, and records one 分割 entry.
                return new DelegateCommand(() =>
                {
                    // CanCut needs a selection that is not an effect and more than 25 ms of axis
                    // on both sides of the playhead. Example: with start 10,000 and AxisDuration
                    // 6,000, a cut at 10,020 is refused, at 10,030 allowed, and at 15,980 refused.
                    if (!CanCut)
                    {
                        return;
                    }

                    var operateHistory = new OperateHistory(TrackType.无)
                    {
                        OperateType = OperateType.分割
                    };
                    if (SelectedTimeModel is CutVideoModel)
                    {
                        operateHistory.TrackType = TrackType.视频;
                        var model = SelectedTimeModel as CutVideoModel;
                        // Removed keeps a snapshot of the unsplit clip for undo. splitModel starts
                        // as another copy and is then trimmed.
                        operateHistory.Removed = model.BsonDeepClone();
                        var splitModel = model.BsonDeepClone();

                        var oldDuration = model.Duration;
                        // The axis offset is converted to source time. Example: start 10,000,
                        // SpeedRatio 1, Duration 20,000, OriginStartPosition 0, cut at 15,000. The
                        // left part keeps 5,000; the right part gets OriginStartPosition 5,000 and
                        // Duration 15,000. The int cast drops any fraction from that
                        // OriginStartPosition.
                        model.Duration = (CurrentAxisTime - model.StartPosition) / model.SpeedRatio;
                        splitModel.OriginStartPosition = (int)(model.OriginStartPosition + model.Duration);
                        // splitModel begins at the shortened clip's start plus its new
                        // AxisDuration.
                        splitModel.StartPosition = model.StartPosition + model.AxisDuration;
                        splitModel.Duration = oldDuration - model.Duration;

                        CutVideoList.Add(splitModel);
                        // The thumbnail fetch for the new piece is started but not awaited.
                        ImageCacheManager.Instance.FetchImageAsync(this, (int)splitModel.StartPosition, (int)(6.25 * TimeUnit * 1000));
                        model.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                        splitModel.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                        operateHistory.Added = new Tuple<BaseTimeModel, BaseTimeModel>(model, splitModel);
                    }
                    else if (SelectedTimeModel is CutAudioModel)
                    {
                        var model = SelectedTimeModel as CutAudioModel;
                        operateHistory.Removed = model.BsonDeepClone();

                        var splitModel = model.BsonDeepClone();

                        var oldDuration = model.Duration;
                        model.Duration = (CurrentAxisTime - model.StartPosition) / model.SpeedRatio;
                        splitModel.OriginStartPosition = (int)(model.OriginStartPosition + model.Duration);
                        splitModel.StartPosition = model.StartPosition + model.AxisDuration;
                        splitModel.Duration = oldDuration - model.Duration;
                        // List membership decides the track. A clip in neither list is still
                        // shortened, but no second half is added and TrackType stays 无.
                        if (CutAudioList.Contains(model))
                        {
                            operateHistory.TrackType = TrackType.音频;
                            CutAudioList.Add(splitModel);
                        }
                        else if (CutMusicList.Contains(model))
                        {
                            operateHistory.TrackType = TrackType.音乐;
                            CutMusicList.Add(splitModel);
                        }
                        model.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                        splitModel.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                        operateHistory.Added = new Tuple<BaseTimeModel, BaseTimeModel>(model, splitModel);
                    }
                    // The selection is cleared before the push, so CanCut, CanDetach and CanSpeed
                    // turn false for the next action.
                    SelectedTimeModel = null;
                    UndoStack.Push(operateHistory);
                    GlobalEvent.FireEvent("设置播放器状态", false);
                    SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
                });
            }
        }

        /// <summary>
        /// 删除命令
        /// </summary>
        [BsonIgnore]
        public ICommand AxisDeleteCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Deletes the selection from whichever track holds it. Removed holds the
                    // removed object itself, so undo can add the same instance back.
                    if (SelectedTimeModel == null)
                    {
                        return;
                    }

                    TrackType trackType = TrackType.无;
                    var removeModel = SelectedTimeModel;

                    if (SelectedTimeModel is CutEffectModel)
                    {
                        trackType = TrackType.特效;
                        CutEffectList.Remove(SelectedTimeModel as CutEffectModel);
                    }
                    else if (SelectedTimeModel is CutVideoModel)
                    {
                        trackType = TrackType.视频;
                        CutVideoList.Remove(SelectedTimeModel as CutVideoModel);
                        // Removing a video closes the gap by repacking the track. Audio, music and
                        // effects keep their positions.
                        ResetVideoPosition();
                    }
                    else if (SelectedTimeModel is CutAudioModel)
                    {
                        var model = SelectedTimeModel as CutAudioModel;
                        if (CutAudioList.Contains(model))
                        {
                            trackType = TrackType.音频;
                            CutAudioList.Remove(model);
                        }
                        else if (CutMusicList.Contains(model))
                        {
                            trackType = TrackType.音乐;
                            CutMusicList.Remove(model);
                        }
                    }
                    // History is pushed even when an audio clip was in neither list. That entry
                    // has TrackType 无, which no branch of undo or redo handles.
                    UndoStack.Push(new OperateHistory(trackType) { OperateType = OperateType.删除, Removed = removeModel });
                    SelectedTimeModel = null;
                    GlobalEvent.FireEvent("设置播放器状态", false);
                    SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
                });
            }
        }


        /// <summary>
        /// 撤销
        /// </summary>
        [BsonIgnore]
        public ICommand AxisUndoCommand
        {
            get
            {
                // Undo pops one entry, applies its reverse and moves the same entry to RedoStack.
                // Snapshot-based cases swap state: the stored snapshot is copied onto the live
                // clip and replaced by a clone of the clip's previous state, so redo applies the
                // other side of the same entry.
                return new DelegateCommand(() =>
                {
                      if (UndoStack.Count == 0)
                        {
                            return;
                        }

                        var operateHistory = UndoStack.Pop();

                        // Local function for audio and music entries. It acts on whichever
                        // collection the track switch below passes in.
                        void UsePopCollection(ObservableCollection<CutAudioModel> collection)
                        {
                            switch (operateHistory.OperateType)
                            {
                                case OperateType.增加:
                                    collection.Remove(operateHistory.Added.Item1 as CutAudioModel);
                                    break;
                                case OperateType.删除:
                                    collection.Add(operateHistory.Removed as CutAudioModel);
                                    break;
                                // Swap example: Modified is (stored, live). cloneItem2 copies
                                // live, stored is copied onto live, and Modified becomes (copy of
                                // live before undo, live).
                                case OperateType.修改:
                                    {
                                        var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                        operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                        operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                    }
                                    break;
                                // Removed holds the unsplit clip. The shortened clip's state is
                                // saved, the unsplit values are copied back onto it and the second
                                // half is removed. The saved shortened state then becomes Removed
                                // for redo.
                                case OperateType.分割:
                                    {
                                        var cloneItem1 = operateHistory.Added.Item1.BsonDeepClone();
                                        operateHistory.Removed.CopyPropertiesTo(operateHistory.Added.Item1);
                                        collection.Remove(operateHistory.Added.Item2 as CutAudioModel);
                                        operateHistory.Removed = cloneItem1;
                                        operateHistory.Added.Item1.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                        operateHistory.Added.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                    }
                                    break;
                                // Undoing an auto-fill removes every copy listed in AddedList.
                                case OperateType.音乐自动填充:
                                    foreach (var item in operateHistory.AddedList)
                                    {
                                        collection.Remove(item as CutAudioModel);
                                    }
                                    break;
                                // After the model swap, each key in SpeedModifyDic trades its
                                // stored StartPosition with its current one. Example: dic[clip] =
                                // 5,000 while the clip starts at 7,000; afterwards the clip starts
                                // at 5,000 and the dictionary holds 7,000, ready for redo.
                                case OperateType.调速:
                                    {
                                        var cloneItem1 = operateHistory.Modified.Item2.BsonDeepClone();
                                        operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                        operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem1, operateHistory.Modified.Item2);
                                        GlobalEvent.FireEvent("调速撤消刷新");

                                        var speedModifyDic = operateHistory.SpeedModifyDic;
                                        foreach (var item in speedModifyDic.Keys.ToList())
                                        {
                                            var temp = speedModifyDic[item];
                                            speedModifyDic[item] = item.StartPosition;
                                            item.StartPosition = temp;
                                        }
                                        operateHistory.Modified.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                        GlobalEvent.FireEvent("调速");
                                    }
                                    break;
                            }
                        }

                        // The entry's track picks the branch. Every video case ends with
                        // ResetVideoPosition, so the video track is repacked after each video
                        // undo.
                        switch (operateHistory.TrackType)
                        {
                            case TrackType.视频:
                                {
                                    switch (operateHistory.OperateType)
                                    {
                                        case OperateType.增加:
                                            CutVideoList.Remove(operateHistory.Added.Item1 as CutVideoModel);
                                            // The 0.1 nudge fixes the order for a later redo.
                                            // Example: X at 3,000 (Duration 2,000) was followed by
                                            // Y at 5,000. Undo removes X and the repack moves Y to
                                            // 3,000; X is set to 2,999.9. Redo adds X, and the
                                            // repack sorts X before Y again.
                                            operateHistory.Added.Item1.StartPosition -= 0.1;
                                            break;
                                        case OperateType.删除:
                                            // A deleted video comes back 0.1 before its recorded
                                            // start. The clip that moved into that start during
                                            // the delete then sorts after it. Example: deleting X
                                            // at 3,000 pulled Y to 3,000; X restored at 2,999.9
                                            // goes first and Y follows it.
                                            var re = operateHistory.Removed as CutVideoModel;
                                            re.StartPosition -= 0.1;
                                            CutVideoList.Add(re);
                                            break;
                                        case OperateType.修改:
                                            {
                                                var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                                operateHistory.Modified.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                            }
                                            break;
                                        // Reverses a detach. The snapshot taken before IsDetached
                                        // was set is copied back onto the video, and the audio
                                        // clip created for it is removed.
                                        case OperateType.音视频分离:
                                            {
                                                var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                                CutAudioList.Remove(operateHistory.Added.Item1 as CutAudioModel);
                                                this.RaisePropertyChanged(r => r.CanDetach);
                                            }
                                            break;
                                        // Reverses a reorder. VideoMoved holds an index and the
                                        // moved clip. The clip is set 0.1 before the clip found
                                        // for that index when its current index is higher, or 0.1
                                        // after it otherwise, and ResetVideoPosition settles it
                                        // there. Example: current index 3, recorded index 1 places
                                        // it just before the clip at 1. The current index is
                                        // stored for redo.
                                        case OperateType.视频交换位置:
                                            var oldIndex = VideoModelExtension.ViewIndexOf(CutVideoList, operateHistory.VideoMoved.Item2);
                                            var baseCurrent = VideoModelExtension.GetIndexOfView(CutVideoList, operateHistory.VideoMoved.Item1);
                                            if (oldIndex > operateHistory.VideoMoved.Item1)
                                            {
                                                operateHistory.VideoMoved.Item2.StartPosition = baseCurrent.StartPosition - 0.1;
                                            }
                                            else
                                            {
                                                operateHistory.VideoMoved.Item2.StartPosition = baseCurrent.StartPosition + 0.1;
                                            }
                                            operateHistory.VideoMoved = new Tuple<int, BaseTimeModel>(oldIndex, operateHistory.VideoMoved.Item2);
                                            break;
                                        case OperateType.分割:
                                            {
                                                var cloneItem1 = operateHistory.Added.Item1.BsonDeepClone();
                                                operateHistory.Removed.CopyPropertiesTo(operateHistory.Added.Item1);
                                                CutVideoList.Remove(operateHistory.Added.Item2 as CutVideoModel);
                                                operateHistory.Removed = cloneItem1;
                                                operateHistory.Added.Item1.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                                operateHistory.Added.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                            }
                                            break;
                                        // Undoing a video speed change swaps the model state and
                                        // fires the two refresh events. Positions then follow from
                                        // ResetVideoPosition.
                                        case OperateType.调速:
                                            {
                                                var cloneItem1 = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem1, operateHistory.Modified.Item2);
                                                operateHistory.Modified.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                                GlobalEvent.FireEvent("调速撤消刷新");
                                                GlobalEvent.FireEvent("调速");
                                            }
                                            break;
                                    }
                                    ResetVideoPosition();
                                }
                                break;
                            // Audio and music share UsePopCollection; only the target collection
                            // differs.
                            case TrackType.音频:
                            case TrackType.音乐:
                                {
                                    ObservableCollection<CutAudioModel> collection = CutMusicList;
                                    if (operateHistory.TrackType == TrackType.音频)
                                    {
                                        collection = CutAudioList;
                                    }
                                    UsePopCollection(collection);
                                }
                                break;
                            // An entry flagged with both audio and music records a clip moved
                            // between those tracks. Undo moves the live clip to the other list and
                            // copies the stored state onto it, keeping a clone of its state before
                            // undo in Modified for redo.
                            case TrackType.音频 | TrackType.音乐:
                                {
                                    var item = operateHistory.Modified.Item2 as CutAudioModel;
                                    var cloneItem = item.BsonDeepClone();
                                    if (CutAudioList.Contains(item))
                                    {
                                        CutAudioList.Remove(item);
                                        operateHistory.Modified.Item1.CopyPropertiesTo(item);
                                        CutMusicList.Add(item);
                                    }
                                    else if (CutMusicList.Contains(item))
                                    {
                                        CutMusicList.Remove(item);
                                        operateHistory.Modified.Item1.CopyPropertiesTo(item);
                                        CutAudioList.Add(item);
                                    }
                                    operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem, item);
                                }
                                break;
                            case TrackType.特效:
                                {
                                    // Clearing the selection first also clears the Selected*Model
                                    // properties, through OnSelectedTimeModelChanged.
                                    SelectedTimeModel = null;
                                    switch (operateHistory.OperateType)
                                    {
                                        case OperateType.增加:
                                            CutEffectList.Remove(operateHistory.Added.Item1 as CutEffectModel);
                                            break;
                                        case OperateType.删除:
                                            CutEffectList.Add(operateHistory.Removed as CutEffectModel);
                                            break;
                                        case OperateType.修改:
                                            {
                                                var tempItem = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(tempItem, operateHistory.Modified.Item2);
                                            }
                                            break;
                                    }
                                }
                                break;
                        }
                        // The entry moves to RedoStack through InternalPush, then the player is
                        // set with false and the play position is refreshed on all three media
                        // tracks.
                        RedoStack.InternalPush(operateHistory);
                        GlobalEvent.FireEvent("设置播放器状态", false);
                        SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
                    
                });
            }
        }

        /// <summary>
        /// 重做
        /// </summary>
        [BsonIgnore]
        public ICommand AxisRedoCommand
        {
            get
            {
                // Redo mirrors undo case by case: undone adds are added again, undone removals are
                // removed again, and the snapshot swaps run the same way, because each undo left
                // the other state stored in the entry.
                return new DelegateCommand(() =>
                {
                   
                        if (RedoStack.Count == 0)
                        {
                            return;
                        }

                        var operateHistory = RedoStack.Pop();

                        void UsePopCollection(ObservableCollection<CutAudioModel> collection)
                        {
                            switch (operateHistory.OperateType)
                            {
                                case OperateType.增加:
                                    collection.Add(operateHistory.Added.Item1 as CutAudioModel);
                                    break;
                                case OperateType.删除:
                                    collection.Remove(operateHistory.Removed as CutAudioModel);
                                    break;
                                case OperateType.修改:
                                    { 
                                        var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                        operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                        operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                    }
                                    break;
                                case OperateType.分割:
                                    {
                                        var cloneItem1 = operateHistory.Added.Item1.BsonDeepClone();
                                        operateHistory.Removed.CopyPropertiesTo(operateHistory.Added.Item1);
                                        collection.Add(operateHistory.Added.Item2 as CutAudioModel);
                                        operateHistory.Removed = cloneItem1;
                                        operateHistory.Added.Item1.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                        operateHistory.Added.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                    }
                                    break;
                                case OperateType.音乐自动填充:
                                    foreach (var item in operateHistory.AddedList)
                                    {
                                        collection.Add(item as CutAudioModel);
                                    }
                                    break;
                                case OperateType.调速:
                                    {
                                        var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                        operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                        operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                        GlobalEvent.FireEvent("调速撤消刷新");

                                        var speedModifyDic = operateHistory.SpeedModifyDic;
                                        foreach (var item in speedModifyDic.Keys.ToList())
                                        {
                                            var temp = speedModifyDic[item];
                                            speedModifyDic[item] = item.StartPosition;
                                            item.StartPosition = temp;
                                        }
                                        operateHistory.Modified.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                        GlobalEvent.FireEvent("调速");
                                    }
                                    break;
                            }
                        }

                        switch (operateHistory.TrackType)
                        {
                            case TrackType.视频:
                                {
                                    switch (operateHistory.OperateType)
                                    {
                                        case OperateType.增加:
                                            // The clip keeps the StartPosition that undo nudged,
                                            // and ResetVideoPosition below packs it into that
                                            // spot.
                                            CutVideoList.Add(operateHistory.Added.Item1 as CutVideoModel);
                                            break;
                                        case OperateType.删除:
                                            CutVideoList.Remove(operateHistory.Removed as CutVideoModel);
                                            break;
                                        case OperateType.修改:
                                            {
                                                var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                                operateHistory.Modified.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                            }
                                            break;
                                        // Applies a detach again. The detached state saved by undo
                                        // is copied back onto the video, and the audio clip is
                                        // added again.
                                        case OperateType.音视频分离:
                                            {
                                                var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                                CutAudioList.Add(operateHistory.Added.Item1 as CutAudioModel);
                                                this.RaisePropertyChanged(r => r.CanDetach);
                                            }
                                            break;
                                        // Uses the same placement rule as undo, with the index
                                        // stored by undo, so the clip returns to where the
                                        // recorded move put it.
                                        case OperateType.视频交换位置:
                                            var oldIndex = VideoModelExtension.ViewIndexOf(CutVideoList, operateHistory.VideoMoved.Item2);
                                            var baseCurrent = VideoModelExtension.GetIndexOfView(CutVideoList, operateHistory.VideoMoved.Item1);
                                            if (oldIndex > operateHistory.VideoMoved.Item1)
                                            {
                                                operateHistory.VideoMoved.Item2.StartPosition = baseCurrent.StartPosition - 0.1;
                                            }
                                            else
                                            {
                                                operateHistory.VideoMoved.Item2.StartPosition = baseCurrent.StartPosition + 0.1;
                                            }
                                            operateHistory.VideoMoved = new Tuple<int, BaseTimeModel>(oldIndex, operateHistory.VideoMoved.Item2);
                                            break;
                                        case OperateType.分割:
                                            {
                                                var cloneItem1 = operateHistory.Added.Item1.BsonDeepClone();
                                                operateHistory.Removed.CopyPropertiesTo(operateHistory.Added.Item1);
                                                CutVideoList.Add(operateHistory.Added.Item2 as CutVideoModel);
                                                operateHistory.Removed = cloneItem1;
                                                operateHistory.Added.Item1.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                                operateHistory.Added.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                            }
                                            break;
                                        case OperateType.调速:
                                            {
                                                var cloneItem2 = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem2, operateHistory.Modified.Item2);
                                                operateHistory.Modified.Item2.RaisePropertyChanged(r => r.RaiseAudioPicProp);
                                                GlobalEvent.FireEvent("调速撤消刷新");
                                                GlobalEvent.FireEvent("调速");
                                            }
                                            break;
                                    }
                                    ResetVideoPosition();
                                }
                                break;
                            case TrackType.音频:
                            case TrackType.音乐:
                                {
                                    ObservableCollection<CutAudioModel> collection = CutMusicList;
                                    if (operateHistory.TrackType == TrackType.音频)
                                    {
                                        collection = CutAudioList;
                                    }
                                    UsePopCollection(collection);
                                }
                                break;
                            // Repeats the cross-track move, taking the clip back to the list it
                            // was in before undo.
                            case TrackType.音频 | TrackType.音乐:
                                {
                                    var item = operateHistory.Modified.Item2 as CutAudioModel;
                                    var cloneItem = item.BsonDeepClone();
                                    if (CutAudioList.Contains(item))
                                    {
                                        CutAudioList.Remove(item);
                                        operateHistory.Modified.Item1.CopyPropertiesTo(item);
                                        CutMusicList.Add(item);
                                    }
                                    else if (CutMusicList.Contains(item))
                                    {
                                        CutMusicList.Remove(item);
                                        operateHistory.Modified.Item1.CopyPropertiesTo(item);
                                        CutAudioList.Add(item);
                                    }
                                    operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneItem, item);
                                }
                                break;
                            case TrackType.特效:
                                {
                                    SelectedTimeModel = null;
                                    switch (operateHistory.OperateType)
                                    {
                                        case OperateType.增加:
                                            CutEffectList.Add(operateHistory.Added.Item1 as CutEffectModel);
                                            break;
                                        case OperateType.删除:
                                            CutEffectList.Remove(operateHistory.Removed as CutEffectModel);
                                            break;
                                        case OperateType.修改:
                                            {
                                                var tempItem = operateHistory.Modified.Item2.BsonDeepClone();
                                                operateHistory.Modified.Item1.CopyPropertiesTo(operateHistory.Modified.Item2);
                                                operateHistory.Modified = new Tuple<BaseTimeModel, BaseTimeModel>(tempItem, operateHistory.Modified.Item2);
                                            }
                                            break;
                                    }
                                }
                                break;
                        }
                        // Goes back onto UndoStack through InternalPush, so the same entry can be
                        // undone again.
                        UndoStack.InternalPush(operateHistory);

                        GlobalEvent.FireEvent("设置播放器状态", false);
                        SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
                   
                     
                });
            }
        }

        /// <summary>
        /// 复制
        /// </summary>
        [BsonIgnore]
        public ICommand AxisCopyCommand
        {
            get
            {
                // Duplicates the selection with BsonDeepClone, places the copy according to its
                // type, selects it and records an 增加 entry.
                return new DelegateCommand(() =>
                {
                     if (SelectedTimeModel == null)
                        {
                            return;
                        }

                        // The memory check cancels the copy without a message.
                        if (MemoryHelper.CheckOverMemory())
                        {
                            return;
                        }

                        if (SelectedTimeModel == null)
                        {
                            return;
                        }

                        var trackType = TrackType.无;
                        var copy = SelectedTimeModel.BsonDeepClone();

                        if (SelectedTimeModel is CutEffectModel)
                        {
                            trackType = TrackType.特效;
                            // An effect copy starts 1,000 ms after its source instead of at a
                            // track end.
                            copy.StartPosition = SelectedTimeModel.StartPosition + 1000;
                            CutEffectList.Add(copy as CutEffectModel);
                        }
                        else if (SelectedTimeModel is CutVideoModel)
                        {
                            // A video copy is refused while the thumbnail cache is fetching. The
                            // refusal is logged and tracked as an AppCenter event, and no history
                            // is written.
                            if (ImageCacheManager.Instance.IsFetching)
                            {
                                Log.Warning("复制操作过快");
                                AppCenter.TrackEvent("复制操作过快");
                                return;
                            }
                            trackType = TrackType.视频;
                            // A video copy goes to the current video end, after every clip, so the
                            // track needs no repacking.
                            copy.StartPosition = MaxVideoDuration;
                            CutVideoList.Add(copy as CutVideoModel);
                            ImageCacheManager.Instance.FetchImageAsync(this, (((int)copy.StartPosition).GetDivisibleInt(100)), (int)(6.25 * copy.TimeUnit * 1000));
                        }
                        else if (SelectedTimeModel is CutAudioModel)
                        {
                            // An audio copy is appended at the end of whichever track holds its
                            // source. If the source is in neither list, the copy is placed
                            // nowhere, yet it is still selected and recorded with TrackType 无.
                            var tempModel = SelectedTimeModel as CutAudioModel;
                            if (CutAudioList.Contains(tempModel))
                            {
                                trackType = TrackType.音频;
                                copy.StartPosition = MaxAudioDuration;
                                CutAudioList.Add(copy as CutAudioModel);
                            }
                            else if (CutMusicList.Contains(tempModel))
                            {
                                trackType = TrackType.音乐;
                                copy.StartPosition = MaxMusicDuration;
                                CutMusicList.Add(copy as CutAudioModel);
                            }
                        }
                        // Selecting the copy runs OnSelectedTimeModelChanged, which briefly sets
                        // the selection to null when a clip was already selected.
                        SelectedTimeModel = copy;
                        UndoStack.Push(new OperateHistory(trackType) { OperateType = OperateType.增加, Added = new Tuple<BaseTimeModel, BaseTimeModel>(copy, null) });
                        GlobalEvent.FireEvent("设置播放器状态", false);
                        SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
  
                    
                });
            }
        }

        /// <summary>
        /// 自动填充
        /// </summary>
        public ICommand AxisAutoFillCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                  
                    // The memory check comes before the player event. Any CutAudioModel selection
                    // is accepted, including a clip from CutAudioList, but copies always go into
                    // CutMusicList.
                    if (MemoryHelper.CheckOverMemory())
                    {
                        return;
                    }
                    GlobalEvent.FireEvent("设置播放器状态", false);
                    var model = SelectedTimeModel as CutAudioModel;
                    if (model == null)
                    {
                        Log.Error("选择的不是音乐");
                        return;
                    }
                    // This fills the music track from its current end to the end of the video
                    // track with copies of the selection, then adds one shortened tail copy for
                    // any remainder.
                    // Example: music ends at 10,000, video at 35,000, AxisDuration 10,000. That
                    // gives copies at 10,000 and 20,000 and a tail at 30,000 whose Duration is
                    // 5,000 / SpeedRatio.
                    var currentAxis = MaxMusicDuration;
                    var remainDuration = MaxVideoDuration - currentAxis;
                    // When the music already reaches or passes the video end, remainDuration is
                    // zero or negative. No full copies or tail are then added, but an empty 音乐自动填充
                    // entry is still pushed.
                    var copyCount = (int)(remainDuration / model.AxisDuration);
                    var operationHistories = new List<BaseTimeModel>();
                    for (var i = 0; i < copyCount; i++)
                    {
                        var copy = model.BsonDeepClone();
                        copy.StartPosition = currentAxis;
                        CutMusicList.Add(copy);
                        operationHistories.Add(copy);
                        currentAxis += model.AxisDuration;
                    }

                    var tempRemainDuration = remainDuration % model.AxisDuration;
                    if (tempRemainDuration > 0)
                    {
                        var tailCopy = model.BsonDeepClone();
                        tailCopy.StartPosition = currentAxis;
                        // The tail's Duration converts the axis remainder to source time by
                        // dividing by SpeedRatio, the same conversion AxisCutCommand uses.
                        tailCopy.Duration = tempRemainDuration / model.SpeedRatio;
                        CutMusicList.Add(tailCopy);
                        operationHistories.Add(tailCopy);
                    }
                    // All the copies share one history entry, so a single undo removes the whole
                    // fill.
                    UndoStack.Push(new OperateHistory(TrackType.音乐) { OperateType = OperateType.音乐自动填充, AddedList = operationHistories });
                  
                    
                });
            }
        }

        /// <summary>
        /// 音视频分离
        /// </summary>
        public ICommand AxisDetachCommand
        {
            get
            {
                // Wraps DetachAudio. Its async void body runs without the command awaiting it.
                return new DelegateCommand(DetachAudio);
            }
        }
      
        #endregion

        #region Material

        /// <summary>
        /// InitImages fills this with resource paths starting with /WelneVel.App;Component, the
        /// same prefix that HeaderGeneratedPath treats as a resource path.
        /// </summary>
        private ObservableCollection<string> customImages = new ObservableCollection<string>();
        /// <summary>
        /// 用户自定义添加的图片全路径
        /// </summary>
        public ObservableCollection<string> CustomImages
        {
            get => customImages;
            set
            {
                if (Equals(customImages, value))
                {
                    return;
                }
                customImages = value;
                OnPropertyChanged(nameof(CustomImages));
            }
        }
        /// <summary>
        /// 初始化视频图片
        /// </summary>
        public void InitImages()
        {
            // Appends twelve fixed entries without checking for ones already present, so each
            // further call adds them again.
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/花朵.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/跟随星星.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/彩虹.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/奖杯.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/点赞.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/比心.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/你太棒了.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/奖牌.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/巴西菊.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/赞.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/good.png");
            CustomImages.Add(@"/WelneVel.App;Component/Images/Edit/Clip/贴图/大/星星.png");
        }

	    /// <summary>
	    /// Defaults to construction time. Unlike NameDateStr, it has no BsonIgnore attribute.
	    /// </summary>
	    private DateTime modifyTime = DateTime.Now;
	    public DateTime ModifyTime
	    {
	        get => modifyTime;
	        set
	        {
	            if (Equals(modifyTime, value))
	            {
	                return;
	            }

	            modifyTime = value;
	            OnPropertyChanged(nameof(ModifyTime));
	        }
	    }

        /// <summary>
        /// While this is true, every folder property returns an empty string and creates nothing. A
        /// change re-announces only HeaderFolder, HeaderGeneratedPath and CustomImageFolder.
        /// </summary>
        private bool isFirst;
        [BsonIgnore]
        [JsonIgnore]
        public bool IsFirst 
        {
            get => isFirst;
            set
            {
                if (isFirst == value)
                {
                    return;
                }
                isFirst = value;
                OnPropertyChanged(nameof(HeaderFolder));
                OnPropertyChanged(nameof(HeaderGeneratedPath));
                OnPropertyChanged(nameof(CustomImageFolder));
                OnPropertyChanged(nameof(IsFirst));
            } 
        } 
        #endregion

        #region Edit

        /// <summary>
        /// BsonId makes this the LiteDB document key. Each model gets a new GUID, which BaseFolder
        /// also uses as the draft folder name.
        /// </summary>
        [BsonId]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// 编辑器当前刻度下的滚动条X轴绝对偏移值
        /// </summary>
        [BsonIgnore]
        public double CurrentAxisOffsetX
        {
            // Derived as ms / 1000 / TimeUnit × 160. Example: 40,000 ms at TimeUnit 20 gives 320.
            // The setter inverts the formula and goes through CurrentAxisTime, which raises this
            // property as well.
            get => CurrentAxisTime / 1000 / TimeUnit * 160;
            set
            {
                if (CurrentAxisOffsetX == value)
                {
                    return;
                }
                CurrentAxisTime = value / 160 * TimeUnit * 1000;
                OnPropertyChanged(nameof(CurrentAxisOffsetX));
            }
        }

        private double currentAxisTime;
        /// <summary>
        /// 滚动到当前时间（毫秒）
        /// </summary>
        [BsonIgnore]
        public double CurrentAxisTime
        {
            // There is no equality check, so every assignment, even of the same value, re-raises
            // the derived properties and runs OnCurrentAxisTimeChanged.
            get => currentAxisTime;

            set
            {
                currentAxisTime = value;
                OnPropertyChanged(nameof(CurrentAxisOffsetX));
                OnPropertyChanged(nameof(CurrentSliderValue));
                OnPropertyChanged(nameof(CanCut));
                OnCurrentAxisTimeChanged();
                OnPropertyChanged(nameof(CurrentAxisTime));
            }
        }

        /// <summary>
        /// Runs on every playhead change. It toggles effect visibility and, only when a different
        /// clip takes over, fires jumps for audio and music. Video positioning is left to
        /// SetPlayPosition.
        /// </summary>
        private void OnCurrentAxisTimeChanged()
        {
            var axisTime = CurrentAxisTime;

            foreach (var cut in CutEffectList)
            {
                // An effect is visible on [StartPosition, StartPosition + Duration], inclusive at
                // both ends, with no SpeedRatio scaling.
                if (CurrentAxisTime >= cut.StartPosition && axisTime <= cut.StartPosition + cut.Duration)
                {
                    cut.IsVisiable = true;
                }
                else
                {
                    cut.IsVisiable = false;
                }
            }

            var nextAudio = CutAudioList.FirstOrDefault(c => axisTime >= c.StartPosition && axisTime <= c.StartPosition + c.AxisDuration);
            if (nextAudio == null)
            {
                CurrentPlayAudio = null;
            }
            else
            {
                // Unlike SetPlayPosition, this sends no event while the same clip stays under the
                // playhead.
                if (CurrentPlayAudio != nextAudio)
                {
                    GlobalEvent.FireEvent("编辑窗口跳转时间", TrackType.音频, (BaseTimeModel)nextAudio, nextAudio.OriginStartPosition + (axisTime - nextAudio.StartPosition) / nextAudio.SpeedRatio, false);
                }
            }

            var nextMusic = CutMusicList.FirstOrDefault(c => axisTime >= c.StartPosition && axisTime <= c.StartPosition + c.AxisDuration);
            if (nextMusic == null)
            {
                CurrentPlayMusic = null;
            }
            else
            {
                if (CurrentPlayMusic != nextMusic)
                {
                    GlobalEvent.FireEvent("编辑窗口跳转时间", TrackType.音乐, (BaseTimeModel)nextMusic, nextMusic.OriginStartPosition + (axisTime - nextMusic.StartPosition) / nextMusic.SpeedRatio, false);
                }
            }
        }

        /// <summary>
        /// 编辑器滚动条当前时间百分比
        /// </summary>
        [BsonIgnore]
        public double CurrentSliderValue
        {
            // The playhead as a fraction of the timeline. With all media tracks empty,
            // MaxTotalDuration is 0 and the division yields NaN or infinity. Example: 30,000 of
            // 120,000 gives 0.25, and setting 0.5 moves the playhead to 60,000.
            get => CurrentAxisTime / MaxTotalDuration;
            set
            {
                if (CurrentSliderValue == value)
                {
                    return;
                }
                CurrentAxisTime = value * MaxTotalDuration;
                OnPropertyChanged(nameof(CurrentSliderValue));
            }
        }

        /// <summary>
        /// This class only ever sets it to null, in SetPlayPosition, where it is also compared to
        /// choose the jump flag.
        /// </summary>
        private CutVideoModel currentPlayVideo;
        [BsonIgnore]
        [JsonIgnore]
        public CutVideoModel CurrentPlayVideo
        {
            get => currentPlayVideo;
            set
            {
                if (Equals(currentPlayVideo, value))
                {
                    return;
                }
                currentPlayVideo = value;
                OnPropertyChanged(nameof(CurrentPlayVideo));
            }
        }

        /// <summary>
        /// 是否可以裁剪
        /// </summary>
        public bool CanCut => SelectedTimeModel != null && !(SelectedTimeModel is CutEffectModel) && CurrentAxisTime - SelectedTimeModel.StartPosition > 25 && SelectedTimeModel.StartPosition + SelectedTimeModel.AxisDuration - CurrentAxisTime > 25;

        /// <summary>
        /// CanUndo and CanRedo are re-raised by the stack handlers wired in the constructor.
        /// </summary>
        [BsonIgnore]
        public bool CanUndo => UndoStack.Count > 0;

        [BsonIgnore]
        public bool CanRedo => RedoStack.Count > 0;

        /// <summary>
        /// 当前选择的Model，视频、图片、音频
        /// </summary>
        private BaseTimeModel selectedTimeModel;
        /// <summary>
        /// Changing the selection raises the Can* flags and AxisAutoFillCommand before
        /// OnSelectedTimeModelChanged runs.
        /// </summary>
        public BaseTimeModel SelectedTimeModel
        {
            get => selectedTimeModel;
            set
            {
                if (Equals(selectedTimeModel, value))
                {
                    return;
                }
                var oldValue = SelectedTimeModel;
                selectedTimeModel = value;
                OnPropertyChanged(nameof(CanCut));
                OnPropertyChanged(nameof(CanDetach));
                OnPropertyChanged(nameof(CanSpeed));
                OnPropertyChanged(nameof(AxisAutoFillCommand));
                var newValue = SelectedTimeModel;
                OnSelectedTimeModelChanged(oldValue, newValue);
                OnPropertyChanged(nameof(SelectedTimeModel));
            }
        }

        /// <summary>
        /// When one clip replaces another, the selection is set to null and then to the new clip,
        /// so bindings see a deselect in between. Those nested assignments re-enter this method but
        /// stop, because one side is null each time. The typed Selected*Model properties then
        /// follow the selection, and a markup selection loads its settings into the editor fields.
        /// </summary>
        private void OnSelectedTimeModelChanged(object oldValue, object newValue)
        {
            if (oldValue != null && newValue != null)
            {
                SelectedTimeModel = null;
                SelectedTimeModel = newValue as BaseTimeModel;
            }
            this.RaisePropertyChanged(r => r.CanDetach);
            this.RaisePropertyChanged(r => r.CanSpeed);
            SelectedEffectImageModel = SelectedTimeModel as EffectImageModel;
            SelectedEffectMarkupModel = SelectedTimeModel as EffectMarkupModel;
            // Loading these fields runs their setters, which write the same values back into the
            // selected markup model.
            if (SelectedEffectMarkupModel != null)
            {
                SelectedMarkupColorString = SelectedEffectMarkupModel.MarkupColorString;
                SelectedMarkupThickness = SelectedEffectMarkupModel.MarkupThickness;
                SelectedMarkupOpacity = SelectedEffectMarkupModel.MarkupOpacity;
            }
            SelectedEffectTextModel = SelectedTimeModel as EffectTextModel;
        }

        private EffectType effectType;
        [BsonIgnore]
        public EffectType EffectType
        { 
            get => effectType;
            set 
            {
                if (effectType == value)
                {
                    return;
                }

                effectType = value;
                OnPropertyChanged(nameof(EffectType));
            }
                
        }

        //标注相关
        /// <summary>
        /// 当前标注类型 
        /// </summary>
        private EffectMarkupType effectMarkupType = EffectMarkupType.Rectangle;
        [BsonIgnore]
        public EffectMarkupType EffectMarkupType
        {
            get => effectMarkupType;
            set
            {
                if (effectMarkupType == value)
                {
                    return;
                }
                effectMarkupType = value;
                OnPropertyChanged(nameof(EffectMarkupType));
            }
        }

        //选中图片特效
        private EffectImageModel selectedEffectImageModel;
        [BsonIgnore]
        public EffectImageModel SelectedEffectImageModel
        {
            get => selectedEffectImageModel;
            set
            {
                if (Equals(selectedEffectImageModel, value))
                {
                    return;
                }
                selectedEffectImageModel = value;
                OnPropertyChanged(nameof(SelectedEffectImageModel));
            }
        }

        //选中标注特效
        private EffectMarkupModel selectedEffectMarkupModel;
        [BsonIgnore]
        public EffectMarkupModel SelectedEffectMarkupModel
        {
            get => selectedEffectMarkupModel;
            set
            {
                if (Equals(selectedEffectMarkupModel, value))
                {
                    return;
                }
                selectedEffectMarkupModel = value;
                OnPropertyChanged(nameof(SelectedEffectMarkupModel));
            }
        }

        /// <summary>
        /// Editor values for the selected markup. Each setter pushes its new value into
        /// SelectedEffectMarkupModel when one is selected, and otherwise just keeps it.
        /// </summary>
        private string selectedMarkupColorString = "#ff1100";
        [BsonIgnore]
        public string SelectedMarkupColorString
        {
            get => selectedMarkupColorString;
            set
            {
                if (string.Equals(selectedMarkupColorString, value, StringComparison.Ordinal))
                {
                    return;
                }
                selectedMarkupColorString = value;
                OnSelectedMarkupColorStringChanged();
                OnPropertyChanged(nameof(SelectedMarkupColorString));
            }
        }

        private void OnSelectedMarkupColorStringChanged()
        {
            var model = SelectedEffectMarkupModel;
            // The null-conditional call skips the write when no markup model is selected.
            model?.Also(it => it.MarkupColorString = SelectedMarkupColorString);
        }

        private int selectedMarkupThickness = 6;
        [BsonIgnore]
        public int SelectedMarkupThickness
        {
            get => selectedMarkupThickness;
            set
            {
                if (selectedMarkupThickness == value)
                {
                    return;
                }

                selectedMarkupThickness = value;
                OnSelectedMarkupThicknessChanged();
                OnPropertyChanged(nameof(SelectedMarkupThickness));
            }
        }

        private void OnSelectedMarkupThicknessChanged()
        {
            SelectedEffectMarkupModel?.Also(it => it.MarkupThickness = SelectedMarkupThickness);
        }

        private double selectedMarkupOpacity = 1;
        [BsonIgnore]
        public double SelectedMarkupOpacity
        {
            get => selectedMarkupOpacity;
            set
            {
                if (selectedMarkupOpacity == value)
                {
                    return;
                }
                selectedMarkupOpacity = value;
                OnSelectedMarkupOpacityChanged();
                OnPropertyChanged(nameof(SelectedMarkupOpacity));
            }
        }

        private void OnSelectedMarkupOpacityChanged()
        {
            SelectedEffectMarkupModel?.Also(it => it.MarkupOpacity = SelectedMarkupOpacity);
        }

        //选中文字特效
        private EffectTextModel selectedEffectTextModel;
        [BsonIgnore]
        public EffectTextModel SelectedEffectTextModel
        {
            get => selectedEffectTextModel;
            set
            {
                if (Equals(selectedEffectTextModel, value))
                {
                    return;
                }
                selectedEffectTextModel = value;
                OnPropertyChanged(nameof(SelectedEffectTextModel));
            }
        }

        /// <summary>
        /// Only a video clip that is not yet detached can be detached. DetachAudio sets IsDetached,
        /// which turns this off.
        /// </summary>
        public bool CanDetach => SelectedTimeModel is CutVideoModel && !(SelectedTimeModel as CutVideoModel).IsDetached;

        /// <summary>
        /// Any selection except an effect can have its speed changed.
        /// </summary>
        public bool CanSpeed => SelectedTimeModel != null && !(SelectedTimeModel is CutEffectModel);

        /// <summary>
        /// 与视频类音量一致
        /// </summary>
        public double PreVolume { get; set; }

        /// <summary>
        /// 当前正在播放的音频，一段
        /// </summary>
        private CutAudioModel currentPlayAudio;

        /// <summary>
        /// Set to null by SetPlayPosition and OnCurrentAxisTimeChanged when no clip covers the
        /// playhead. OnCurrentAxisTimeChanged compares against it to skip repeated jump events.
        /// </summary>
        [BsonIgnore]
        public CutAudioModel CurrentPlayAudio
        {
            get => currentPlayAudio;
            set
            {
                if (Equals(currentPlayAudio, value))
                {
                    return;
                }
                currentPlayAudio = value;
                OnPropertyChanged(nameof(CurrentPlayAudio));
            }
        }

        /// <summary>
        /// 当前正在播放的音频，一段
        /// </summary>
        private CutAudioModel currentPlayMusic;

        [BsonIgnore]
        public CutAudioModel CurrentPlayMusic
        {
            get => currentPlayMusic;
            set
            {
                if (Equals(currentPlayMusic, value))
                {
                    return;
                }
                currentPlayMusic = value;
                OnPropertyChanged(nameof(CurrentPlayMusic));
            }
        }

        /// <summary>
        /// Loads PreVolume for the track named by CurrentVolumeTrackType. It takes the selected
        /// clip's volume if that clip belongs to the track, else the earliest clip's volume, else
        /// 1. PreVolume has no BsonIgnore and is what CurrentVolume returns.
        /// </summary>
        public void ResetCurrentVolume()
        {
            switch (CurrentVolumeTrackType)
            {
                case TrackType.视频:
                    // For video, any selected CutVideoModel is used, without checking that it is
                    // in CutVideoList.
                    if (SelectedTimeModel is CutVideoModel)
                    {
                        PreVolume = (SelectedTimeModel as CutVideoModel).Volume;
                    }
                    else if(CutVideoList.Count>0)
                    {
                        var videos=CutVideoList.OrderBy(c => c.StartPosition);
                        PreVolume = videos.FirstOrDefault().Volume;
                    }
                    else
                    {
                        PreVolume = 1;
                    }
                    break;
                case TrackType.音频:
                    bool isFind = false;
                    // For audio and music, the selection must really be in that list, because both
                    // tracks hold CutAudioModel.
                    if (SelectedTimeModel is CutAudioModel && CutAudioList.IndexOf(SelectedTimeModel as CutAudioModel)>=0)
                    {
                        PreVolume = (SelectedTimeModel as CutAudioModel).Volume;
                        isFind = true;
                    }
                    if (!isFind)
                    {
                        if (CutAudioList.Count > 0)
                        {
                            var audios = CutAudioList.OrderBy(c => c.StartPosition);
                            PreVolume = audios.FirstOrDefault().Volume;
                        }
                        else
                        {
                            PreVolume = 1;
                        }
                    }
                    break;
                case TrackType.音乐:
                    isFind = false;
                    if (SelectedTimeModel is CutAudioModel && CutMusicList.IndexOf(SelectedTimeModel as CutAudioModel) >= 0)
                    {
                        PreVolume = (SelectedTimeModel as CutAudioModel).Volume;
                        isFind = true;
                    }
                    if (!isFind)
                    {
                        if (CutMusicList.Count > 0)
                        {
                            var audios = CutMusicList.OrderBy(c => c.StartPosition);
                            PreVolume = audios.FirstOrDefault().Volume;
                        }
                        else
                        {
                            PreVolume = 1;
                        }
                    }
                    break;
            }
            this.RaisePropertyChanged(r => r.CurrentVolume);
            this.RaisePropertyChanged(r => r.IsVolumeEnabled);
        }

        /// <summary>
        /// Any track type other than the three media tracks gives false.
        /// </summary>
        public bool IsVolumeEnabled
        {
            get
            {
                bool result = false;
                switch (CurrentVolumeTrackType)
                {
                    case TrackType.视频:
                        // A video track whose clips are all detached gives false.
                        result = CutVideoList.Count > 0 && CutVideoList.FirstOrDefault(c => !c.IsDetached) != null;
                        break;
                    case TrackType.音频:
                        result = CutAudioList.Count > 0;
                        break;
                    case TrackType.音乐:
                        result = CutMusicList.Count > 0;
                        break;
                }
                return result;
            }
        }

        [BsonIgnore]
        public double CurrentVolume
        {
            get => PreVolume;
            set
            {
                // A new volume is written to every clip of the current track, not only the
                // selection, and then stored in PreVolume. For other track types only PreVolume
                // changes.
                if (CurrentVolume == value)
                {
                    return;
                }
                var currentTrackType = CurrentVolumeTrackType;
                switch (currentTrackType)
                {
                    case TrackType.视频:
                        foreach (var model in CutVideoList)
                        {
                            model.Volume = value;
                        }
                        break;
                    case TrackType.音频:
                        foreach (var model in CutAudioList)
                        {
                            model.Volume = value;
                        }
                        break;
                    case TrackType.音乐:
                        foreach (var model in CutMusicList)
                        {
                            model.Volume = value;
                        }
                        break;
                }
                PreVolume = value;
                OnPropertyChanged(nameof(CurrentVolume));
            }
        }

        /// <summary>
        /// 当前修改音量的音频控件，视频、音频或未音乐
        /// </summary>
        [BsonIgnore]
        public TrackType CurrentVolumeTrackType { get; set; }

        #endregion

        #region Effect

        /// <summary>
        /// The three media tracks get the shared length handler here; CutEffectList does not. The
        /// UndoStack handler clears RedoStack on push events, refreshes CanUndo and saves the whole
        /// model with LiteDBW.DB.Update.
        /// </summary>
        public EditorModel()
        {
            CutVideoList.CollectionChanged += CutList_CollectionChanged;
            CutAudioList.CollectionChanged += CutList_CollectionChanged;
            CutMusicList.CollectionChanged += CutList_CollectionChanged;
            UndoStack.CollectionChanged += isPush =>
                {
                    if (isPush)
                    {
                        RedoStack.Clear();
                    }
                    this.RaisePropertyChanged(r => r.CanUndo);
                    // Update runs on each UndoStack event. The draft is therefore saved after
                    // history-recording edits, but not after plain property changes.
                    LiteDBW.DB.Update(this);
                };
            RedoStack.CollectionChanged += isPush => { this.RaisePropertyChanged(r => r.CanRedo); };
        }

        #endregion

        #region Image

        /// <summary>
        /// 生成音频波形图片
        /// </summary>
        public static async Task<bool> SaveAudioPicIfNeed(string filePath, string audioPicPath, double duration, int height=15)
        {
            // Returns true at once when the picture already exists. Otherwise, a duration under
            // 1,800,000 gets a rendered waveform: 1,800 × 15 when height is at most 15, or 4,800 ×
            // 40 above that. A longer source, or a failed render, gets the DefaultMusic or
            // DefaultMusic15 resource instead, but only if the file contains audio.
            int durationPts = 0;
            if (!File.Exists(audioPicPath))
            {
                if (duration < 1800000)
                {
                    // The render runs on the thread pool, and durationPts receives the duration it
                    // reports.
                    if (!await Task.Run(() =>
                    {
                        return height <= 15 ? FFmpegTool.Vike_getWavesPic(filePath, audioPicPath, 1800, 15, 0xFF425C75, ref durationPts) >= 0 : FFmpegTool.Vike_getWavesPic(filePath, audioPicPath, 4800, 40, 0xFF425C75, ref durationPts) >= 0;
                    }))
                    {
                        Log.Info($"未从文件{filePath}中未获取到音频图片");
                        // After a failed render, a second FFmpeg call checks for audio. If it
                        // finds none, nothing is written and the final check below decides the
                        // result.
                        if (FFmpegTool.Vike_CheckContainAudio(filePath) == 1)
                        {
                            Log.Info($"为文件{filePath}设置默认音频图片");
                            // durationPts is set from the given duration, so the result is true
                            // even though the saved image is a placeholder.
                            durationPts = (int)duration;
                            if (height> 15)
                            {
                                Resources.DefaultMusic.Save(audioPicPath, System.Drawing.Imaging.ImageFormat.Png);
                            }
                            else
                            {
                                Resources.DefaultMusic15.Save(audioPicPath, System.Drawing.Imaging.ImageFormat.Png);
                            }
                        }
                    }
                }
                else if (FFmpegTool.Vike_CheckContainAudio(filePath)== 1)
                {
                    durationPts = (int)duration;
                    if (height> 15)
                    {
                        Resources.DefaultMusic.Save(audioPicPath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    else
                    {
                        Resources.DefaultMusic15.Save(audioPicPath, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                else
                {
                    // A long source with no audio returns false without writing any file.
                    Log.Info($"文件{filePath}中不包含音频");
                    return  false;

                }
            }
            else
            {
                return true;
            }
            // True when a duration was obtained or a picture file now exists. Example: a short
            // file whose render fails and that has no audio leaves durationPts at 0 and no file,
            // giving false.
            return durationPts > 0 || File.Exists(audioPicPath);
        }

        #endregion

        #region Notify

        /// <summary>
        /// Virtual, so a subclass can override how notifications are raised. The setters in this
        /// class call it by name.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
