/*
 * Counts down by one on each tick of a SingleThreadTimer whose Interval is 1000, and raises
 * TimeDried once when the count reaches zero. Start and Stop only drive the timer.
 * ResetInitialValue refills the count under the same lock the tick uses, which arms the event
 * again.
 */
using System;
using TELNERIO.Toolkit.Timer;

namespace TELNERIO.Toolkit.Counter
{
    /// <summary>
    /// 沙漏：从初始秒数倒计时，漏完时触发一次TimeDried，直到ResetInitialValue重新开始计时
    /// </summary>
    public class Hourglass
    {
        private readonly int initialValue;
        private int remainingValue;
        private readonly object lockObj = new object();
        private SingleThreadTimer timer = new SingleThreadTimer() { Interval = 1000 };

        /// <param name="initialValue">倒计时秒数</param>
        public Hourglass(int initialValue)
        {
            this.initialValue = initialValue;
            this.remainingValue = initialValue;
            timer.Elapsed += Timer_Elapsed;
        }

        public event Action TimeDried;

        public void Start()
        {
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        /// <summary>
        /// 重新装满沙漏
        /// </summary>
        public void ResetInitialValue()
        {
            lock (lockObj)
            {
                remainingValue = initialValue;
            }
        }

        private void Timer_Elapsed()
        {
            lock (lockObj)
            {
                // A tick at zero does nothing, so the event fires only on the step from 1 to 0.
                // For example, with an initial value of 3 it fires on the third tick and then
                // stays silent until a reset. An initial value of 0 or less never fires.
                if (remainingValue <= 0 || --remainingValue > 0)
                    return;
            }
            // The delegate is copied first, so a handler removed between the null check and the
            // call cannot make the call fail; handlers run outside the lock.
            Action handle = TimeDried;
            if (handle != null)
                handle();
        }
    }
}
