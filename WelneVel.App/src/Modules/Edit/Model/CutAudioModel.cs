/*
 * Audio clip on the timeline that adds a source file name and a volume to the inherited timing,
 * and derives a PNG picture name from the file name.
 */
using System.IO;

namespace WelneVel.App.Modules.Edit.Model {
    public class CutAudioModel : BaseTimeModel {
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
                // PicName is computed from the file name, so it is announced along with it.
                this.OnPropertyChanged(nameof(PicName));
                this.OnPropertyChanged(nameof(FileName));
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
        /// 图片名称
        /// </summary>
        [LiteDB.BsonIgnore]
        public string PicName {
            get {
                // Drops the directory and extension and appends .png, so a file named song.mp3
                // gives song.png.
                return Path.GetFileNameWithoutExtension(this.FileName) + ".png";
            }
        }
    }
}
