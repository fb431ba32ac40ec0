/*
 * Listens to keys system-wide through a GlobalHook. F9 pauses or resumes recording, and F10 stops
 * it through the tool window. A Win+D sequence calls App.SetHwnd(0) and fires the global
 * desktop-switch event. The single Instance builds the hook and wires both handlers, but nothing
 * arrives until Register starts the hook, and UnRegister stops it. Recorder actions and the event
 * run through the WPF dispatcher's Invoke.
 */
using System;
using System.Windows;
using WelneVel.App.Modules.Record;

namespace WelneVel.App
{
    public class KeyboardMonitor
    {
        public static KeyboardMonitor Instance = new KeyboardMonitor();
        private GlobalHook hook;

        /// <summary>
        /// 这次按下的键是否是在win D按下之前的
        /// </summary>
        private bool isFirstWinDown = false;

        /// <summary>
        /// Win键按下状态
        /// </summary>
        private bool isWinDown = false;

        /// <summary>
        /// D键按下状态
        /// </summary>
        private bool isDDown = false;

        private long currentTime;

        private KeyboardMonitor()
        {
            hook = new GlobalHook();
            hook.KeyDown += hook_KeyDown;
            hook.KeyUp += hook_KeyUp;
            currentTime = DateTime.Now.Ticks;
        }

        public void SetCallNext(bool isCallNext)
        {
            hook.IsCallNext = isCallNext;
        }

        public void Register()
        {
            hook.Start();
        }

        public void UnRegister()
        {
            hook.Stop();
        }

        private void hook_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            //F9暂停继续录制
            if (e.KeyCode == System.Windows.Forms.Keys.F9)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // F9 in any other state, such as stopped, does nothing.
                    if (RecorderService.Instance.RecordState == RecordState.Recording)
                    {
                        RecorderService.Pause();
                    }
                    else if (RecorderService.Instance.RecordState == RecordState.Paused)
                    {
                        RecorderService.Continue();
                    }
                });
            }
            //F10停止录制
            else if (e.KeyCode == System.Windows.Forms.Keys.F10)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // F10 acts only while recording and while a tool window exists; checking
                    // HasInstance first avoids Instance creating a new window.
                    if (RecorderService.Instance.IsRecording && Singleton<Tools.ToolWindow>.HasInstance)
                    {
                        Singleton<Tools.ToolWindow>.Instance.StopRecordCommand.Execute(null);
                    }
                });
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.LWin || e.KeyCode == System.Windows.Forms.Keys.RWin)
            {
                // isFirstWinDown records whether Win went down while D was up, so pressing D first
                // and then Win leaves it false and does not count as Win+D.
                isWinDown = true;
                if (isDDown)
                {
                    isFirstWinDown = false;
                }
                else
                {
                    isFirstWinDown = true;
                }
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.D)
            {
                isDDown = true;
                // Fires only when Win is held and was pressed while D was up. For example, Win
                // then D fires, while holding D, pressing Win and then pressing D again does not.
                if (isFirstWinDown && isWinDown && isDDown)
                {
                    // SetHwnd runs on the hook's thread, before the dispatcher call.
                    App.SetHwnd(0);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        CommonUtils.GlobalEvent.FireEvent("WinD切换桌面");
                    });
                }
            }
        }

        private void hook_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Key-up only clears the held flags; isFirstWinDown keeps its value until the next Win
            // press sets it again.
            if (e.KeyCode == System.Windows.Forms.Keys.D)
            {
                isDDown = false;
            }
            if (e.KeyCode == System.Windows.Forms.Keys.LWin || e.KeyCode == System.Windows.Forms.Keys.RWin)
            {
                isWinDown = false;
            }
        }
    }
}
