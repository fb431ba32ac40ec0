/*
 * Launches the ICPlayer executable and stops it again, owning an ICPlayerHandler on the same
 * window so the player's notifications reach it. StartupIcPlayer passes a port, that window's
 * handle and the save directory on the command line. StopIcPlayer posts a close command, waits,
 * and kills any ICPlayer process left after the timeout.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using TELNERIO.Toolkit.Net;

namespace TELNERIO.MobileTerminal.LiveStream
{
    /// <summary>
    /// 使用ICPlayer播推流处理器
    /// </summary>
    public class LiveWithIcPlayer : IDisposable
    {
        public ICPlayerHandler ICPlayerHandler { get; private set; }
        public int LivePort { get; private set; }

        private IntPtr hwndRecvIcPlayerMessage = IntPtr.Zero;

        public LiveWithIcPlayer(HwndSource hwndSource)
        {
            this.ICPlayerHandler = new ICPlayerHandler(hwndSource);
            // The same window the handler hooks; its handle goes on the player's command line as
            // the target for notifications.
            hwndRecvIcPlayerMessage = hwndSource.Handle;
        }

        public void Dispose()
        {
            this.ICPlayerHandler.Dispose();
            this.ICPlayerHandler = null;
        }

        /// <summary>
        /// 启动ICPlayer
        /// </summary>
        /// <param name="icPlayerFilePath"></param>
        /// <param name="toSaveVideoDirectory"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public Boolean StartupIcPlayer(string icPlayerFilePath, string toSaveVideoDirectory, ref string errorMsg)
        {
            // 8886 is used only when PortHelper finds no free port.
            LivePort = 8886;
            UInt16 tmpPort = 0;
            if(PortHelper.TryGetAvailableTcpPort(ref tmpPort))
            {
                LivePort = tmpPort;
            }

            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.FileName = icPlayerFilePath;
                processInfo.UseShellExecute = false;
                //"muteon" 设置静音(或者muteoff)
                //parameter2 3 sends direct to HWND
                processInfo.Arguments = "tcp://localhost:" + LivePort +
                    " muteon " + hwndRecvIcPlayerMessage.ToString()
                    + " " + Convert.ToBase64String(Encoding.UTF8.GetBytes(toSaveVideoDirectory));
                Process.Start(processInfo);
                return true;
            }
            catch(Exception ex)
            {
                errorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// 停止直播推流
        /// </summary>
        public void StopIcPlayer(UInt32 timeout)
        {
            //优先停止播放进程Icplayer
            this.ICPlayerHandler.SendCloseCmdToIcPlayer();

            // isStoped stays true only when the timeout expires while a process named ICPlayer
            // still exists; if the process disappears first it becomes false and nothing is
            // killed.
            bool isStoped = true;
            // Unsigned subtraction survives a TickCount wrap: start 4294967000 and now 200 give
            // 496 ms elapsed.
            UInt32 startTime = (UInt32)Environment.TickCount;
            while (true)
            {
                if (((UInt32)Environment.TickCount - startTime) > timeout)
                    break;
                Process[] processArr = Process.GetProcessesByName("ICPlayer");
                if ((null == processArr) || (processArr.Count() <= 0))
                {
                    isStoped = false;
                    break;
                }
                Thread.Sleep(100);
            }

            if(isStoped)
            {
                Process[] processArr = Process.GetProcessesByName("ICPlayer");
                if (null != processArr)
                {
                    foreach (Process process in processArr)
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
    }
}
