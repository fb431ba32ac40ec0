/*
 * Runs a resizable camera preview window that acts as its own data context, listing video input
 * devices and their frame sizes, streaming the chosen one, and offering rotation, snapshots,
 * region recording and close. LoadDeviceAsync fills DeviceList; setting SelectedDevice fills
 * SizeList and picks a size, and setting SelectedSize restarts the capture device at that
 * resolution. CameraAngle, SelectedSize and the window state feed _CustomResizeWindow and
 * CameraWindow_SizeChanged, which keep the window and CameraDisplayWidth/Height at the camera's
 * on-screen aspect ratio. Loaded sets the recorder target handle to 0 and Closing restores one, so
 * the two handlers must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using AForge.Video;
using AForge.Video.DirectShow;
using WelneVel.App._Extensions;
using WelneVel.App.Common;
using WelneVel.App.Modules.Camera.Model;
using WelneVel.App.Modules.Record;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Camera
{
    public partial class CameraWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in OnSourceInitialized and read by ResizeWindow, so it is null until the native
        /// window exists.
        /// </summary>
        private HwndSource _hwndSource;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Replaced by the device list or refilled in place by LoadDeviceAsync; each setter below
        /// raises PropertyChanged only when the value really changes.
        /// </summary>
        ObservableCollection<CameraDevice> _deviceList;

        /// <summary>
        /// 设备列表
        /// </summary>
        public ObservableCollection<CameraDevice> DeviceList
        {
            get => _deviceList;
            set
            {
                if (Equals(_deviceList, value))
                {
                    return;
                }

                _deviceList = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced with a new collection whenever a device is chosen, and cleared in place when
        /// the selection becomes null.
        /// </summary>
        ObservableCollection<CameraSize> _sizeList;
        /// <summary>
        /// 分辨率列表
        /// </summary>
        public ObservableCollection<CameraSize> SizeList
        {
            get => _sizeList;
            set
            {
                if (Equals(_sizeList, value))
                {
                    return;
                }

                _sizeList = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unrotated width of the preview, set by CameraWindow_SizeChanged; after a 90 or 270
        /// degree rotation it is the on-screen height.
        /// </summary>
        double _cameraDisplayWidth;
        /// <summary>
        /// 摄像头显示宽度
        /// </summary>
        public double CameraDisplayWidth
        {
            get => _cameraDisplayWidth;
            set
            {
                if (_cameraDisplayWidth == value)
                {
                    return;
                }

                _cameraDisplayWidth = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unrotated height of the preview; swapped with the width on screen when CameraAngle is
        /// not a multiple of 180.
        /// </summary>
        double _cameraDisplayHeight;
        /// <summary>
        /// 摄像头显示高度
        /// </summary>
        public double CameraDisplayHeight
        {
            get => _cameraDisplayHeight;
            set
            {
                if (_cameraDisplayHeight == value)
                {
                    return;
                }

                _cameraDisplayHeight = value;
                this.OnPropertyChanged();
            }
        }

        CameraDevice _selectedDevice;

        /// <summary>
        /// 选中的设备
        /// </summary>
        public CameraDevice SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (Equals(_selectedDevice, value))
                {
                    return;
                }

                // The previous value is taken before the field is overwritten so the change
                // handler gets both old and new; the handler runs before PropertyChanged is
                // raised.
                var oldValue = SelectedDevice;
                _selectedDevice = value;
                this.OnSelectedDeviceChanged(oldValue, SelectedDevice);
                this.OnPropertyChanged();
            }
        }

        CameraSize _selectedSize;

        /// <summary>
        /// 选中的分辨率
        /// </summary>
        public CameraSize SelectedSize
        {
            get => _selectedSize;
            set
            {
                if (Equals(_selectedSize, value))
                {
                    return;
                }

                // The old size is captured first; OnSelectedSizeChanged runs before bindings are
                // notified and restarts the camera.
                var oldValue = SelectedSize;
                _selectedSize = value;
                this.OnSelectedSizeChanged(oldValue, SelectedSize);
                this.OnPropertyChanged();
            }
        }

        bool _hasCamera;

        /// <summary>
        /// 是否有摄像头设备
        /// </summary>
        public bool HasCamera
        {
            get => _hasCamera;
            set
            {
                if (_hasCamera == value)
                {
                    return;
                }

                _hasCamera = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Always a multiple of 90; the rotate commands keep it between -360 and 360, and every
        /// reader normalises it with % 180 or (360 + angle) % 360.
        /// </summary>
        int _cameraAngle;

        /// <summary>
        /// 摄像头角度
        /// </summary>
        public int CameraAngle
        {
            get => _cameraAngle;
            set
            {
                if (_cameraAngle == value)
                {
                    return;
                }

                _cameraAngle = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised while a snapshot is being taken so a second snapshot command is ignored until the
        /// first finishes.
        /// </summary>
        bool _isCapturing;

        /// <summary>
        /// 是否正在截图
        /// </summary>
        public bool IsCapturing
        {
            get => _isCapturing;
            set
            {
                if (_isCapturing == value)
                {
                    return;
                }

                _isCapturing = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reset to false whenever the camera is (re)started and set back to true by
        /// SourcePlayer_NewBuffer once a frame arrives.
        /// </summary>
        bool _canRecord;

        /// <summary>
        /// 是否可以录制
        /// </summary>
        public bool CanRecord
        {
            get => _canRecord;
            set
            {
                if (_canRecord == value)
                {
                    return;
                }

                _canRecord = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// ppt录制时的句柄
        /// </summary>
        public int KeepHwnd
        {
            get;
            set;
        }

        ICommand _rotateRightCommand;
        public ICommand RotateRightCommand
        {
            get => _rotateRightCommand;
            set
            {
                if (Equals(_rotateRightCommand, value))
                {
                    return;
                }

                _rotateRightCommand = value;
                this.OnPropertyChanged();
            }
        }

        ICommand _rotateLeftCommand;
        public ICommand RotateLeftCommand
        {
            get => _rotateLeftCommand;
            set
            {
                if (Equals(_rotateLeftCommand, value))
                {
                    return;
                }

                _rotateLeftCommand = value;
                this.OnPropertyChanged();
            }
        }

        ICommand _saveImageToFileCommand;
        public ICommand SaveImageToFileCommand
        {
            get => _saveImageToFileCommand;
            set
            {
                if (Equals(_saveImageToFileCommand, value))
                {
                    return;
                }

                _saveImageToFileCommand = value;
                this.OnPropertyChanged();
            }
        }

        ICommand _exportImageToBoardCommand;
        public ICommand ExportImageToBoardCommand
        {
            get => _exportImageToBoardCommand;
            set
            {
                if (Equals(_exportImageToBoardCommand, value))
                {
                    return;
                }

                _exportImageToBoardCommand = value;
                this.OnPropertyChanged();
            }
        }


        ICommand _startRecordCommand;
        /// <summary>
        /// 开始录制
        /// </summary>
        public ICommand StartRecordCommand
        {
            get => _startRecordCommand;
            set
            {
                if (Equals(_startRecordCommand, value))
                {
                    return;
                }

                _startRecordCommand = value;
                this.OnPropertyChanged();
            }
        }

        ICommand _stopRecordCommand;

        /// <summary>
        /// 结束录制
        /// </summary>
        public ICommand StopRecordCommand
        {
            get => _stopRecordCommand;
            set
            {
                if (Equals(_stopRecordCommand, value))
                {
                    return;
                }

                _stopRecordCommand = value;
                this.OnPropertyChanged();
            }
        }

        ICommand _closeCommand;
        /// <summary>
        /// 关闭
        /// </summary>
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                {
                    return;
                }

                _closeCommand = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Everything is created before DataContext is set, so the first binding pass sees filled
        /// collections and commands rather than nulls.
        /// </summary>
        public CameraWindow()
        {
            this.InitializeComponent();
            this.CameraAngle = 0;
            this.HasCamera = true;

            this.DeviceList = new ObservableCollection<CameraDevice>();
            this.SizeList = new ObservableCollection<CameraSize>();

            this.RotateRightCommand = new DelegateCommand(this.OnRotateRightCommand);
            this.RotateLeftCommand = new DelegateCommand(this.OnRotateLeftCommand);
            this.SaveImageToFileCommand = new DelegateCommand(this.OnSaveImageToFileCommand);
            this.ExportImageToBoardCommand = new DelegateCommand(this.OnExportImageToBoardCommand);
            this.StartRecordCommand = new DelegateCommand(this.OnStartRecordCommand);
            this.StopRecordCommand = new DelegateCommand(this.OnStopRecordCommand);
            // Close raises Closing, which stops the camera and restores the recorder handle, so
            // this command needs no cleanup of its own.
            this.CloseCommand = new DelegateCommand(this.Close);
            this.DataContext = this;

            this.Loaded += this.CameraWindow_Loaded;
            this.Closing += this.CameraWindow_Closing;
            this.SizeChanged += this.CameraWindow_SizeChanged;
            this.StateChanged += this.CameraWindow_StateChanged;
        }

        /// <summary>
        /// Only Maximized and Normal are handled; minimising raises no event and leaves sizes
        /// untouched.
        /// </summary>
        private void CameraWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                //最大化
                GlobalEvent.FireEvent("摄像头全屏");
            }
            else if (this.WindowState == WindowState.Normal)
            {
                //退出最大化
                GlobalEvent.FireEvent("摄像头退出全屏");
                // Returning to Normal re-fits the window height to the camera aspect ratio, using
                // the current width.
                this._CustomResizeWindow();
            }
        }

        /// <summary>
        /// 设备选中事件
        /// </summary>
        /// <param name="newValue"></param>
        public void OnSelectedDeviceChanged(object oldValue, object newValue)
        {
            // With no device the size list is emptied and SelectedSize is set to null, which stops
            // a running camera through OnSelectedSizeChanged.
            if (newValue == null)
            {
                this.SizeList.Clear();
                this.SelectedSize = null;
                return;
            }

            var item = newValue as CameraDevice;
            // A new collection is assigned, so the SizeList setter raises PropertyChanged for the
            // combo box rather than editing the old list.
            this.SizeList = new ObservableCollection<CameraSize>(item.SizeList);
            // Sizes arrive sorted by width, largest first, so this finds the largest width not
            // above 1280; widths 1920, 1280, 640 give 1280.
            var size = this.SizeList.FirstOrDefault(s => s.Width <= 1280);

            // 设置最大分辨率
            this.SelectedSize = size == null ? this.SizeList.Last() : size;

            Logger.Log.Info($"选择 {item.DeviceName} 摄像头设备,MonikerString:{item.MonikerString}");
        }

        /// <summary>
        /// 分辨率选中事件
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public async void OnSelectedSizeChanged(object oldValue, object newValue)
        {
            // Recording stays disabled until the restarted stream delivers its first frame.
            this.CanRecord = false;
            if (this.sourcePlayer.IsRunning)
            {
                //如果摄像头正在运行就重启摄像头
                var videoSource = this.sourcePlayer.VideoSource as VideoCaptureDevice;
                // Handlers are detached before stopping so this deliberate stop does not also run
                // the PlayingFinished and error handlers.
                videoSource.VideoSourceError -= this.videoSource_VideoSourceError;
                videoSource.PlayingFinished -= this.videoSource_PlayingFinished;
                this.sourcePlayer.SignalToStop();
                // WaitForStop blocks, so it runs on the thread pool while the UI thread awaits it.
                await Task.Run(() => { videoSource.WaitForStop(); });
            }

            // A null size only stops the camera; nothing new is started.
            if (newValue == null)
            {
                return;
            }

            // A new capture device is built for the current device each time instead of reusing
            // the stopped one.
            var newVideoSource = new VideoCaptureDevice(this.SelectedDevice.MonikerString);
            newVideoSource.VideoSourceError += this.videoSource_VideoSourceError;
            newVideoSource.PlayingFinished += this.videoSource_PlayingFinished;
            this.sourcePlayer.VideoSource = newVideoSource;

            var size = newValue as CameraSize;
            // The size came from this device's VideoCapabilities, so a capability with the same
            // width and height is expected; First throws when none matches.
            var capabilies = newVideoSource.VideoCapabilities.First(v => v.FrameSize.Width == size.Width && v.FrameSize.Height == size.Height);
            newVideoSource.VideoResolution = capabilies;
            this.sourcePlayer.Start();

            Logger.Log.Info($"切换摄像头分辨率为{size.DisplayStr}");
            // When maximised the window size is fixed, so only the preview dimensions are
            // recomputed; otherwise the window itself is re-fitted.
            if (this.WindowState == WindowState.Maximized)
            {
                this.CameraWindow_SizeChanged(null, null);
            }
            else
            {
                this._CustomResizeWindow();
            }
        }

        /// <summary>
        /// 向右旋转摄像头
        /// </summary>
        public void OnRotateRightCommand()
        {
            if (!this.HasCamera)
            {
                return;
            }

            // The angle is reduced before adding, so 270 becomes 360 and the next press gives 360
            // % 360 + 90 = 90.
            this.CameraAngle = this.CameraAngle % 360 + 90;
            if (this.WindowState == WindowState.Maximized)
            {
                this.CameraWindow_SizeChanged(null, null);
            }
            else
            {
                this._CustomResizeWindow();
            }
        }

        /// <summary>
        /// 向左旋转摄像头
        /// </summary>
        public void OnRotateLeftCommand()
        {
            if (!this.HasCamera)
            {
                return;
            }

            // Turning left from 0 gives -90, then -180, -270, -360; -360 % 360 - 90 brings it back
            // to -90.
            this.CameraAngle = this.CameraAngle % 360 - 90;
            if (this.WindowState == WindowState.Maximized)
            {
                this.CameraWindow_SizeChanged(null, null);
            }
            else
            {
                this._CustomResizeWindow();
            }
        }

        /// <summary>
        /// 保存到图片截图命令
        /// </summary>
        public async void OnSaveImageToFileCommand()
        {
            // Ignores the command while another snapshot is still in progress.
            if (this.IsCapturing)
            {
                return;
            }

            this.IsCapturing = true;
            // Waits 200 ms after IsCapturing is raised before taking the frame.
            await Task.Delay(200);
            var bitmap = this._GetCameraImage();
            var fileDialog = new SaveFileDialog();
            fileDialog.FileName = "摄像头截图";
            fileDialog.DefaultExt = ".jpg";
            fileDialog.Filter = "图片文件|*.jpg";
            // Uses the WinForms dialog; if the user cancels, the frame is dropped and nothing is
            // written.
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                bitmap.Save(fileDialog.FileName, ImageFormat.Jpeg);
            }

            
            this.IsCapturing = false;
        }

        /// <summary>
        /// 导入到白板截图命令
        /// </summary>
        public async void OnExportImageToBoardCommand()
        {
            // Same re-entry guard as the save command, sharing the IsCapturing flag.
            if (this.IsCapturing)
            {
                return;
            }

            this.IsCapturing = true;
            await Task.Delay(200);
            var bitmap = this._GetCameraImage();
            // The file is written under the application directory and replaced on every export.
            var imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache", "camera.jpg");
            bitmap.Save(imagePath, ImageFormat.Jpeg); // 将摄像头截图缓存到本地Cache目录
            // Two events go out: one with the bitmap itself and one with the path of the cached
            // JPEG.
            GlobalEvent.FireEvent("导入摄像头图片", bitmap);
            GlobalEvent.FireEvent("添加高拍仪素材", imagePath);
            this.IsCapturing = false;
            // Closing right after export also stops the camera and resets the recorder handle
            // through CameraWindow_Closing.
            this.Close();
        }

        /// <summary>
        /// 获取摄像头截图并修正照片方向
        /// </summary>
        /// <returns></returns>
        private System.Drawing.Bitmap _GetCameraImage()
        {
            // The frame comes unrotated from the player, so it is turned here to match what the
            // preview shows.
            var bitmap = this.sourcePlayer.GetBitmap();
            int orientation = this.CameraAngle;
            // Adding 360 makes negative angles positive before the modulo: -90 becomes 270, and
            // both 360 and -360 become 0.
            orientation = (360 + orientation) % 360;
            if (orientation == 90)
            {
                // RotateFlip turns clockwise, matching a positive CameraAngle.
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            else if (orientation == 180)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            else if (orientation == 270)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            return bitmap;
        }

        /// <summary>
        /// 开始录制命令
        /// </summary>
        public void OnStartRecordCommand()
        {
            // One command cycles through the recorder states: start when stopped, pause when
            // recording, resume when paused.
            if (RecorderService.Instance.RecordState == RecordState.Stopped)
            {
                // The area to record is the centred preview on the primary screen, in unscaled
                // units.
                var rectangle = this._GetPlayerRectangleNormal();
                var recorderModel = new Record.Model.RecorderModel
                {
                    RecordHwnd = -1,
                    RecordLeft = rectangle.Left,
                    RecordTop = rectangle.Top,
                    RecordWidth = rectangle.Width,
                    RecordHeight = rectangle.Height
                };

                // Recording starts only if initialisation returns the shared success code;
                // otherwise the command does nothing more.
                if (RecorderService.Init(recorderModel) == GlobalConstantCU.RESULT_SUCCESS)
                {
                    RecorderService.Start();
                }
            }
            else if (RecorderService.Instance.RecordState == RecordState.Recording)
            {
                RecorderService.Pause();
            }
            else if (RecorderService.Instance.RecordState == RecordState.Paused)
            {
                RecorderService.Continue();
            }
        }

        /// <summary>
        /// 结束录制命令
        /// </summary>
        public void OnStopRecordCommand()
        {
            // The window is closed first, so the Closing handler has already set the recorder
            // handle before the stop event is fired.
            this.Close();
            if (RecorderService.Instance.IsRecording)
            {
                GlobalEvent.FireEvent("停止录制");
            }
        }

        /// <summary>
        ///  截取摄像头显示区域
        /// </summary>
        /// <returns></returns>
        private System.Drawing.Bitmap _CaptureCamera()
        {
            // Takes the screen area of the preview in screen pixels and copies it into a new
            // 24-bit bitmap.
            var rect = this._GetPlayerRectangle();
            var bitmap = new System.Drawing.Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(rect.X, rect.Y, 0, 0, rect.Size, System.Drawing.CopyPixelOperation.SourceCopy);
            }
           
            return bitmap;
        }


        /// <summary>
        /// 获取录制区域
        /// </summary>
        /// <returns></returns>
        private System.Drawing.Rectangle _GetPlayerRectangle()
        {
            var rect = new System.Drawing.Rectangle();
            // isleft is true at 0 or 180 degrees, where the preview keeps its unrotated width and
            // height; at 90 or 270 they are swapped.
            var isleft = CameraAngle % 180 == 0;
            int left;
            if (isleft)
            {
                // Centres the preview horizontally on the primary screen and moves 4 units inward;
                // screen 1920 and preview 1600 give 160 + 4 = 164.
                left = (int)((SystemParameters.PrimaryScreenWidth - CameraDisplayWidth) / 2) + 4;
            }
            else
            {
                left = (int)((SystemParameters.PrimaryScreenWidth - CameraDisplayHeight) / 2) + 4;
            }
            left = left.ToScreenX();
            rect.X = left;
            // The top edge is fixed at 4, so the preview is taken to start at the top of the
            // screen.
            rect.Y = 4.ToScreenY();
            // Removing 8 trims 4 from each side to match the inset left edge; a preview 1600 wide
            // gives 1592 before conversion.
            rect.Width = isleft ? ((int)CameraDisplayWidth - 8).ToScreenX() : ((int)CameraDisplayHeight - 8).ToScreenY();
            rect.Height = isleft ? ((int)CameraDisplayHeight - 8).ToScreenY() : ((int)CameraDisplayWidth - 8).ToScreenX();
            return rect;
        }

        /// <summary>
        /// 获取录制区域(没有ToScreenX方法)
        /// </summary>
        /// <returns></returns>
        private System.Drawing.Rectangle _GetPlayerRectangleNormal()
        {
            // Same area as _GetPlayerRectangle but centred vertically too and left in unscaled
            // units.
            var rect = new System.Drawing.Rectangle();
            var isleft = CameraAngle % 180 == 0;
            int left;
            int top;
            if (isleft)
            {
                left = (int)((SystemParameters.PrimaryScreenWidth - CameraDisplayWidth) / 2) + 4;
            }
            else
            {
                left = (int)((SystemParameters.PrimaryScreenWidth - CameraDisplayHeight) / 2) + 4;
            }

            if (isleft)
            {
                // Screen 1920x1080 and preview 1440x1080 at 0 degrees give left 240 + 4 = 244 and
                // top 0 + 4 = 4.
                top = (int)((SystemParameters.PrimaryScreenHeight - CameraDisplayHeight) / 2) + 4;
            }
            else
            {
                top = (int)((SystemParameters.PrimaryScreenHeight - CameraDisplayWidth) / 2) + 4;
            }
            
            rect.X = left;
            rect.Y = top;
            // For that preview the rectangle is 1432 by 1072; at 90 degrees the two display
            // dimensions swap.
            rect.Width = isleft ? ((int)CameraDisplayWidth - 8) : ((int)CameraDisplayHeight - 8);
            rect.Height = isleft ? ((int)CameraDisplayHeight - 8) : ((int)CameraDisplayWidth - 8);
            return rect;
        }

        /// <summary>
        /// 摄像头窗口关闭时执行的方法
        /// </summary>
        private void CameraWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Frame notifications are detached first so no late frame toggles CanRecord on a
            // closing window.
            this.sourcePlayer.NewBuffer -= this.SourcePlayer_NewBuffer;
            if (this.sourcePlayer.IsRunning)
            {
                // The camera is only signalled to stop; Closing does not wait for it to finish.
                var videoSource = this.sourcePlayer.VideoSource as VideoCaptureDevice;
                videoSource.VideoSourceError -= this.videoSource_VideoSourceError;
                videoSource.PlayingFinished -= this.videoSource_PlayingFinished;
                this.sourcePlayer.SignalToStop();
            }

            // A window closed while maximised would otherwise never send the exit-fullscreen event
            // that StateChanged sends.
            if (WindowState == WindowState.Maximized)
            {
                GlobalEvent.FireEvent("摄像头退出全屏");//在全屏下将窗口关闭 退出全屏事件
            }
            // Picks the recorder target in priority order: KeepHwnd if positive, then the
            // full-screen PPT window, then the current recorder model's handle, else 0.
            if (this.KeepHwnd > 0)
            {
                FFmpegTool.Record_setHwnd(this.KeepHwnd);
            }
            else
            {
                // 如果基于照片录制ppt,要保留ppt的句柄,而不是白板
                if (PPT.PPTMonitor.Instance.HasFullScreen == true)
                {
                    FFmpegTool.Record_setHwnd(PPT.PPTMonitor.CurrentHwnd);
                }
                else
                {
                    if (RecorderService.Instance.CurrentRecorderModel != null)
                    {
                        FFmpegTool.Record_setHwnd(RecorderService.Instance.CurrentRecorderModel.RecordHwnd);
                    }
                    else
                    {
                        FFmpegTool.Record_setHwnd(0);
                    }

                }
            }

        }

        /// <summary>
        /// 摄像头窗口加载时执行的方法
        /// </summary>
        private async void CameraWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // NewBuffer is attached here and detached in Closing, keeping the subscription tied to
            // the window's lifetime.
            this.sourcePlayer.NewBuffer += this.SourcePlayer_NewBuffer;
            // The recorder target is reset to 0 while the camera window is open; Closing sets it
            // back.
            FFmpegTool.Record_setHwnd(0);

            // 加载摄像头设备信息
            await this.LoadDeviceAsync();
        }

        //获取Window的句柄(需要引用using System.Windows.Interop;)
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The native handle only exists from this point, so the hook and USB registration
            // cannot be done in the constructor.
            base.OnSourceInitialized(e);
            //获取窗体句柄
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            this._hwndSource = source;
            //添加处理程序
            if (source != null)
            {
                IntPtr maiHwnd = source.Handle;
                // The hook sees every window message before WPF processes it.
                source.AddHook(HwndHandler);
                UsbNotification.RegisterUsbDeviceNotification(maiHwnd);//监听usb设备插入和拔出事件
            }
        }

        /// <summary>
        /// Win32 message and wParam codes: the device codes arrive as wParam of WM_DEVICECHANGE,
        /// and WM_EXITSIZEMOVE is sent when a move or size loop ends.
        /// </summary>
        const int WM_DEVICECHANGE = 0x0219;//设备变化
        const int DBT_DEVICEARRIVAL = 0x8000;//设备插入
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;//设备拔出
        const int WM_EXITSIZEMOVE = 0x0232;//窗体边框改变后
        /// <summary>
        /// Filled when a resize thumb is pressed and read when the sizing loop ends, so the aspect
        /// correction knows which dimension was dragged.
        /// </summary>
        System.Windows.Size _beforeDragSize;//保存Resize操作开始时的窗口尺寸

        /// <summary>
        /// 窗口消息处理
        /// </summary>
        private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                switch ((int)wparam)
                {
                    case DBT_DEVICEARRIVAL:
                        this.Usb_DeviceAdded();
                        break;
                    case DBT_DEVICEREMOVECOMPLETE:
                        this.Usb_DeviceRemoved();
                        break;
                }
            }
            else if (msg == WM_EXITSIZEMOVE)
            {
                // After a drag the window is re-fitted to the camera aspect ratio, comparing
                // against the size before the drag.
                this._CustomResizeWindow(this._beforeDragSize);
            }

            // Leaving handled false lets WPF carry on with its normal processing of every message.
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// 自定义窗口改变大小算法
        /// </summary>
        private void ResizeWindow(ResizeDirection direction)
        {
            // Sends WM_SYSCOMMAND with SC_SIZE (0xF000) plus the edge code, starting the system's
            // sizing loop from that edge; Right gives 61440 + 2.
            SendMessage(_hwndSource.Handle, 0x0112, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        private void Usb_DeviceRemoved()
        {

        }

        /// <summary>
        /// 连接成功
        /// </summary>
        private void Usb_DeviceAdded()
        {


        }

        /// <summary>
        /// 加载设备信息
        /// </summary>
        private async Task LoadDeviceAsync()
        {
            // Recording is disabled while devices are listed, until frames come in again.
            this.CanRecord = false;
            // DirectShow enumeration and capability queries run on the thread pool; the await
            // comes back on the UI thread before DeviceList is touched.
            var list = await Task.Run(() =>
            {
                var deviceList = new List<CameraDevice>();
                // 枚举所有视频输入设备
                var videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);

                for (int i = 0; i < videoDevices.Count; i++)
                {
                    var videoSource = new VideoCaptureDevice(videoDevices[i].MonikerString); //创建视频源供应程序
                    var sizeList = videoSource.VideoCapabilities;
                    // Devices that report no capabilities are left out of the list entirely.
                    if (sizeList.Length == 0)
                    {
                        continue;
                    }

                    var sizeitem = new List<CameraSize>();
                    // The device keeps a reference to sizeitem, so the sizes added below show up
                    // in its SizeList.
                    var deviceItem = new CameraDevice
                    {
                        DeviceName = videoDevices[i].Name,
                        MonikerString = videoDevices[i].MonikerString,
                        SizeList = sizeitem
                    };

                    // 按照分辨率进行倒序排列
                    Array.Sort(sizeList, (vc1, vc2) => vc2.FrameSize.Width.CompareTo(vc1.FrameSize.Width));
                    foreach (var item in sizeList)
                    {
                        // Only sizes with a positive width and height are kept.
                        if (item.FrameSize.Width > 0)
                        {
                            if (item.FrameSize.Height > 0)
                            {
                                sizeitem.Add(new CameraSize { Width = item.FrameSize.Width, Height = item.FrameSize.Height });
                            }
                        }
                    }

                    deviceList.Add(deviceItem);

                }

                Logger.Log.Info(deviceList.Count == 0 ? "没有发现摄像头设备" : $"发现{deviceList.Count}个摄像头设备");
                return deviceList;
            });

            // The collection is refilled in place rather than replaced, so the DeviceList setter
            // raises no notification here.
            this.DeviceList.Clear();
            list.ForEach(device =>
            {
                this.DeviceList.Add(device);
            });

            // The previous choice is kept by MonikerString if that device is still present,
            // otherwise the first device, or null when none are found.
            var selectedDevice = this.DeviceList.FirstOrDefault(m => string.Equals(m.MonikerString, this.SelectedDevice?.MonikerString));
            // HasCamera is set before SelectedDevice, which can start the camera through the
            // change handlers.
            this.HasCamera = this.DeviceList.Count > 0;
            this.SelectedDevice = selectedDevice == null ? this.DeviceList.FirstOrDefault() : selectedDevice;
        }

        /// <summary>
        /// 视频播放帧返回
        /// </summary>
        private void SourcePlayer_NewBuffer()
        {
            // Runs for every frame; Invoke moves the flag update to the UI thread and blocks the
            // caller until it is done.
            this.Dispatcher.Invoke(() =>
            {
                if (this.CanRecord == false)
                {
                    this.CanRecord = true;
                }
            });
        }

        /// <summary>
        /// 视频停止时执行的方法
        /// </summary>
        private void videoSource_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            // Runs on the UI thread so it does not race with OnSelectedSizeChanged detaching and
            // stopping the same source.
            this.Dispatcher.Invoke(() =>
            {
                if (this.sourcePlayer.VideoSource != null)
                {
                    var videoSource = this.sourcePlayer.VideoSource as VideoCaptureDevice;
                    videoSource.VideoSourceError -= this.videoSource_VideoSourceError;
                    videoSource.PlayingFinished -= this.videoSource_PlayingFinished;
                    this.sourcePlayer.SignalToStop();
                }
            });

            Logger.Log.Info("摄像头停止..原因:" + Enum.GetName(typeof(ReasonToFinishPlaying), reason));
        }

        /// <summary>
        /// 视频发生错误
        /// </summary>
        private void videoSource_VideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs)
        {
            // Handled like a finished stream: handlers are detached and the player is told to
            // stop, then the error description is logged.
            this.Dispatcher.Invoke(() =>
            {
                if (this.sourcePlayer.VideoSource != null)
                {
                    var videoSource = this.sourcePlayer.VideoSource as VideoCaptureDevice;
                    videoSource.VideoSourceError -= this.videoSource_VideoSourceError;
                    videoSource.PlayingFinished -= this.videoSource_PlayingFinished;
                    this.sourcePlayer.SignalToStop();
                }
            });

            Logger.Log.Info("videoSource_VideoSourceError:" + eventArgs.Description);
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// 可调方向
        /// </summary>
        private enum ResizeDirection
        {
            /// <summary>
            /// Values 1 to 8 are the Win32 sizing edge codes added to SC_SIZE in ResizeWindow.
            /// </summary>
            Left = 1,
            Right,
            Top,
            TopLeft,
            TopRight,
            Bottom,
            BottomLeft,
            BottomRight,
        }

        /// <summary>
        /// 点击拖动调整大小的块
        /// </summary>
        private void ResizeThumb_PreviewMouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            BehaviorManager.Track("摄像头-改变窗口大小");
            // The size is saved before the sizing loop starts; HwndHandler uses it when
            // WM_EXITSIZEMOVE arrives.
            this._beforeDragSize.Width = this.Width;
            this._beforeDragSize.Height = this.Height;
            // The thumb's Tag names the edge; any unknown tag starts no resize.
            var tag = ((Thumb)sender).Tag.ToString();
            switch (tag)
            {
                case "Left":
                    this.ResizeWindow(ResizeDirection.Left);
                    break;
                case "Top":
                    this.ResizeWindow(ResizeDirection.Top);
                    break;
                case "Right":
                    this.ResizeWindow(ResizeDirection.Right);
                    break;
                case "Bottom":
                    this.ResizeWindow(ResizeDirection.Bottom);
                    break;
                case "LeftTop":
                    this.ResizeWindow(ResizeDirection.TopLeft);
                    break;
                case "RightTop":
                    this.ResizeWindow(ResizeDirection.TopRight);
                    break;
                case "LeftBottom":
                    this.ResizeWindow(ResizeDirection.BottomLeft);
                    break;
                case "RightBottom":
                    this.ResizeWindow(ResizeDirection.BottomRight);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 美化窗口大小改变的显示操作
        /// 保证窗口的最大化和最小化状态显示效果最佳
        /// </summary>
        /// <param name="size"></param>
        private void _CustomResizeWindow(System.Windows.Size size = default)
        {
            // Without a selected size there is no aspect ratio, so the window is left as it is.
            if(this.SelectedSize == null)
            {
                return;
            }
            // The on-screen width/height ratio, inverted at 90 or 270 degrees; 1280x720 gives
            // 1.777... at 0 degrees and 0.5625 rotated.
            var sizewh = this.CameraAngle % 180 == 0 ? (double)this.SelectedSize.Width / (double)this.SelectedSize.Height : (double)this.SelectedSize.Height / (double)this.SelectedSize.Width;
            // A default size (width 0) means no drag reference, so the current width decides; at
            // 1.777... a width of 960 gives height 540.
            if (size.Width == 0)
            {
                var height1 = this.Width / sizewh;
                // A rotated 1280x720 camera with width 2000 needs height 3555; on a 1080-high
                // screen height becomes 1080 and width 607.5.
                if (height1 > SystemParameters.PrimaryScreenHeight) //高度超出,固定为最大化
                {
                    height1 = SystemParameters.PrimaryScreenHeight;
                    this.Width = sizewh * SystemParameters.PrimaryScreenHeight;
                }
                this.Height = height1;
            }
            else
            {
                // Relative change in each dimension since the drag began; whichever grew or shrank
                // more is kept and the other is derived from it.
                var columnChange = Math.Abs(this.Width - size.Width) / size.Width;
                var rowChange = Math.Abs(this.Height - size.Height) / size.Height;

                // From 800x450 to 900x460 gives 0.125 against 0.022, so the width is kept and the
                // height becomes 506.25 at 16:9.
                if (columnChange >= rowChange)
                {
                    var height = this.Width / sizewh;
                    if (height > SystemParameters.PrimaryScreenHeight) //高度超出,固定为最大化
                    {
                        height = SystemParameters.PrimaryScreenHeight;
                        this.Width = sizewh * SystemParameters.PrimaryScreenHeight;
                    }

                    this.Height = height;
                }
                else
                {
                    // The height was dragged more, so the width follows it, capped at the screen
                    // width with the height scaled down to match.
                    var width = this.Height * sizewh;
                    if (width > SystemParameters.PrimaryScreenWidth) //宽度超出,固定为最大化
                    {
                        width = SystemParameters.PrimaryScreenWidth;
                        this.Height = SystemParameters.PrimaryScreenWidth / sizewh;
                    }

                    this.Width = width;
                }
            }


            
        }

        /// <summary>
        /// 窗口大小发生改变
        /// 解决窗口最大化和最小化出现的各种问题
        /// 解决窗口高清化
        /// </summary>
        private void CameraWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes cannot be derived before a resolution is chosen.
            if (this.SelectedSize == null)
            {
                return;
            }

            // Both ratios are width over height, so comparing them tells whether the screen is
            // relatively wider than the rotated camera image.
            var desktopWh = SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight;
            var cameraWh = this.CameraAngle % 180 == 0 ? (double)this.SelectedSize.Width / (double)this.SelectedSize.Height : (double)this.SelectedSize.Height / (double)this.SelectedSize.Width;
            if (this.WindowState == WindowState.Maximized)
            {
                // The screen is wider, so the image is limited by screen height; a 1280x720 camera
                // at 90 degrees on 1920x1080 gets display 1080 by 607.5.
                if (desktopWh >= cameraWh)
                {
                    if (this.CameraAngle % 180 != 0)
                    {
                        // Display sizes are unrotated, so after rotation the 1080-wide element
                        // stands 1080 tall on screen and 607.5 wide.
                        this.CameraDisplayWidth = SystemParameters.PrimaryScreenHeight;
                        this.CameraDisplayHeight = SystemParameters.PrimaryScreenHeight * cameraWh;
                    }
                    else
                    {
                        this.CameraDisplayHeight = SystemParameters.PrimaryScreenHeight;
                        this.CameraDisplayWidth = cameraWh * SystemParameters.PrimaryScreenHeight;
                    }
                }
                else
                {
                    if (this.CameraAngle % 180 != 0)
                    {
                        this.CameraDisplayHeight = SystemParameters.PrimaryScreenWidth;
                        this.CameraDisplayWidth = SystemParameters.PrimaryScreenWidth * cameraWh;
                    }
                    else
                    {
                        // The camera is wider than the screen, so width limits it; a 1920x1080
                        // camera on a 1280x1024 screen gets 1280 by 720.
                        this.CameraDisplayWidth = SystemParameters.PrimaryScreenWidth;
                        this.CameraDisplayHeight = SystemParameters.PrimaryScreenWidth / cameraWh;
                    }
                }
            }
            else
            {
                // In a normal window the preview fills the window, with width and height swapped
                // at 90 or 270 degrees because the element is rotated.
                if (this.CameraAngle % 180 != 0)
                {
                    this.CameraDisplayWidth = this.Height;
                    this.CameraDisplayHeight = this.Width;
                }
                else
                {
                    this.CameraDisplayWidth = this.Width;
                    this.CameraDisplayHeight = this.Height;
                }
            }

        }
    }
}
