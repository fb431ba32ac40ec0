/*
 * Drives one screen recording through the states Stopped, Initialized, Recording and Paused,
 * passing each step to native calls on FFmpegTool and moving RecordState only when a call returns
 * success. Init picks the window handle to capture, the size, the quality value and the capture
 * mode, and narrows the requested audio source to what the devices allow. Start, Pause, Continue
 * and Stop then each check the current state before calling the encoder. Every RecordState change
 * raises property notifications and runs OnRecordStateChanged, which derives IsRecording and holds
 * off or restores system sleep. All state lives on the shared Instance, so every static method
 * acts on the same recorder.
 */
using System;
using System.ComponentModel;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Camera;
using WelneVel.App.Modules.PPT;
using WelneVel.App.Modules.Record.Model;
using WelneVel.App._Extensions;
using System.Threading.Tasks;
using WelneVel.App.Common;
using WelneVel.App.Tools;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Record
{
    public class RecorderService : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor is private, so this field is the only instance and every static method
        /// reads and writes state through it.
        /// </summary>
        public static RecorderService Instance = new RecorderService();
        private RecordState recordState = RecordState.Stopped;
        public RecordState RecordState
        {
            get => recordState;
            set
            {
                if (recordState == value)
                    return;
                // Old and new values are captured around the assignment so OnRecordStateChanged
                // can single out the Initialized-to-Recording step. That handler is async void and
                // returns at its first await, so in that case the RecordState notification fires
                // before IsRecording changes.
                object oldValue = this.RecordState;
                this.recordState = value;
                this.OnPropertyChanged(nameof(IsUIRecording));
                object newValue = this.RecordState;
                OnRecordStateChanged(oldValue, newValue);
                this.OnPropertyChanged(nameof(RecordState));
            }
        }
        private bool isRecording = false;

        /// <summary>
        /// In this class only OnRecordStateChanged sets this; it is true while Recording or Paused
        /// and gates Stop and the sleep handling.
        /// </summary>
        public bool IsRecording
        {
            get { return isRecording; }
            set
            {
                if (this.isRecording == value)
                    return;
                this.isRecording = value; 
                this.OnPropertyChanged(nameof(IsRecording));
            }
        }
        RecorderModel currentRecorderModel;
        /// <summary>
        /// Set at the start of Init before the native call, so it keeps the model of the last Init
        /// even if that call failed or the recorder later stopped.
        /// </summary>
        public RecorderModel CurrentRecorderModel
        {
            get { return currentRecorderModel; }
            private set
            {
                if (object.Equals(currentRecorderModel, value))
                    return;

                currentRecorderModel = value;
                this.OnPropertyChanged(nameof(CurrentRecorderModel));
            }
        }
        /// <summary>
        /// Unlike IsRecording, this turns true at once on Recording and is false while Paused.
        /// </summary>
        public bool IsUIRecording => this.RecordState == RecordState.Recording;

        private RecorderService() { }
        /// <summary>
        /// Runs after every RecordState change. After a successful Start (Initialized to Recording)
        /// it waits one second before setting IsRecording, so sleep prevention and the Stop check
        /// lag Start by that second. Any other step sets IsRecording at once from whether the state
        /// is Recording or Paused.
        /// </summary>
        async void OnRecordStateChanged(object oldValue, object newValue)
        {
            if (object.Equals(oldValue, RecordState.Initialized) && object.Equals(newValue, RecordState.Recording))
            {
                await Task.Delay(1000);
                this.IsRecording = true;
            }
            else
            {
                this.IsRecording = RecordState == RecordState.Recording
                            || RecordState == RecordState.Paused;
            }

            // This runs on every transition, so Pause and Continue repeat the prevent call while
            // IsRecording stays true.
            if (IsRecording)
            {
                SystemSleep.PreventForCurrentThread(true);
            }
            else
            {
                SystemSleep.RestoreForCurrentThread();
            }
        }
        /// <summary>
        /// Returns success without work if already Initialized, and -1 unless Stopped. Otherwise it
        /// returns Record_init's code, or the current value of result if an exception is thrown,
        /// which is -1 when the throw came before Record_init returned.
        /// </summary>
        public static int Init(RecorderModel recorderModel)
        {
            if (Instance.RecordState == RecordState.Initialized)
            {
                Logger.Log.Warning("RecorderService.Init(),已经是Initialized状态，直接返回");
                return GlobalConstantCU.RESULT_SUCCESS;
            }
            if (Instance.RecordState != RecordState.Stopped)
            {
                Logger.Log.Warning($"RecorderService.Init()，状态错误：{Instance.RecordState}!=Stopped");
                return -1;
            }
            int result = -1;
            try
            {
                Instance.CurrentRecorderModel = recorderModel;
                int recordWidth = ((int)recorderModel.RecordWidth).ToScreenX();
                // This rounds an odd size down to even after scaling to screen pixels, e.g. 1281
                // x 721 becomes 1280 x 720. H.264 with 4:2:0 chroma needs even dimensions.
                recordWidth = recordWidth % 2 == 0 ? recordWidth : recordWidth - 1;
                int recordHeight = ((int)recorderModel.RecordHeight).ToScreenY();
                recordHeight = recordHeight % 2 == 0 ? recordHeight : recordHeight - 1;

                // Devices are checked here, so any warning appears during Init, and the possibly
                // narrowed type, not recorderModel.VoiceType, is what reaches Record_init.
                var voiceType = GetValidVoiceTypeAndNotify(recorderModel.VoiceType);
                // Capture target by priority: 0 when a CameraWindow exists; for ToolType.远程演示 with
                // a positive PPT handle, 0 if IsPPTAsDesktop is true, else the PPT handle; then
                // the board handle if positive; else the model's own handle.
                int recordHwnd = -1;
                int ppthwnd = PPTMonitor.CurrentHwnd;
                int boardHwnd = Singleton<ToolWindow>.Instance.BoardHwnd;
                if (Singleton<CameraWindow>.HasInstance)
                {
                    recordHwnd = 0;
                }
                else if (Singleton<ToolWindow>.Instance.Model.Type == GlobalConstantCU.ToolType.远程演示 && ppthwnd > 0)
                {
                    // A missing or unparsable IsPPTAsDesktop setting fails TryParse and falls
                    // through to capturing the PPT window.
                    if (bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["IsPPTAsDesktop"], out bool isPPTAsDesktop) && isPPTAsDesktop == true)
                    {
                        recordHwnd = 0;
                    }
                    else
                    {
                        recordHwnd = ppthwnd;
                    }
                }
                else if(boardHwnd > 0)
                {
                    recordHwnd = boardHwnd;
                }
                else
                {
                    recordHwnd = recorderModel.RecordHwnd;
                }

                //添加系统判断，win7进行判断
                var version = Environment.OSVersion.Version;
                // Major 6 with Minor 0 or 1, or any lower major, selects GDI capture; every later
                // version selects D3D.
                var isWin7 = version.Major < 6 || version.Major == 6 && version.Minor <= 1;
                const int RECORD_MODE_GDI = 0;
                const int RECORD_MODE_D3D = 1;
                // The fifth argument is the even-rounded pixel count times App.RecordQuality,
                // truncated to int; e.g. 1280 x 720 with a factor of 3 gives 2764800. Left and top
                // are scaled but not rounded.
                result = FFmpegTool.Record_init(FFmpegTool.TEMPVIDEOPATH, (int)voiceType, recordHwnd, App.FPS
                    , (int)(recordWidth * recordHeight * App.RecordQuality)
                    , ((int)recorderModel.RecordLeft).ToScreenX(), ((int)recorderModel.RecordTop).ToScreenY()
                    , recordWidth, recordHeight,
                      isWin7 ? RECORD_MODE_GDI  : RECORD_MODE_D3D);

                Logger.Log.Info($@"RecorderService.InitRecorder({FFmpegTool.TEMPVIDEOPATH}, {(int)voiceType}, {recordHwnd}, 
                {App.FPS}, {(int)(recordWidth * recordHeight* App.RecordQuality)},{((int)recorderModel.RecordLeft).ToScreenX()}, {((int)recorderModel.RecordTop).ToScreenY()}, {recordWidth}, {recordHeight})");
                // A failed call leaves the state Stopped, so Init can be retried.
                if (result == GlobalConstantCU.RESULT_SUCCESS)
                {
                    Instance.RecordState = RecordState.Initialized;
                }
                else
                {
                    Logger.Log.Warning($@"RecorderService.InitRecorder({FFmpegTool.TEMPVIDEOPATH}, {(int)voiceType}, {recordHwnd}, 
                {App.FPS}, {(int)(recordWidth * recordHeight * App.RecordQuality)},{((int)recorderModel.RecordLeft).ToScreenX()}, {((int)recorderModel.RecordTop).ToScreenY()}, {recordWidth}, {recordHeight})调用失败，返回码："+result);
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Returns the requested type, narrowed to the devices that respond, and shows one warning
        /// for each narrowing. The single-device cases treat only a negative check as failure,
        /// while 电脑麦克风 needs exactly RESULT_SUCCESS from each check. Any other type is returned
        /// unchecked.
        /// </summary>
        private static VoiceType GetValidVoiceTypeAndNotify(VoiceType expectVoiceType)
        {
            VoiceType returnValidVoiceType = expectVoiceType;
            switch (expectVoiceType)
            {
                case VoiceType.电脑:
                    if (FFmpegTool.Record_IsSoundCardOk() < 0)
                    {
                        returnValidVoiceType = VoiceType.不录制声音;
                        MessageNotifier.Warning("无法访问音频设备，将不录制电脑音");
                    }
                    break;
                case VoiceType.麦克风:
                    if (FFmpegTool.Record_IsVoiceOk() < 0)
                    {
                        returnValidVoiceType = VoiceType.不录制声音;
                        MessageNotifier.Warning("无法访问麦克风设备，将不录制麦克风");
                    }
                    break;
                case VoiceType.电脑麦克风:
                    bool isSoundOk = FFmpegTool.Record_IsSoundCardOk() == GlobalConstantCU.RESULT_SUCCESS;
                    bool isVoiceOk = FFmpegTool.Record_IsVoiceOk() == GlobalConstantCU.RESULT_SUCCESS;
                    // With both devices failing no sound is recorded; with one failing the other
                    // is kept, e.g. a failed sound card check turns 电脑麦克风 into 麦克风.
                    if (!isSoundOk && !isVoiceOk)
                    {
                        returnValidVoiceType = VoiceType.不录制声音;
                        MessageNotifier.Warning("无法访问音频与麦克风设备，将不录制任何声音");
                    }
                    else if (!isSoundOk)
                    {
                        returnValidVoiceType = VoiceType.麦克风;
                        MessageNotifier.Warning("无法访问音频设备，将不录制电脑音");
                    }
                    else if (!isVoiceOk)
                    {
                        returnValidVoiceType = VoiceType.电脑;
                        MessageNotifier.Warning("无法访问麦克风设备，将不录制麦克风");
                    }
                    break;
            }
            return returnValidVoiceType;
        }

        /// <summary>
        /// Returns success if already Recording and -1 unless Initialized, so a Paused recorder
        /// must use Continue instead. The state becomes Recording only when Record_start succeeds;
        /// on failure it stays Initialized and the native code is returned.
        /// </summary>
        public static int Start()
        {
            if (RecordState.Recording == Instance.RecordState)
            {
                Logger.Log.Warning("RecorderService.Start()，已经是Recording状态，直接返回");
                return GlobalConstantCU.RESULT_SUCCESS;
            }
            if (RecordState.Initialized != Instance.RecordState)
            {
                Logger.Log.Warning($"RecorderService.Start()，状态错误：{Instance.RecordState}!=Initialized");
                return -1;
            }
            int result = FFmpegTool.Record_start();
            if (result == GlobalConstantCU.RESULT_SUCCESS)
            {
                Instance.RecordState = RecordState.Recording;
            }
            else
            {
                Logger.Log.Info("RecorderService.Start()调用失败，返回码：" + result);
            }
            return result;
        }

        /// <summary>
        /// Returns success if already Paused and -1 unless Recording; a failed Record_pause leaves
        /// the state Recording and returns its code.
        /// </summary>
        public static int Pause()
        {
            if (RecordState.Paused == Instance.RecordState)
            {
                Logger.Log.Warning("RecorderService.Pause()，已经是Paused状态，直接返回");
                return GlobalConstantCU.RESULT_SUCCESS;
            }
            if (RecordState.Recording != Instance.RecordState)
            {
                Logger.Log.Warning($"RecorderService.Pause()，状态错误：{Instance.RecordState}!=Recording");
                return -1;
            }
            int result = FFmpegTool.Record_pause();
            if (result == GlobalConstantCU.RESULT_SUCCESS)
            {
                Instance.RecordState = RecordState.Paused;
            }
            else
            {
                Logger.Log.Info("RecorderService.Pause()调用失败，返回码：" + result);
            }
            return result;
        }

        /// <summary>
        /// From Recording this returns success without calling Record_resume; only Paused proceeds
        /// to the native call.
        /// </summary>
        public static int Continue()
        {
            if (RecordState.Recording == Instance.RecordState)
            {
                Logger.Log.Warning("RecorderService.Continue()，已经是Recording状态，直接返回");
                return GlobalConstantCU.RESULT_SUCCESS;
            }
            if (RecordState.Paused != Instance.RecordState)
            {
                Logger.Log.Warning($"RecorderService.Continue()，状态错误：{Instance.RecordState}!=Paused");
                return -1;
            }

            int result = FFmpegTool.Record_resume();
            if (result == GlobalConstantCU.RESULT_SUCCESS)
            {
                Instance.RecordState = RecordState.Recording;
            }
            else
            {
                Logger.Log.Info("RecorderService.Continue()调用失败，返回码：" + result);
            }
            return result;
        }

        /// <summary>
        /// Returns success when already Stopped, -1 when IsRecording is false (Initialized, or
        /// within a second of Start), -2 when the encoder does not report running, else
        /// Record_stop's code. An Initialized recorder must be started before Stop will accept it.
        /// </summary>
        public static int Stop()
        {

            if (RecordState.Stopped == Instance.RecordState)
            {
                Logger.Log.Warning("RecorderService.Stop()，Stopped，直接返回");
                return GlobalConstantCU.RESULT_SUCCESS;
            }

            if (!Instance.IsRecording)
            {
                Logger.Log.Warning($"RecorderService.Stop()，状态错误：当前状态是{Instance.RecordState}");
                return -1;
            }

            // Only a return of exactly 1 counts as running; anything else returns -2 and leaves
            // the state as it is.
            if (FFmpegTool.Record_checkIfRun() == 1)
            {
                System.Threading.Thread.Sleep(15);//	停止的时候 延迟15ms 主要是给ffmpeg里的 h264_qsv编码才加的延迟
                var result = FFmpegTool.Record_stop();
                if (result == GlobalConstantCU.RESULT_SUCCESS)
                {
                    Instance.RecordState = RecordState.Stopped;
                }
                else
                {
                    Logger.Log.Info("RecorderService.Stop()调用失败，返回码：" + result);
                }
                return result;
            }
            else
            {
                return -2;
            }
        }


        #region INotifyPropertyChanged
        /// <summary>
        /// The attribute applies to the event's backing field, so subscribers are left out if the
        /// object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local before the null check stops a handler removed on
            // another thread between check and call from being invoked as null.
            PropertyChangedEventHandler handler = PropertyChanged;
            var needFire = handler != null;
            if (needFire)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged
    }
}
