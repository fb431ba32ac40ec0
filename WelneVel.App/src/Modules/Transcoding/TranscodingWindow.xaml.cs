/*
 * Converts a chosen video into a sibling file that takes the source name with 转码 appended before
 * the extension, using VikeInterface.Vike_VideoTranscode. The native call reports progress through
 * an OnProgress callback that only writes two captured locals. TranscodingCommand polls those
 * locals every 100 ms to update TransProgressValue and, once a final status arrives, sets
 * TranscodingState. CancelTranscodingCommand interrupts FFmpegTool and cancels the current token
 * source, so the polling run then leaves the state alone. OpenFolderCommand rebuilds the same
 * destination path to select the output in Explorer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.CommonUtils;
using static WelneVel.CommonUtils.VikeInterface;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELNERIO.Device.Pen.Common;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace WelneVel.App.Modules.Transcoding
{
    /// <summary>
    /// TranscodingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TranscodingWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced at the start of every transcode. The cancel command cancels whichever source is
        /// current.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Keeps the delegate handed to Vike_VideoTranscode as a field of the window, so a
        /// reference to it outlives the command body that creates it.
        /// </summary>
        private OnProgress __callback;
        private OnProgress _callback
        {
            get => __callback;
            set
            {
                if (Equals(__callback, value))
                {
                    return;
                }

                __callback = value;
                OnPropertyChanged("_callback");
            }
        }

        private TranscodingState transcodingState;

        public TranscodingState TranscodingState
        {
            get => this.transcodingState;
            set
            {
                if (this.transcodingState == value)
                {
                    return;
                }
                this.transcodingState = value;
                OnPropertyChanged("TranscodingState");
            }
        }


        /// <summary>
        /// Only the exact value 原始帧率 maps to a frame-rate argument of 0. Any other string sends 25.
        /// </summary>
        private string fps = "原始帧率";
        public string Fps
        {
            get => this.fps;
            set
            {
                if (string.Equals(this.fps, value))
                {
                    return;
                }
                this.fps = value;
                // Tracking runs before PropertyChanged, and only when the value actually changes.
                this.OnFpsChanged();
                OnPropertyChanged("Fps");
            }
        }

        private void OnFpsChanged()
        {
            BehaviorManager.Track("转码工具-选择帧率(" + this.Fps + ")");
        }

        private string sound = "立体声";
        public string Sound
        {
            get => this.sound;
            set
            {
                if (string.Equals(this.sound, value))
                {
                    return;
                }
                this.sound = value;
                this.OnSoundChanged();
                OnPropertyChanged("Sound");
            }
        }

        private void OnSoundChanged()
        {
            BehaviorManager.Track("转码工具-选择声音(" + this.Sound + ")");
        }

        /// <summary>
        /// Passed to the transcode as a whole percentage: 1.0 becomes 100, and 0.755 is truncated
        /// to 75.
        /// </summary>
        private double volume = 1.0d;
        public double Volume
        {
            get => this.volume;
            set
            {
                if (this.volume == value)
                {
                    return;
                }
                this.volume = value;
                OnPropertyChanged("Volume");
            }
        }

        private string filePath;
        public string FilePath
        {
            get => this.filePath;
            set
            {
                if (string.Equals(this.filePath, value))
                {
                    return;
                }
                this.filePath = value;
                OnPropertyChanged("FilePath");
            }
        }

        private double transProgressValue = 0.0d;
        public double TransProgressValue
        {
            get => this.transProgressValue;
            set
            {
                if (this.transProgressValue == value)
                {
                    return;
                }
                this.transProgressValue = value;
                // TransPercentStr is derived from this value, so both names are raised.
                OnPropertyChanged("TransPercentStr");
                OnPropertyChanged("TransProgressValue");
            }
        }

        /// <summary>
        /// Truncates rather than rounds: 0.456 shows 45%, and 1 shows 100%.
        /// </summary>
        public string TransPercentStr => ((int)(this.TransProgressValue * 100)) + "%";

        /// <summary>
        /// Each get of these expression-bodied command properties builds a new DelegateCommand.
        /// Cancelling the dialog leaves FilePath unchanged.
        /// </summary>
        public ICommand ChooseFileCommand => new DelegateCommand(() =>
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "打开文件",
                Filter =
                    "视频文件|*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.f4v;*.3gp"
            };
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            this.FilePath = openFileDialog.FileName;
        });


        public ICommand TranscodingCommand => new DelegateCommand(async () =>
        {
            var path = Path.GetDirectoryName(this.FilePath);
            // For C:\v\clip.mp4 this gives C:\v\clip_转码.mp4. OpenFolderCommand builds the
            // identical string.
            var destFilePath = (path + '\\' + Path.GetFileNameWithoutExtension(this.FilePath) + "_转码" + Path.GetExtension(this.FilePath));
            if (File.Exists(destFilePath))
            {
                var _fileName = Path.GetFileName(destFilePath);
                // Names longer than 15 characters are cut to the first 14 plus "..." for the
                // prompt only. destFilePath itself is unchanged.
                if (_fileName.Length > 15)
                {
                    _fileName = _fileName.Substring(0, 14) + "...";
                }
                if (!Singleton<ConfirmWindow>.HasInstance)
                {
                    Singleton<ConfirmWindow>.Instance.Owner = this;
                    Singleton<ConfirmWindow>.Instance.ConfirmText = $"文件“{_fileName}”\n已存在，是否覆盖？";
                    if (Singleton<ConfirmWindow>.ShowDialog())
                    {
                        try
                        {
                            // A failed delete is logged and swallowed. The existence check below
                            // then catches a file that is still present, reports it and abandons
                            // the run. Declining the prompt also returns without transcoding.
                            if (File.Exists(destFilePath))
                            {
                                File.Delete(destFilePath);
                            }
                        }
                        catch (Exception exex)
                        {
                            Log.Error(exex.ToString());
                        }

                        if (File.Exists(destFilePath))
                        {
                            if (!Singleton<InfoWindow>.HasInstance)
                            {
                                Singleton<InfoWindow>.Instance.Owner = this;
                                Singleton<InfoWindow>.Instance.InfoText = $"文件“{_fileName}”\n被占用，请更改名称再重试";
                                Singleton<InfoWindow>.ShowDialog();
                            }
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
            this.TranscodingState = TranscodingState.转换中;
            // The local copy keeps this run's token source, so the check after the loop still
            // refers to it even if the field is replaced later.
            var cts = _cts = new CancellationTokenSource();

            var ntype = -1;
            var progress = 0;
            // The callback only stores the latest status and percentage, and the loop below reads
            // them. ntype starts at -1, so polling continues until a status of 2 or 3 arrives.
            _callback = (int n, int p) =>
            {
                ntype = n;
                progress = p;
            };
            
            var ret = VikeInterface.Vike_VideoTranscode(this.FilePath, destFilePath,
                    this.Fps == "原始帧率" ? 0 : 25, this._GetSoundType(), (int)(this.Volume * 100), _callback);
            bool b = false;
            if(ret == 0)
            {
                while (true)
                {
                    // Progress is a 0 to 100 percentage: 42 becomes 0.42, and anything above 100
                    // is held at 1.
                    var per = ((double)progress) / 100;
                    if (per > 1)
                    {
                        per = 1;
                    }
                    this.TransProgressValue = per;
                    await Task.Delay(100);
                    // Status 3 is a failure. Status 2 counts as success only if the output file
                    // exists, and the file's creation, write and access times are then set to now.
                    if (ntype == 2 || ntype == 3)
                    {
                        if(ntype == 3)
                        {
                            Log.Error($"Vike_VideoTranscode调用成功，但转换失败，ntype=3，参数:({this.FilePath}, {destFilePath}, {(this.Fps == "原始帧率" ? 0 : 25)}, {this._GetSoundType()}, {(int)(this.Volume * 100)})");
                            b = false;
                            break;
                        }
                        else if(File.Exists(destFilePath) == false)
                        {
                            Log.Error($"Vike_VideoTranscode调用成功，但未生成视频，参数:({this.FilePath}, {destFilePath}, {(this.Fps == "原始帧率" ? 0 : 25)}, {this._GetSoundType()}, {(int)(this.Volume * 100)})");
                            b = false;
                            break;
                        }

                        File.SetCreationTime(destFilePath, DateTime.Now);
                        File.SetLastWriteTime(destFilePath, DateTime.Now);
                        File.SetLastAccessTime(destFilePath, DateTime.Now);
                        b = true;
                        break;
                    }
                }
            }
            else
            {
                // A nonzero return skips polling entirely and is treated as a failure.
                Log.Error($"StartGenerate调用失败，返回码：{ret}，参数:({this.FilePath}, {destFilePath}, {(this.Fps == "原始帧率" ? 0 : 25)}, {this._GetSoundType()}, {(int)(this.Volume * 100)})");
                b = false;
            }

            // A cancelled run leaves TranscodingState as the cancel command set it, whatever b
            // holds.
            if (cts.IsCancellationRequested)
            {
                    
            }
            else if (!b)
            {
                BehaviorManager.Track("转码工具-转换失败");
                this.TranscodingState = TranscodingState.转换失败;
            }
            else
            {
                // On success the bar is forced to 100% when the last polled value fell short.
                if (this.TransProgressValue < 1)
                {
                    this.TransProgressValue = 1;
                }
                this.TranscodingState = TranscodingState.转换成功;
            }
        });

        public ICommand CancelTranscodingCommand => new DelegateCommand(() =>
        {
            ConfirmWindow window = Singleton<ConfirmWindow>.Instance;
            window.ConfirmText = "是否终止转换？";
            window.Owner = this;
            // Declining leaves the transcode running. Confirming interrupts the native work,
            // cancels the current token source and returns to the 配置界面 state at once.
            if (window.ShowDialog() != true)
            {
                return;
            }
            FFmpegTool.Vike_InterruptDispatch();
            _cts?.Cancel();
            this.TranscodingState = TranscodingState.配置界面;
        });

        public ICommand OpenFolderCommand => new DelegateCommand<Button>(async (btn) =>
        {
            // The button stays disabled while Explorer is launched on a pool thread and is enabled
            // again afterwards. Failures are reported and logged, not thrown.
            btn.IsEnabled = false;
            await Task.Run(() =>
            {
                try
                {
                    var destFilePath = Path.GetDirectoryName(this.FilePath) + '\\' + Path.GetFileNameWithoutExtension(this.FilePath) + "_转码" + Path.GetExtension(this.FilePath);
                    // /select with the quoted path opens the containing folder with the transcoded
                    // file highlighted.
                    ProcessStartInfo startInfo = new ProcessStartInfo()
                    {
                        FileName = "Explorer.exe",
                        Arguments = "/select,\"" + destFilePath + "\"",
                        UseShellExecute = false
                    };
                    Process.Start(startInfo);
                }
                catch (Exception e)
                {
                    AppCenter.TrackException(e, "已捕获的异常");
                    Log.Error(e.ToString());
                }
            });
            btn.IsEnabled = true;
        });

        public TranscodingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps Sound to the channel code for the transcode call: 立体声 gives 0, 左声道 1, 右声道 2, and
        /// anything else 0.
        /// </summary>
        private int _GetSoundType()
        {
            switch (this.Sound)
            {
                case "立体声":
                    return 0;

                case "左声道":
                    return 1;

                case "右声道":
                    return 2;

                default:
                    return 0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
