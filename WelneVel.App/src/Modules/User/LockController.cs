/*
 * Counts wrong password entries and, once the limit is reached, locks for 300 seconds measured
 * from the last error, publishing the remaining time through property change notifications. The
 * count and last error time are saved through CacheHelper under fixed keys and read back when the
 * singleton is built, so Init can resume a lock after a restart. Changing ErrorCount stamps
 * LastErrorTime, which writes it to the cache. _Start polls every 200 ms until the window passes
 * or Stop cancels, then clears the count.
 */
namespace WelneVel.App.Modules.User
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using WelneVel.App.Common;
    using WelneVel.CommonUtils.Logger;

    public class LockController : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Lock length, and also the age after which earlier errors are forgotten.
        /// </summary>
        private const double LockSeconds = 300;

        /// <summary>
        /// Replaced by each _Start; null until the first lock, hence the null check in Stop.
        /// </summary>
        CancellationTokenSource _cts;


        #region 次数限制相关属性

        /// <summary>
        /// 连续输入错误达到此数将被锁定
        /// </summary>
        public int LimitCount { get; private set; } = 6;

        /// <summary>
        /// 上次错误的记录
        /// </summary>
        public DateTime LastErrorTime
        {
            get => _lastErrorTime;
            private set
            {
                if (EqualityComparer<DateTime>.Default.Equals(_lastErrorTime, value))
                    return;
                _lastErrorTime = value;
                OnLastErrorTimeChanged();
                OnPropertyChanged("LastErrorTime");
            }
        }

        void OnLastErrorTimeChanged()
        {
            // Saved so the timestamp can be restored on the next start.
            CacheHelper.Set(Instance.LastErrorTime, "LockController-LastErrorTime");
        }

        /// <summary>
        /// 输入错误次数
        /// </summary>
        public int ErrorCount
        {
            get { return _errorCount; }
            private set
            {
                if (_errorCount == value)
                    return;
                _errorCount = value;
                OnErrorCountChanged();
                OnPropertyChanged("ErrorCount");
            }
        }

        void OnErrorCountChanged()
        {
            // Zero sets LastErrorTime to DateTime.MinValue, so later elapsed checks always exceed
            // 300 seconds.
            if (ErrorCount == 0)
            {
                LastErrorTime = new DateTime();
            }
            else
            {
                LastErrorTime = TimeTool.Now;
            }
            CacheHelper.Set(ErrorCount, "LockController-ErrorCount");
        }

        /// <summary>
        /// 剩余延迟时间
        /// </summary>
        public double DelayOver
        {
            get { return _delayOver; }
            set
            {
                if (_delayOver == value)
                    return;
                _delayOver = value;
                // DelayOverTime and IsLocked are derived from DelayOver, so they are notified here
                // too.
                OnPropertyChanged("DelayOverTime");
                OnPropertyChanged("IsLocked");
                OnPropertyChanged("DelayOver");
            }
        }

        public string DelayOverTime
        {
            // Truncates, e.g. 179.8 shows as "179"; -1 shows as empty.
            get { return DelayOver < 0 ? "" : ((int)DelayOver).ToString(); }
        }

        public bool IsLocked
        {
            // -1 is the unlocked sentinel; 0 still counts as locked.
            get { return DelayOver >= 0; }
        }

        #endregion 次数限制相关属性

        #region Backing Fields while reading from Cache for Properties

        private DateTime _lastErrorTime = CacheHelper.Get<DateTime>("LockController-LastErrorTime");
        private int _errorCount = CacheHelper.Get<int>("LockController-ErrorCount");
        /// <summary>
        /// Starts at -1 so nothing appears locked until _Start runs.
        /// </summary>
        private double _delayOver = -1;

        #endregion


        #region 单例

        private LockController()
        {

        }

        /// <summary>
        /// 当前示例
        /// </summary>
        public static LockController Instance = new LockController();


        async void _init()
        {
            Log.Info("LockController 初始化");
            if (!TimeTool.IsRemoteTime)
            {
                Log.Info("非服务器时间，将等待不超过1秒");
                // Waits up to 10 × 100 ms for server time so elapsed checks use the server clock
                // when it arrives in time.
                for (int i = 0; i < 10 && !TimeTool.IsRemoteTime; i++)
                {
                    await Task.Delay(100);
                }
                Log.Info(TimeTool.IsRemoteTime ? "使用服务器时间" : "使用本地时间");
            }
            // E.g. last error 400 s ago clears the count; 120 s ago with 6 errors resumes the lock
            // with about 180 s left.
            if ((TimeTool.Now.Subtract(LastErrorTime)).TotalSeconds > LockSeconds)
            {
                ClearErrorCount();
            }
            else if (ErrorCount >= 6)
            {
                _Start();
            }
        }

        async void _Start()
        {
            Log.Info("开始锁定客户端");
            _cts = new CancellationTokenSource();
            while (!_cts.IsCancellationRequested && (TimeTool.Now.Subtract(LastErrorTime)).TotalSeconds <= LockSeconds)
            {
                // E.g. 120.5 s elapsed gives DelayOver 179.5.
                DelayOver = LockSeconds - (TimeTool.Now.Subtract(LastErrorTime)).TotalSeconds;

                await Task.Delay(200);
            }
            DelayOver = -1;
            // Runs after expiry and after Stop alike, so cancelling also resets the count.
            ClearErrorCount();
        }

        void _AddErrorCount()
        {
            // At the limit further errors are ignored, so LastErrorTime is not refreshed and the
            // lock is not extended.
            if (Instance.ErrorCount >= LimitCount)
            {
                Log.Warning($"次数已达限制 {LimitCount} 次");
                return;
            }
            // Errors older than the window are discarded before this one is counted.
            if ((TimeTool.Now.Subtract(LastErrorTime)).TotalSeconds > LockSeconds)
            {
                ClearErrorCount();
            }

            // The increment also stamps LastErrorTime with the current time.
            ErrorCount++;

            Log.Info($"第 {ErrorCount} 次输入错误密码");

            // Only the error that reaches LimitCount starts the lock.
            if (ErrorCount < LimitCount)
                return;

            _Start();
        }

        /// <summary>
        /// 增加一次错误计数
        /// </summary>
        public static void AddErrorCount()
        {
            Instance._AddErrorCount();
        }

        /// <summary>
        /// 清除错误计数和延迟禁止登录
        /// </summary>
        public static void ClearErrorCount()
        {
            // Setting zero also resets LastErrorTime and writes both values to the cache.
            Instance.ErrorCount = 0;
        }

        public static void Init()
        {
            Instance._init();
        }

        public static void Stop()
        {
            // The loop notices this only after its current 200 ms delay, then clears the count.
            Instance._cts?.Cancel();
        }
        #endregion

        /// <inheritdoc />
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so an unsubscribe between the check and the call cannot leave it
            // null.
            var h = this.PropertyChanged;
            if (h != null)
                h(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
