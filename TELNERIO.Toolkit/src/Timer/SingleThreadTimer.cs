using System;
using System.Threading;

namespace TELNERIO.Toolkit.Timer
{
    /// <summary>
    /// 在单个后台线程上按间隔依次触发Elapsed的定时器；一次触发结束后才开始下一次等待，可停止后再次启动
    /// </summary>
    public class SingleThreadTimer
    {
        private readonly object lockObj = new object();

        /// <summary>
        /// 当前运行的停止信号，未运行时为null
        /// </summary>
        private ManualResetEvent stopSignal;

        /// <summary>
        /// 触发间隔（毫秒）
        /// </summary>
        public uint Interval { get; set; } = 100;

        public event Action Elapsed;

        public void Start()
        {
            lock (lockObj)
            {
                if (stopSignal != null)
                    return;
                // Each run gets its own signal, so a Start right after Stop creates a new thread
                // while the old one finishes on its own signal.
                ManualResetEvent signal = stopSignal = new ManualResetEvent(false);
                new Thread(() => Run(signal)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// 停止触发；不等待正在执行的Elapsed结束
        /// </summary>
        public void Stop()
        {
            lock (lockObj)
            {
                if (stopSignal == null)
                    return;
                stopSignal.Set();
                // Clearing the field lets Start run again at once. The old thread still holds its
                // signal and exits at its next wait.
                stopSignal = null;
            }
        }

        private void Run(ManualResetEvent signal)
        {
            // Interval is read on every wait, so a change applies from the next wait. Values above
            // int.MaxValue are clamped, and 0 makes it fire without pause.
            while (!signal.WaitOne((int)Math.Min(Interval, int.MaxValue)))
            {
                // Elapsed is copied first, so a handler removed on another thread between the
                // check and the call cannot make it null.
                Action handle = Elapsed;
                if (handle == null)
                    continue;
                // Handler exceptions are swallowed so the thread keeps running. Handlers after the
                // failing one are skipped for that tick.
                try
                {
                    handle();
                }
                catch { }
            }
            signal.Close();
        }
    }
}
