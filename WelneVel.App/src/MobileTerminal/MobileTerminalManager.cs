/*
 * Owns the phone-facing services and re-raises their events as its own; each service begins
 * listening only when Start is called. Commands from the phone arrive as UTF-8 JSON and are parsed
 * and dispatched: pictures go out through ImageFilesReceived, screen mirroring and live streaming
 * are created on the first request and reused after that, and replies go back as JSON. The QR
 * connect window carries the machine name, IPv4 addresses and three listening ports, and Dispose
 * stops the services and closes that window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TELNERIO.MobileTerminal.FileTransfer;
using TELNERIO.MobileTerminal.LiveStream;
using TELNERIO.MobileTerminal.RemoteConnect;
using TELNERIO.MobileTerminal.ScreenMirror;
using TELNERIO.Toolkit.NetUtilities;
using WelneVel.App.MobileTerminal.Data;
using WelneVel.App.MobileTerminal.ScanCode;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.MobileTerminal
{
    /// <summary>
    /// Joins the phone services: the remote-control server (commands from the phone), the file
    /// receiver (pictures sent to the board), the Mac helper connector, AirPlay screen mirroring
    /// and ICPlayer live streaming. App creates it off the UI thread and calls Start.
    /// </summary>
    public class MobileTerminalManager : IDisposable
    {
        /// <summary>
        /// These are created with the manager and started only by Start, and their local endpoints
        /// supply the ports in the QR text.
        /// </summary>
        private readonly MobileTerminalServer terminalServer = new MobileTerminalServer();
        private readonly FileReceiver fileReceiver = new FileReceiver();
        private readonly RemoteAutoConnector remoteAutoConnector = new RemoteAutoConnector();
        /// <summary>
        /// Created on the first mirror or live request and reused afterwards; null until then.
        /// </summary>
        private IosScreenMirrorWithAirplay screenMirror;
        private LiveWithIcPlayer liveWithIcPlayer;
        private HwndSource icPlayerMessageSource;
        /// <summary>
        /// Kept so that repeated requests reuse one open window; it is replaced once it has been
        /// closed.
        /// </summary>
        private RTControlQRWindow connectWindow;

        /// <summary>
        /// 手机发来的图片（接收完成的图片文件，或命令中的图片数据）
        /// </summary>
        public event Action<List<byte[]>> ImageFilesReceived;

        public event Action<Exception> FileReceiveExceptionOccured;

        public event Action<List<FileReceiveData>> FileReceiveProgressUpdated;

        /// <summary>
        /// 直播画面截图的文件路径
        /// </summary>
        public event Action<string> IcPlayerImageShoted;

        /// <summary>
        /// 开始苹果同屏时取本机的显示名称
        /// </summary>
        public event Func<string> IosScreenMirrorStarting;

        /// <summary>
        /// 移动讲台接入（true 为新的连接）
        /// </summary>
        public event Action<bool> RemoteControllStarted;

        public event Action RemoteControllStopped;

        public MobileTerminalManager()
        {
            // The Mac helper is told before subscribers hear of the new control.
            terminalServer.ControllStarted += isNew =>
            {
                NotifyMacHelper();
                RemoteControllStarted?.Invoke(isNew);
            };
            terminalServer.ControllStopped += () => RemoteControllStopped?.Invoke();
            terminalServer.ControlCommandReceived += OnControlCommandReceived;
            fileReceiver.FileReceiveProgressUpdated += OnFileReceiveProgressUpdated;
            fileReceiver.ExceptionOccured += ex => FileReceiveExceptionOccured?.Invoke(ex);
            remoteAutoConnector.ExceptionOccured += ex => Log.Warning("Mac助手连接异常：" + ex);
        }

        public void Start()
        {
            terminalServer.Start();
            fileReceiver.Start();
            string exMsg = null;
            // A Mac connector that fails to start is only logged, and the other two services keep
            // running.
            if (!remoteAutoConnector.Start(ref exMsg))
                Log.Warning(exMsg);
        }

        /// <summary>
        /// 扫码连接窗口：二维码里是本机地址和各服务端口
        /// </summary>
        public RTControlQRWindow GetConnectWindow()
        {
            // A new window is built when none is open; otherwise the open window gets a QR code
            // with the current connect info.
            if (connectWindow == null || connectWindow.IsClosed)
                connectWindow = new RTControlQRWindow(GetConnectInfo(), Environment.MachineName);
            else
                connectWindow.UpdateRtControlQrCode(GetConnectInfo());
            return connectWindow;
        }

        public void CloseWindow()
        {
            var window = connectWindow;
            // Closed through its own dispatcher, so Dispose on another thread can still close it.
            if (window != null && !window.IsClosed)
                window.Dispatcher.Invoke(window.Close);
        }

        /// <summary>
        /// QR text: the IPv4 addresses of this machine and the server, file and Mac-helper ports.
        /// </summary>
        public string GetConnectInfo()
        {
            // A service without a local endpoint contributes port 0.
            return JsonConvert.SerializeObject(new
            {
                name = Environment.MachineName,
                ips = LocalIps(),
                port = terminalServer.LocalEp?.Port ?? 0,
                filePort = fileReceiver.LocalEp?.Port ?? 0,
                macPort = remoteAutoConnector.LocalEndPoint?.Port ?? 0,
            });
        }

        private static string[] LocalIps()
        {
            // Only non-loopback IPv4 addresses are kept, so a machine with one LAN IPv4 address,
            // some IPv6 addresses and the loopback lists just the one.
            return Dns.GetHostAddresses(Dns.GetHostName())
                .Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                .Select(ip => ip.ToString()).ToArray();
        }

        /// <summary>
        /// Tells a connected Mac helper that a phone has taken control.
        /// </summary>
        private void NotifyMacHelper()
        {
            // Nothing is sent while the connector is not running, and send failures are only
            // logged.
            if (!remoteAutoConnector.IsStart)
                return;
            string exMsg = null;
            if (!remoteAutoConnector.NotifyClient(Encoding.UTF8.GetBytes(GetConnectInfo()), ref exMsg))
                Log.Info(exMsg);
        }

        private void OnFileReceiveProgressUpdated(List<FileReceiveData> files)
        {
            // The board places a finished file itself (pictures included), so it is not handed on
            // again as image data.
            FileReceiveProgressUpdated?.Invoke(files);
        }

        private void Reply(NotifyClientOperType type, object content)
        {
            // Every reply uses the same envelope, a header naming the reply plus free-form
            // parameters, serialised to UTF-8 JSON.
            var data = new NotifyClientCommandData { CommandHeader = type, CommandParams = content };
            terminalServer.SendData2Controller(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data)));
        }

        private void OnControlCommandReceived(byte[] data)
        {
            TerminalControlCommandData command;
            try
            {
                // Malformed JSON is logged with a tip and the command is dropped. A payload of
                // "null" leaves command null, which matches no case.
                command = JsonConvert.DeserializeObject<TerminalControlCommandData>(Encoding.UTF8.GetString(data));
            }
            catch (Exception ex)
            {
                Log.Warning(Tips.YDJT_Tip4 + "：" + ex.Message);
                return;
            }
            // Parameters that are not a JSON object become null, so each case reads them through
            // ?. and copes with a missing value.
            var param = command?.CommandParams as JObject;
            switch (command?.Command)
            {
                case TerminalControlCommandType.UploadImageData:
                    var base64 = param?.Value<string>("data");
                    // Empty or absent data raises no event, and a picture is passed on as a
                    // one-item list.
                    if (!string.IsNullOrEmpty(base64))
                        ImageFilesReceived?.Invoke(new List<byte[]> { Convert.FromBase64String(base64) });
                    break;
                case TerminalControlCommandType.StartShareScreen:
                    // Started on the thread pool so the command handler returns at once. An
                    // iosVersion equal to V6_7_8's value picks that mode, and any other or missing
                    // value picks V9OrLater.
                    Task.Run(() => StartMirror(param?.Value<int?>("iosVersion") == (int)AirPlayIosVersion.V6_7_8 ? AirPlayIosVersion.V6_7_8 : AirPlayIosVersion.V9OrLater));
                    break;
                case TerminalControlCommandType.StopShareScreen:
                    // The stop reply is sent even if no mirror was ever started.
                    screenMirror?.StopMirror();
                    Reply(NotifyClientOperType.NotifyStopShareScreen, null);
                    break;
                case TerminalControlCommandType.StartLiveStream:
                    // Runs on the UI thread because it may create the HwndSource; without a
                    // current Application nothing starts.
                    Application.Current?.Dispatcher.Invoke(StartLive);
                    break;
                case TerminalControlCommandType.EndLiveStream:
                    liveWithIcPlayer?.StopIcPlayer(3000);
                    break;
                case TerminalControlCommandType.LiveStreamPause:
                case TerminalControlCommandType.LiveStreamResume:
                    // Pause and resume share one call: true for resume, false for pause.
                    liveWithIcPlayer?.ICPlayerHandler.SendPlayCmdToIcPlayer(command.Command == TerminalControlCommandType.LiveStreamResume);
                    break;
                case TerminalControlCommandType.LiveStreamFullscreen:
                case TerminalControlCommandType.LiveStreamNonFullscreen:
                    // Likewise, true for fullscreen and false for leaving it.
                    liveWithIcPlayer?.ICPlayerHandler.SendFullscreenCmdToIcPlayer(command.Command == TerminalControlCommandType.LiveStreamFullscreen);
                    break;
                case TerminalControlCommandType.LiveStreamScreenShot:
                    liveWithIcPlayer?.ICPlayerHandler.SendImageShotCmdToIcPlayer();
                    break;
                case TerminalControlCommandType.PhoneInfo:
                    Log.Info(param?.ToObject<MobilePhoneInfo>()?.ToString());
                    break;
            }
        }

        private void StartMirror(AirPlayIosVersion iosVersion)
        {
            // For a multicast Func only the last handler's result is kept, and the name is null
            // when nobody subscribes.
            var name = IosScreenMirrorStarting?.Invoke();
            screenMirror = screenMirror ?? new IosScreenMirrorWithAirplay(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AirPlay", "AirPlayer.exe"));
            string deviceId = null;
            var nics = new List<LocalNetworkInfo>();
            ushort airplayPort = 0, raopPort = 0;
            // On success the ref arguments hold the device id and ports sent to the phone. On
            // failure the phone is told that sharing stopped, with a tip as the message.
            if (screenMirror.StartMirror(iosVersion, IntPtr.Zero, ref deviceId, ref nics, ref airplayPort, ref raopPort))
                Reply(NotifyClientOperType.NotifyAirPlayParam, new { name, deviceId, airplayPort, raopPort, ips = LocalIps() });
            else
                Reply(NotifyClientOperType.NotifyStopShareScreen, new { Message = Tips.YDJT_Tip8 });
        }

        /// <summary>
        /// ICPlayer reports to a message-only window of this process; it is created on the UI
        /// thread the first time.
        /// </summary>
        private void StartLive()
        {
            if (liveWithIcPlayer == null)
            {
                // Parent -3 is HWND_MESSAGE, which gives a message-only window that is never
                // shown.
                icPlayerMessageSource = new HwndSource(new HwndSourceParameters("ICPlayerMessage") { ParentWindow = new IntPtr(-3) });
                liveWithIcPlayer = new LiveWithIcPlayer(icPlayerMessageSource);
                // Subscribed only here, so the screenshot handler is attached once however often
                // live starts.
                liveWithIcPlayer.ICPlayerHandler.LiveScreenShoted += path => IcPlayerImageShoted?.Invoke(path);
            }
            string error = null;
            var saveFolder = Path.Combine(Path.GetTempPath(), "WelneVel", "Live");
            Directory.CreateDirectory(saveFolder);
            // Screenshots land in a temp folder that is created on each start, and the phone gets
            // the live port and local addresses.
            if (liveWithIcPlayer.StartupIcPlayer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ICPlayer", "ICPlayer.exe"), saveFolder, ref error))
                Reply(NotifyClientOperType.LiveStreamStarted, new { port = liveWithIcPlayer.LivePort, ips = LocalIps() });
            else
                Log.Warning("启动直播失败：" + error);
        }

        public void Dispose()
        {
            // The listeners are disposed and the connector stopped before the mirror, player and
            // message window; the connect window is closed last.
            terminalServer.Dispose();
            fileReceiver.Dispose();
            remoteAutoConnector.Stop();
            screenMirror?.Dispose();
            liveWithIcPlayer?.Dispose();
            icPlayerMessageSource?.Dispose();
            CloseWindow();
        }
    }
}
