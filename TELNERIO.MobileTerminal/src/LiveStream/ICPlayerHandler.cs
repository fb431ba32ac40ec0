/*
 * Bridges the WPF window and an external ICPlayer process through window messages. The constructor
 * hooks WindowMessageProc into the given HwndSource. The player first posts WM_LIVE_START with its
 * own window handle, which is stored and then used by the Send methods to post commands back with
 * the same message IDs. Other notifications become events: play and pause, fullscreen on and off,
 * and close and screenshot, which arrive inside WM_COPYDATA carrying a UTF-8 file path. Dispose
 * removes the hook.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;
using TELNERIO.Toolkit.Win32Wrapper;

namespace TELNERIO.MobileTerminal.LiveStream
{
    /// <summary>
    /// ICPlayer交互处理器
    /// </summary>
    public class ICPlayerHandler : IDisposable
    {
        /// <summary>
        /// Must stay the same instance, because Dispose removes the hook from it.
        /// </summary>
        private HwndSource hwndSource = null;//用于接收ICPlayer消息的窗口源

        public event Action LiveStarted;
        private void OnLiveStarted()
        {
            // Copying the delegate to a local before the null check keeps an unsubscribe on
            // another thread from nulling it between check and call; the four raisers below do the
            // same.
            Action act = LiveStarted;
            if (null != act)
                act();
        }

        public event Action<Boolean> LiveStatusChanged;
        private void OnLiveStatusChanged(Boolean isPlay)
        {
            Action<Boolean> act = LiveStatusChanged;
            if (null != act)
                act(isPlay);
        }

        public event Action<String> LiveClosed;
        private void OnLiveClosed(string videoFilePath)
        {
            Action<string> act = LiveClosed;
            if (null != act)
                act(videoFilePath);
        }

        public event Action<Boolean> LiveFullscreenNotify;
        private void OnLiveFullscreenNotify(bool isFullScreen)
        {
            Action<bool> act = LiveFullscreenNotify;
            if (null != act)
                act(isFullScreen);
        }

        public event Action<String> LiveScreenShoted;
        private void OnLiveScreenShoted(string imageFilePath)
        {
            Action<string> act = LiveScreenShoted;
            if (null != act)
                act(imageFilePath);
        }

        #region  ICPlayer消息
        /// <summary>
        /// These IDs go both ways: the player posts them as notifications and SendMessage2IcPlayer
        /// posts the same values as commands, so they must match the player's values.
        /// </summary>
        private const Int32 WM_LIVE_START = 0x464;
        private const Int32 WM_LIVE_PLAY = 0x465;
        private const Int32 WM_LIVE_PAUSE = 0x466;
        private const Int32 WM_LIVE_CLOSE = 0x467;
        private const Int32 WM_LIVE_FULLSCREEN = 0x468;
        private const Int32 WM_LIVE_NONFULLSCREEN = 0x469;
        private const Int32 WM_LIVE_SCREENSHOT = 0x46A;

        private const Int32 WM_COPYDATA = 0x4A;

        /// <summary>
        /// Matches the Win32 COPYDATASTRUCT layout: a pointer-sized data field, a 32-bit byte count
        /// and a payload pointer; sequential layout keeps that order for Marshal.PtrToStructure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct CopyDataStruct
        {
            public IntPtr DataReserved;
            public Int32 Length;
            public IntPtr ToCopyDataIntPtr;
        }
        #endregion

        /// <summary>
        /// ICPLayer对应的HWND
        /// </summary>
        private IntPtr icPlayerHwnd = IntPtr.Zero;

        public ICPlayerHandler(HwndSource hwndSource)
        {
            // Hooking at construction means notifications are handled as soon as the player knows
            // this window's handle.
            this.hwndSource = hwndSource;
            this.hwndSource.AddHook(WindowMessageProc);
        }

        public void Dispose()
        {
            hwndSource.RemoveHook(WindowMessageProc);
        }

        /// <summary>
        /// 窗体消息处理
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WindowMessageProc(
            IntPtr hwnd, 
            int msg, 
            IntPtr wParam, 
            IntPtr lParam, 
            ref Boolean handled)
        {
            // Every path returns IntPtr.Zero; handled becomes true only for recognised
            // notifications, so anything else continues to the window's normal processing.
            switch (msg)
            {
                case WM_COPYDATA:
                    {
                        // wParam is read as the player's message ID, and only close and screenshot
                        // are decoded. The length comes from the struct: a 20-byte payload fills a
                        // 20-byte array, which is decoded as UTF-8 text.
                        if ((int)wParam == WM_LIVE_CLOSE || (int)wParam == WM_LIVE_SCREENSHOT)
                        {
                            CopyDataStruct recvStruct = (CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(CopyDataStruct));
                            //将接收到的信息存入data字节数组中
                            var data = new Byte[recvStruct.Length];
                            Marshal.Copy(recvStruct.ToCopyDataIntPtr, data, 0, recvStruct.Length);
                            //将获取的字节数组转换为字符串
                            string recvText = System.Text.Encoding.UTF8.GetString(data, 0, recvStruct.Length);

                            if ((int)wParam == WM_LIVE_SCREENSHOT)
                            {
                                try
                                {
                                    // Subscriber exceptions are swallowed here and in each case
                                    // below so they never escape the window procedure.
                                    OnLiveScreenShoted(recvText);
                                }
                                catch { }
                                handled = true;
                            }
                            else if ((int)wParam == WM_LIVE_CLOSE)
                            {
                                try
                                {
                                    OnLiveClosed(recvText);
                                }
                                catch { }
                                handled = true;
                            }
                        }
                    }
                    break;
                case WM_LIVE_START:
                    {
                        // lParam is the player's window handle; until it arrives every Send method
                        // returns false.
                        icPlayerHwnd = (IntPtr)lParam;
                        try
                        {
                            OnLiveStarted();
                        }
                        catch { }
                        handled = true;
                    }
                    break;
                case WM_LIVE_PLAY:
                    {
                        try
                        {
                            OnLiveStatusChanged(true);
                        }
                        catch { }
                        handled = true;
                    }
                    break;
                case WM_LIVE_PAUSE:
                    {
                        try
                        {
                            OnLiveStatusChanged(false);
                        }
                        catch { }
                        handled = true;
                    }
                    break;
                case WM_LIVE_FULLSCREEN:
                    {
                        try
                        {
                            OnLiveFullscreenNotify(true);
                        }
                        catch { }
                        handled = true;
                    }
                    break; 
                case WM_LIVE_NONFULLSCREEN:
                    {
                        try
                        {
                            OnLiveFullscreenNotify(false);
                        }
                        catch { }
                        handled = true;
                    }
                    break;
                // A bare WM_LIVE_CLOSE carries no path and is left unhandled; closing is only
                // reported through WM_COPYDATA.
                case WM_LIVE_CLOSE:
                    {
                    }
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        private bool SendMessage2IcPlayer(int messageID)
        {
            // With no handle yet, nothing is posted and false is returned; otherwise the wrapper's
            // PostMessage result is returned, with both parameters zero.
            if (IntPtr.Zero == icPlayerHwnd)
                return false;
            return User32WindowOperWrapper.PostMessage(icPlayerHwnd, messageID, 0, 0);
        }

        public bool SendPlayCmdToIcPlayer(bool isPlay)
        {
            // isPlay false selects WM_LIVE_PAUSE (0x466), the same ID the player uses to report a
            // pause.
            int msgID = WM_LIVE_PLAY;
            if (false == isPlay)
                msgID = WM_LIVE_PAUSE;
            return SendMessage2IcPlayer(msgID);
        }

        public bool SendFullscreenCmdToIcPlayer(bool isFullscreen)
        {
            int msgID = WM_LIVE_FULLSCREEN;
            if (false == isFullscreen)
                msgID = WM_LIVE_NONFULLSCREEN;
            return SendMessage2IcPlayer(msgID);
        }

        public bool SendImageShotCmdToIcPlayer()
        {
            return SendMessage2IcPlayer(WM_LIVE_SCREENSHOT);
        }

        public bool SendCloseCmdToIcPlayer()
        {
            return SendMessage2IcPlayer(WM_LIVE_CLOSE);
        }
    }
}
