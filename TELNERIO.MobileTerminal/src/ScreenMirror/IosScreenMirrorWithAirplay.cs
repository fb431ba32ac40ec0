/*
 * Starts or reuses the mirroring player process for a requested iOS version, embeds its main
 * window in a parent window, and reports the device ID, the player's two TCP ports and the local
 * IPv4 adapters. A lock makes StartMirror and StopMirror take turns, and isStartMirror records the
 * result. While mirroring runs, a 1-second timer watches for the window found by GetVlcWindow.
 * When that window appears, the main window is restored and brought forward. When it is absent,
 * the main window is minimised and the mirror window is brought forward, made fullscreen and set
 * on top. StopMirror closes windows and minimises the player. Dispose also kills every process in
 * the name list.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using TELNERIO.Communication.Foundation;
using TELNERIO.Communication.Foundation.UdpMulticast;
using TELNERIO.MobileTerminal.Utils;
using TELNERIO.Toolkit.Net;
using TELNERIO.Toolkit.NetUtilities;
using TELNERIO.Toolkit.Timer;
using TELNERIO.Toolkit.Win32Wrapper;
using User32 = TELNERIO.Toolkit.Win32Wrapper.User32;
using System.Windows.Interop;
using System.Diagnostics;
using TELNERIO.Toolkit.Win32Wrapper.ApiMessage.WndMessage;

namespace TELNERIO.MobileTerminal.ScreenMirror
{
    /// <summary>
    /// 苹果Airplay手机的屏幕镜像共享器
    /// </summary>
    public class IosScreenMirrorWithAirplay : IDisposable
    {
        /// <summary>
        /// 现有运行的AirPlay对应的Ios版本号
        /// </summary>
        private AirPlayIosVersion lastAirPlayIosVersion;

        //处于后台监控视频播放状态的定时器
        private SingleThreadTimer mirrorMonitorTimer = null;

        //指示是否已开启过镜像
        private bool isStartMirror = false;

        //顶置镜像窗口
        private const int SC_IOS6_8 = 6516;//镜像源为Ios6.0/7.0/8.0对应的命令
        /// <summary>
        /// Command IDs sent as WM_COMMAND: the tip window receives one of the version IDs at
        /// startup, and the mirror toolbar receives the fullscreen and set-top IDs.
        /// </summary>
        private const int SC_IOS9 = 6517;//镜像源为Ios9.0对应的命令

        private const int SC_FULLSCREEN = 5515;//全屏的命令
        private const int SC_SETTOP = 4515;//顶置的命令

        /// <summary>
        /// These two flags make each monitor transition run once: the window's appearance is
        /// handled once until it disappears, and its absence once until it reappears.
        /// StartMonitorTimer resets both to false.
        /// </summary>
        private bool isProcessStartupPlayVideo = false;//指示是否已处理过vlc播放视频
        private bool isProcessStopPlayVideo = false;//指示是否已处理过vlc停止播放视频

        /// <summary>
        /// Airplay进程的名字列表
        /// </summary>
        private readonly List<string> airPlayProcessNames = new List<string>() { "苹果同屏", "AirPlayer", "苹果录屏大师" };

        //Airplay可执行文件的路径
        private string airPlayExeFilePath = String.Empty;

        /// <summary>
        /// Makes StartMirror and StopMirror take turns; the timer callback does not take it.
        /// </summary>
        private object innerSynlock = new object();//同步锁对象 

        public IosScreenMirrorWithAirplay(string airPlayExeFilePath)
        {
            this.airPlayExeFilePath = airPlayExeFilePath;
        }

        public void Dispose()
        {
            // Stops mirroring first, which closes windows and the timer, then kills every process
            // matching the name list, whether this instance started it or not.
            StopMirror();
            KillAirPlay();
        }

        /// <summary>
        /// 开始镜像
        /// 启动Airplayer进程并获取其设备ID、端口及本机网卡信息
        /// </summary>
        /// <param name="iosVersion"></param>
        /// <param name="parentHwnd"></param>
        /// <param name="deviceID"></param>
        /// <param name="netDeviceList"></param>
        /// <param name="airplayTcpPort"></param>
        /// <param name="raopTcpPort"></param>
        /// <returns></returns>
        public bool StartMirror(AirPlayIosVersion iosVersion, IntPtr parentHwnd
            , ref string deviceID
            , ref List<LocalNetworkInfo> netDeviceList
            , ref UInt16 airplayTcpPort, ref UInt16 raopTcpPort)
        {
            lock (innerSynlock)
            {
                // If mirroring has already started, this returns true at once without refreshing
                // the out values. Any failed step below returns false with isStartMirror still
                // false, so a later call starts again from the top and may reuse a process already
                // running.
                if (isStartMirror)
                    return true;

                int airplayProcessPid = -1;
                //1.启动airplay进程
                if (!StartupAirPlay(iosVersion, out airplayProcessPid))
                    return false;

                //2.将airplayer进程窗体指定为嵌入主窗体的子窗体
                IntPtr airplayMainHwnd = GetAirplayMainWindow();
                // If the main window is not found, embedding is skipped and startup continues.
                if (IntPtr.Zero != airplayMainHwnd)
                    User32WindowOperWrapper.SetParent(airplayMainHwnd, parentHwnd);

                //3.获取设备ID
                string tmpDeviceID = String.Empty;
                // Waits up to 30 seconds for the device ID announcement.
                if (!GetAirPlayDeviceID(out tmpDeviceID, 30))
                    return false;
                deviceID = tmpDeviceID;

                //4.获取airplay进程的端口及当前机身上所有网卡信息(除了虚拟网卡)
                List<UInt16> tcpPortList = new List<UInt16>();
                if (!ProcessPortHelper.GetTcpPortsByProcessId((UInt64)airplayProcessPid, ref tcpPortList))
                    return false;
                // Port 7100 is removed, then the first two remaining ports are ordered. For
                // example, [7000, 7100, 49152] becomes [7000, 49152], giving airplayTcpPort 7000
                // and raopTcpPort 49152. Fewer than two remaining ports fails the start.
                tcpPortList = tcpPortList.FindAll((UInt16 port) => { return (7100 != port); }).ToList();
                if (tcpPortList.Count < 2)
                    return false;
                airplayTcpPort = Math.Min(tcpPortList[0], tcpPortList[1]);
                raopTcpPort = Math.Max(tcpPortList[0], tcpPortList[1]);

                List<LocalNetworkInfo> allNetWorkInfo = LocalNetworkExtendHelper.GetAllNetworkInfoByIpv4();
                // Drops Ethernet adapters whose description contains the filter text; adapters of
                // other types are kept even if their description matches.
                netDeviceList = allNetWorkInfo.FindAll((LocalNetworkInfo netInfo) =>
                {
                    return !((System.Net.NetworkInformation.NetworkInterfaceType.Ethernet == netInfo.NicType) &&
                            netInfo.NicDesc.Contains("VMware"));
                }).ToList();

                //5.启动镜像监控定时器
                StartMonitorTimer();

                // Recorded only on success, so StartupAirPlay compares the next request against
                // the version that last started completely.
                lastAirPlayIosVersion = iosVersion;

                isStartMirror = true;

                return true;
            }
        }

        /// <summary>
        /// 停止镜像
        /// </summary>
        public void StopMirror()
        {
            lock (innerSynlock)
            {
                // Closes the mirror window if present, otherwise the window found by GetVlcWindow,
                // then minimises the main window instead of closing it. The process keeps running,
                // so a later StartMirror with the same version can reuse it.
                if (!isStartMirror)
                    return;

                //stop monitor timer
                StopMonitorTimer();

                IntPtr mirrorHwnd = GetMirrorWindow();
                if (IntPtr.Zero != mirrorHwnd)
                    User32WindowOperWrapper.SendMessage(mirrorHwnd, WindowMessageDescriptor.WM_SYSCOMMAND, 0xF060, 0);//关闭窗口
                else
                {
                    //没有镜像窗口存在，那么应该确保vlc窗口被关闭
                    IntPtr vlcHwnd = GetVlcWindow();
                    if(IntPtr.Zero != vlcHwnd)
                        User32WindowOperWrapper.SendMessage(vlcHwnd, WindowMessageDescriptor.WM_SYSCOMMAND, 0xF060, 0);//关闭窗口
                }

                IntPtr airplayHwnd = GetAirplayMainWindow();
                if (IntPtr.Zero != airplayHwnd)
                    User32WindowOperWrapper.SendMessage(airplayHwnd, WindowMessageDescriptor.WM_SYSCOMMAND, 0xF020, 0);//窗口最小化

                isStartMirror = false;
            }
        }

        #region 启动/关闭AirPlay

        /// <summary>
        /// 启动airplay
        /// </summary>
        /// <param name="airPlayIosVersion"></param>
        /// <param name="airplayProcessPid"></param>
        private bool StartupAirPlay(AirPlayIosVersion airPlayIosVersion ,out int airplayProcessPid)
        {
            // Collects the processes under every listed name. When the requested version differs
            // from lastAirPlayIosVersion, all of them are killed with a 500 ms pause after each,
            // so a fresh instance is started. Before the first successful start,
            // lastAirPlayIosVersion holds the enum's default value.
            airplayProcessPid = -1;

            //收集正在运行的airplay进程
            List<Process> runningProcess = new List<Process>();
            foreach (string airProcessName in airPlayProcessNames)
            {
                Process[] airplayProcess = Process.GetProcessesByName(airProcessName);
                if((null != airplayProcess)&&(airplayProcess.Count() > 0))
                    runningProcess.AddRange(airplayProcess);
            }
            if (airPlayIosVersion != lastAirPlayIosVersion)
            {
                //版本号和上次的不一样则杀死存在的airplay进程，重新启动一个正确运行的进程
                foreach (Process proc in runningProcess)
                {
                    try
                    {
                        proc.Kill();
                    }
                    catch { }
                    proc.Dispose();
                    Thread.Sleep(500);//延时500毫秒
                }
                runningProcess.Clear();
            }

            // To start a new process, polls every 2 ms until the main window and then its tip
            // child window exist, sends the version command to the tip window, minimises the main
            // window and returns the new process ID. Any exception returns false.
            if (runningProcess.Count <= 0)
            {
                Process airplayProcess = null;
                try
                {
                    airplayProcess = Process.Start(airPlayExeFilePath);//启动AirPlay进程

                    //等待Airplayer窗体的创建
                    IntPtr airplayHwnd = IntPtr.Zero;
                    while (IntPtr.Zero == airplayHwnd)
                    {
                        airplayHwnd = GetAirplayMainWindow();
                        Thread.Sleep(2);
                    }
                    //查找弹出的TipWindow
                    IntPtr tipWindowHwnd = IntPtr.Zero;
                    while(IntPtr.Zero == tipWindowHwnd)
                    {
                        tipWindowHwnd = User32WindowOperWrapper.FindWindowEx(airplayHwnd, IntPtr.Zero, "CHWindow", "");
                        Thread.Sleep(2);
                    }

                    if (airPlayIosVersion == AirPlayIosVersion.V9OrLater)
                        User32WindowOperWrapper.SendMessage(tipWindowHwnd, WindowMessageDescriptor.WM_COMMAND, SC_IOS9, 0);
                    else
                        User32WindowOperWrapper.SendMessage(tipWindowHwnd, WindowMessageDescriptor.WM_COMMAND, SC_IOS6_8, 0);

                    User32WindowOperWrapper.SendMessage(airplayHwnd, WindowMessageDescriptor.WM_SYSCOMMAND, 0xF020, 0);//窗口最小化

                    airplayProcessPid = airplayProcess.Id;
                    airplayProcess.Dispose();
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                // When reusing, the ID is that of the first process found, in name-list order.
                airplayProcessPid = runningProcess[0].Id;//返回进程的ID
            }
            return true;
        }

        /// <summary>
        /// 停止airplay
        /// </summary>
        private void KillAirPlay()
        {
            // Kill failures are ignored, and each Process object is disposed.
            foreach (string airProcessName in airPlayProcessNames)
            {
                Process[] airplayProcess = Process.GetProcessesByName(airProcessName);
                if (null != airplayProcess)
                {
                    foreach (Process process in airplayProcess)
                    {
                        try
                        {
                            process.Kill();
                        }
                        catch { }
                        process.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 获取AirPlay设备ID
        /// </summary>
        /// <param name="deviceID"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private bool GetAirPlayDeviceID(out string deviceID, UInt32 timeout = 10)
        {
            // hasGot and deviceIDTmp are written by the receive callback and read by this loop
            // every 10 ms; the receiver is stopped before returning in both outcomes.
            deviceID = string.Empty;
            bool hasGot = false;
            string deviceIDTmp = string.Empty;

            UdpMulticastReceiver multicastRecver =
                new UdpMulticastReceiver("224.0.0.251", 5353, -1);
            multicastRecver.IsWhiteListFilter = false;
            multicastRecver.IsEnableReuseAddress = true;
            multicastRecver.MulticastDataReceived += (byte[] data, IPEndPoint remoteEp) =>
            {
                string str = System.Text.Encoding.ASCII.GetString(data);
                int idxOfDeviceId = str.IndexOf("deviceid=");
                // "deviceid=" is 9 characters and the ID is the next 17. The length check demands
                // more than 30 characters from the match; for example, a match at 40 needs a
                // string longer than 70 and yields characters 49 to 65.
                if ((idxOfDeviceId > -1)&&(str.Length > (idxOfDeviceId + 30)))
                {
                    deviceIDTmp = str.Substring(idxOfDeviceId + 9, 17);
                    hasGot = true;
                }
            };
            multicastRecver.Start();

            Int32 startTimeVal = Environment.TickCount;
            while (true)
            {
                // timeout is in seconds, so the 30 passed by StartMirror allows 30000 ms.
                if (Environment.TickCount - startTimeVal > (timeout * 1000))
                    break;
                if (false == hasGot)
                {
                    Thread.Sleep(10);
                    continue;
                }
                else
                {
                    deviceID = deviceIDTmp;
                    break;
                }
            }
            multicastRecver.Stop();
            return hasGot;
        }

        /// <summary>
        /// 获取Airplay的主窗体
        /// </summary>
        /// <returns></returns>
        private IntPtr GetAirplayMainWindow()
        {
            // Matches class CHWindow with the exact title Airplayer; startup waits for this window
            // and StartMirror embeds it.
            return User32WindowOperWrapper.FindWindow("CHWindow", "Airplayer");
        }

        /// <summary>
        /// 获取镜像窗口
        /// </summary>
        /// <returns></returns>
        private IntPtr GetMirrorWindow()
        {
            // Any CHWindow whose owner's title contains Airplayer qualifies, since the empty text
            // filter matches every title; the first match in enumeration order wins.
            List<IntPtr> hwndList = GetWindow("CHWindow", "", "Airplayer");
            if (hwndList.Count <= 0)
                return IntPtr.Zero;
            return hwndList[0];
        }

        /// <summary>
        /// 获取绑定在镜像窗口上的toolbar窗口
        /// </summary>
        /// <returns></returns>
        private IntPtr GetMirrorToolbarWindow()
        {
            // Toolbar is the child of the first CHWindow child of the mirror window; each search
            // is tried once and the caller retries within its own time budget.
            IntPtr mirrorHwnd = GetMirrorWindow();
            if (mirrorHwnd != IntPtr.Zero)
            {
                IntPtr tmpWnd = User32WindowOperWrapper.FindWindowEx(mirrorHwnd, IntPtr.Zero, "CHWindow", "");
                Thread.Sleep(2);
                if (IntPtr.Zero == tmpWnd)
                    return IntPtr.Zero;
                //通过测试，应该查找第二层次的CHWindow
                IntPtr toolbarHwnd = User32WindowOperWrapper.FindWindowEx(tmpWnd, IntPtr.Zero, "CHWindow", "");
                Thread.Sleep(2);
                return toolbarHwnd;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// 获取vlc窗口
        /// </summary>
        /// <returns></returns>
        private IntPtr GetVlcWindow()
        {
            // Uses the first top-level window whose class and title contain the given texts.
            List<IntPtr> hwndList = GetWindow("VLC MSW", "VLC (Direct3D output)");
            if (hwndList.Count <= 0)
                return IntPtr.Zero;
            return hwndList[0];
        }

        /// <summary>
        /// 获取窗口
        /// </summary>
        /// <param name="classNameFilter"></param>
        /// <param name="textFilter"></param>
        /// <param name="ownerTextFilter"></param>
        /// <returns></returns>
        private List<IntPtr> GetWindow(string classNameFilter, string textFilter, string ownerTextFilter)
        {
            // All three filters are substring matches, so an empty filter accepts every window. A
            // window without an owner compares against empty owner text and passes only an empty
            // owner filter. The callback returns true to keep enumerating all top-level windows.
            List<IntPtr> result = new List<IntPtr>();
            User32WindowOperWrapper.EnumWindows(
                new User32WindowOperWrapper.EnumWindowsDelegate(
                (IntPtr hWnd, Int32 lParam) =>
                {
                    string className = User32WindowOperWrapper.GetWindowClassName(hWnd);
                    string windowText = User32WindowOperWrapper.GetWindowText(hWnd);
                    string ownerText = String.Empty;
                    IntPtr ownerHwnd = User32WindowOperWrapper.GetWindowByRelationShip(hWnd,
                        User32WindowOperWrapper.WindowRelationshipOption.GW_OWNER);
                    if (IntPtr.Zero != ownerHwnd)
                        ownerText = User32WindowOperWrapper.GetWindowText(ownerHwnd);

                    if ((className.Contains(classNameFilter))
                        && (windowText.Contains(textFilter))
                        && (ownerText.Contains(ownerTextFilter)))
                        result.Add(hWnd);
                    return true;
                })
                , 0);
            return result;
        }

        /// <summary>
        /// 获取窗口
        /// </summary>
        /// <param name="classNameFilter"></param>
        /// <param name="textFilter"></param>
        /// <returns></returns>
        private List<IntPtr> GetWindow(string classNameFilter, string textFilter)
        {
            // Same as the three-filter overload, without the owner check.
            List<IntPtr> result = new List<IntPtr>();
            User32WindowOperWrapper.EnumWindows(
                new User32WindowOperWrapper.EnumWindowsDelegate(
                (IntPtr hWnd, Int32 lParam) =>
                {
                    string className = User32WindowOperWrapper.GetWindowClassName(hWnd);
                    string windowText = User32WindowOperWrapper.GetWindowText(hWnd);

                    if ((className.Contains(classNameFilter))
                        && (windowText.Contains(textFilter)))
                        result.Add(hWnd);
                    return true;
                })
                , 0);
            return result;
        }
        #endregion

        #region 播视频的监控操作

        /// <summary>
        /// 判断窗口是否是全屏化的窗口
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        private Boolean JudgeWindowIsFullScreen(IntPtr hwnd)
        {
            // Adds 100 pixels of slack to both dimensions, then compares width with the larger
            // screen side and height with the smaller. On a 1920x1080 screen, a 1820x980 window
            // becomes 1920x1080 and counts as fullscreen, while an 1800x980 window gives 1900 and
            // does not.
            User32WindowOperWrapper.WindowRectArea rectArea;//窗口的区域大小
            User32WindowOperWrapper.GetWindowRect(hwnd, out rectArea);

            int windowWidth = (rectArea.Right - rectArea.Left) + 100;
            int windowHeight = rectArea.Bottom - rectArea.Top;
            windowHeight += 100;

            double screenWidth = User32WindowOperWrapper.GetSystemMetrics(User32.SystemMetricsType.SM_CXSCREEN);//显示器屏幕的宽
            double screenHeight = User32WindowOperWrapper.GetSystemMetrics(User32.SystemMetricsType.SM_CYSCREEN);//显示器屏幕的高
            double maxVal = Math.Max(screenWidth, screenHeight);
            double minVal = Math.Min(screenWidth, screenHeight);
            if ((windowWidth >= maxVal) && (windowHeight >= minVal))
                return true;
            return false;
        }

        /// <summary>
        /// 启动镜像监控定时器
        /// </summary>
        private void StartMonitorTimer()
        {
            // Any existing timer is unsubscribed before it is replaced, so it cannot call back
            // into this object. Both flags are reset, so the first tick with no matching window
            // runs the absence branch.
            if (null != mirrorMonitorTimer)
            {
                mirrorMonitorTimer.Elapsed -= MirrorMonitorTimer_Elapsed;
                mirrorMonitorTimer.Stop();
                mirrorMonitorTimer = null;
            }
            isProcessStartupPlayVideo = false;
            isProcessStopPlayVideo = false;
            mirrorMonitorTimer = new SingleThreadTimer() { Interval = 1000 };
            mirrorMonitorTimer.Elapsed += MirrorMonitorTimer_Elapsed;
            mirrorMonitorTimer.Start();
        }

        /// <summary>
        /// 停止镜像监控定时器
        /// </summary>
        private void StopMonitorTimer()
        {
            if (null != mirrorMonitorTimer)
            {
                mirrorMonitorTimer.Elapsed -= MirrorMonitorTimer_Elapsed;
                mirrorMonitorTimer.Stop();
                mirrorMonitorTimer = null;
            }
        }

        /// <summary>
        /// 镜像监控定时器超时回调
        /// </summary>
        private void MirrorMonitorTimer_Elapsed()
        {
            // Runs once per 1000 ms tick. Only one branch can run per tick, chosen by whether the
            // window exists and by the matching flag.
            bool isExistVLCWindow = (IntPtr.Zero != GetVlcWindow());

            //当【Vlc窗口被创建，同时没有被处理过则进行处理】
            if (isExistVLCWindow && (false == isProcessStartupPlayVideo))
            {
                IntPtr airplayMainHwnd = GetAirplayMainWindow();
                if (IntPtr.Zero != airplayMainHwnd)
                {
                    User32WindowOperWrapper.SendMessage(airplayMainHwnd, WindowMessageDescriptor.WM_SYSCOMMAND, 0xF120, 0);//还原窗口

                    //将Airplayer的主窗体设置为获得焦点的顶层窗口
                    User32WindowOperWrapper.SetForegroundWindow(airplayMainHwnd);
                }
                isProcessStartupPlayVideo = true;
                isProcessStopPlayVideo = false;
            }
            //当【Vlc窗口没被创建，同时没有被处理过则进行处理】
            else if ((false == isExistVLCWindow) && (false == isProcessStopPlayVideo))
            {
                // The 30 s budget is shared by both waits below, measured from one start time, so
                // a slow mirror window leaves less time for the toolbar. These waits run on the
                // timer's thread.
                int maxWaitTime = 30 * 1000;

                int startTime = Environment.TickCount;

                IntPtr airplayMainHwnd = GetAirplayMainWindow();
                if (IntPtr.Zero != airplayMainHwnd)
                {
                    User32WindowOperWrapper.SendMessage(airplayMainHwnd, WindowMessageDescriptor.WM_SYSCOMMAND, 0xF020, 0);//主窗口最小化
                }
                IntPtr mirrorHwnd = IntPtr.Zero;
                while ((IntPtr.Zero == mirrorHwnd)
                    && ((Environment.TickCount - startTime) <= maxWaitTime))
                {
                    mirrorHwnd = GetMirrorWindow();
                    Thread.Sleep(3);
                }

                if (mirrorHwnd != IntPtr.Zero)
                    User32WindowOperWrapper.SetForegroundWindow(mirrorHwnd);//获取焦点

                IntPtr mirrorToolbarHwnd = IntPtr.Zero;
                while ((IntPtr.Zero == mirrorToolbarHwnd)
                    && ((Environment.TickCount - startTime) <= maxWaitTime))
                {
                    mirrorToolbarHwnd = GetMirrorToolbarWindow();
                    Thread.Sleep(3);
                }

                if (mirrorToolbarHwnd != IntPtr.Zero)
                {
                    //镜像窗口已经是全屏时不再发送全屏命令
                    if (false == JudgeWindowIsFullScreen(mirrorHwnd))
                        User32WindowOperWrapper.SendMessage(mirrorToolbarHwnd, WindowMessageDescriptor.WM_COMMAND, SC_FULLSCREEN, 0);

                    User32WindowOperWrapper.SendMessage(mirrorToolbarHwnd, WindowMessageDescriptor.WM_COMMAND, SC_SETTOP, 0);//在桌面最前端显示
                }

                // Set even if neither window appeared within the budget, so this branch is not
                // retried until the window has appeared and gone again.
                isProcessStopPlayVideo = true;
                isProcessStartupPlayVideo = false;
            }
        }
        #endregion
    }
}
