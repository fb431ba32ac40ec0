/*
 * Holds the timing of a timeline item in milliseconds and converts it to horizontal pixel
 * positions on the editor axis, where 160 pixels span TimeUnit seconds. Every setter returns early
 * when the value is unchanged. Otherwise it raises PropertyChanged for each derived property it
 * affects and then for its own name, so bound views redraw position and width. Properties marked
 * BsonIgnore are computed and are left out when LiteDB stores the model.
 */
using System.ComponentModel;
using LiteDB;

namespace WelneVel.App.Modules.Edit.Model {
    /// <summary>
    /// 基础时间属性
    /// </summary>
    public class BaseTimeModel : INotifyPropertyChanged {
        /// <summary>
        /// Seconds covered by 160 pixels on the axis, default 20; a smaller value makes every item
        /// wider.
        /// </summary>
        private double unit = 20;
        /// <summary>
        /// 时间单位
        /// </summary>
        public double TimeUnit {
            get {
                return this.unit;
            } set {
                if(this.unit == value) {
                    return;
                }
                this.unit = value;
                this.OnPropertyChanged(nameof(ElementStartPosition));
                this.OnPropertyChanged(nameof(ElementWidth));
                // A zoom change also raises the media-refresh hook declared at the end of the
                // class.
                this.OnPropertyChanged(nameof(RaiseAudioPicProp));
                this.OnPropertyChanged(nameof(TimeUnit));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private double speedRatio = 1;
        /// <summary>
        /// 速率
        /// </summary>
        public double SpeedRatio {
            get {
                return this.speedRatio;
            } set {
                if(this.speedRatio == value) {
                    return;
                }
                this.speedRatio = value;
                this.OnPropertyChanged(nameof(ElementWidth));
                this.OnPropertyChanged(nameof(SpeedRatio));
            }
        }

        private double startMilliseconds = 0;
        /// <summary>
        /// 开始时间(ms)
        /// </summary>
        public double StartPosition {
            get {
                return this.startMilliseconds;
            } set {
                if(this.startMilliseconds == value) {
                    return;
                }
                this.startMilliseconds = value;
                this.OnPropertyChanged(nameof(ElementStartPosition));
                this.OnPropertyChanged(nameof(StartPosition));
            }
        }

        private double durationMilliseconds = 3000;
        /// <summary>
        /// 物体时长(ms)
        /// </summary>
        public double Duration {
            get {
                return this.durationMilliseconds;
            } set {
                if(this.durationMilliseconds == value) {
                    return;
                }
                this.durationMilliseconds = value;
                this.OnPropertyChanged(nameof(ElementWidth));
                this.OnPropertyChanged(nameof(Duration));
            }
        }

        /// <summary>
        /// 物体在坐标轴上的时长(ms)
        /// </summary>
        [BsonIgnore]
        public double AxisDuration {
            get {
                return this.Duration * this.SpeedRatio;
            }
        }

        /// <summary>
        /// 原始起始时间
        /// </summary>
        public double OriginStartPosition { get; set; } = 0;

        /// <summary>
        /// 原始时常
        /// </summary>
        public double OriginDuration { get; set; } = 0;

        /// <summary>
        /// x轴上的开始时间元素
        /// </summary>
        [BsonIgnore]
        public double ElementStartPosition {
            get {
                if(this.TimeUnit <= 0) {
                    return 0;
                }
                // Milliseconds to pixels: StartPosition 5000 with TimeUnit 20 gives 5 / 20 * 160 =
                // 40. A TimeUnit of zero or less yields 0 instead of dividing by it.
                return (this.StartPosition / 1000) / this.TimeUnit * 160;
            } set {
                if(this.ElementStartPosition == value) {
                    return;
                }
                // Inverse of the getter: 40 pixels at TimeUnit 20 becomes 40 / 160 * 20 * 1000 =
                // 5000 ms. The StartPosition setter then raises its own notifications.
                this.StartPosition = value / 160 * this.TimeUnit * 1000;
                this.OnPropertyChanged(nameof(ElementStartPosition));
            }
        }

        [BsonIgnore]
        public double ElementWidth {
            get {
                // Pixel width of the speed-scaled length: Duration 3000, SpeedRatio 1 and TimeUnit
                // 20 give 160 / 20000 * 3000 = 24. Changing SpeedRatio or Duration raises this
                // name.
                return (160 / (1000 * this.TimeUnit)) * this.Duration * this.SpeedRatio;
            }
        }

        [BsonIgnore]
        public double OriginElementWidth {
            get {
                // Uses the same scale as ElementWidth, applied to OriginDuration instead of
                // Duration.
                return (160 / (1000 * this.TimeUnit)) * this.OriginDuration * this.SpeedRatio;
            }
        }

        /// <summary>
        /// 触发媒体属性(用于刷新媒体资源的一些属性)
        /// </summary>
        public string RaiseAudioPicProp {
            get { return ""; }// 该属性不可直接使用，需要捕获PropertyChanged事件
        }
    }
}
