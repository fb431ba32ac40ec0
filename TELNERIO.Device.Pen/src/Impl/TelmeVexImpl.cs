/*
 * Adapts the telmevexController singleton to IPen. The constructor loads the single board config,
 * initializes the controller, subscribes to device changes and the point callback, and then tries
 * to open the first available device. DataReportEvt turns each raw sample into a PenPointModel
 * event. It drops samples for 300 ms after any connect attempt or device change and treats any
 * accepted sample as proof of connection. On pen lift it emits one end marker followed by
 * zero-force hover points. The points it builds set no page or pen id, so PageId stays 0.
 */
using System;
using System.Collections.Generic;
using DraneNia;
using TELNERIO.Device.Pen.Common;

namespace TELNERIO.Device.Pen.Impl
{
    public class TelmeVexImpl : IPen
    {
        //初始化连接时使用的设备类型
        private const eDeviceType DefaultDeviceType = (eDeviceType)9;

        bool IPen.SupportSwitchPage => false;

        public bool IsConnceted
        {
            get
            {
                return _isConnected;
            }
        }

        private bool _isConnected;

        public List<PenConfig> ConfigList
        {
            get
            {
                return _configList;
            }
        }

        private List<PenConfig> _configList;

        public List<string> PenIdList
        {
            get
            {
                return _penIdList;
            }
        }

        private List<string> _penIdList;

        public PenConfig CurrentConfig
        {
            get
            {
                return _currentConfig;
            }
        }
        private PenConfig _currentConfig;

        public PenType PenType
        {
            get
            {
                return PenType.罗博;
            }
        }

        public event Action PasswordRequired;
        public event Action<IPen> Connected;
        public event Action<IPen> Disconnected;
        public event Action<bool, int> PowerChanged;
        public event Action<PenPointModel> NewPenPoint;

        public event Action<ECommandType> NewCommand;

        //最近一次连接或设备变化的时间
        private long ticks;

        /// <summary>
        /// Starts false, so the first zero-pressure sample after construction also emits an end
        /// marker.
        /// </summary>
        private bool previousIsEnd;

        //设置笔压级别
        private int _maxForce = 500;

		public TelmeVexImpl()
		{
			this._configList = RobotConfig.GetConfigList();
			this._penIdList = new System.Collections.Generic.List<string>();
			this._currentConfig = this._configList[0];
			telmevexController.GetInstance()._ConnectInitialize(DefaultDeviceType, IntPtr.Zero);
			telmevexController.GetInstance().deviceChangeEvt += new telmevexController.DeviceChange(this.OnDeviceChange);
			telmevexController.returnPointData d = new telmevexController.returnPointData(this.DataReportEvt);
			telmevexController.GetInstance().initDeletgate(ref d);
			// Handlers are attached before the device is opened, so changes and samples during
			// opening already reach this object; PenManager subscribes only after the constructor
			// returns and checks IsConnceted to catch a connect raised here.
			this.InitDevice();
		}

		private void InitDevice()
		{
			if (telmevexController.GetInstance()._GetDeviceCount() <= 0)
			{
				return;
			}
			ushort pid = 0;
			ushort vid = 0;
			string deviceName = string.Empty;
			eDeviceType deviceType = default(eDeviceType);
			// Only device index 0 is opened, and its reported device type replaces the default
			// used at construction.
			if (telmevexController.GetInstance()._GetAvailableDevice(0, ref pid, ref vid, ref deviceName, ref deviceType))
			{
				// Set before opening so that DataReportEvt's 300 ms discard window starts at this
				// connect attempt.
				this.ticks = DateTime.Now.Ticks;
				telmevexController.GetInstance()._ConnectInitialize(deviceType, IntPtr.Zero);
				// A non-zero return is treated as failure to open.
				if (telmevexController.GetInstance()._ConnectOpen() != 0)
				{
					this._isConnected = false;
					this.Disconnected?.Invoke(this);
					Log.Error(string.Format("设备打开失败,id:{0}", pid));
					return;
				}
				this._isConnected = true;
				this._penIdList.Add(pid.ToString());
				this.Connected?.Invoke(this);
				Log.Info(string.Format("设备已连接，id:{0}", pid));
			}
		}

		private void OnDeviceChange(bool bStatus, ushort uPid)
		{
			this.ticks = DateTime.Now.Ticks;
			if (bStatus)// 连笔
			{
				this.InitDevice();
				return;
			}
			// A removal clears the connected flag whatever id was removed, and drops one
			// occurrence of that id from the list.
			this._isConnected = false;
			this._penIdList.Remove(uPid.ToString());
			this.Disconnected?.Invoke(this);
			Console.WriteLine(string.Format("设备已断开,id:{0}", uPid));
		}

		public void Dispose()
		{
			telmevexController.GetInstance()._ConnectDispose();
		}

        private void DataReportEvt(byte bIndex, byte bPenStatus, short bx, short by, short bPress)
		{
			Console.WriteLine(string.Format("x:{0}, y:{1}", bx, by));
			//连接后300毫秒内的点位丢弃
			if ((DateTime.Now.Ticks - this.ticks) / 10000 < 300)
			{
				return;
			}
			// A sample that arrives while marked disconnected marks the pen connected and raises
			// Connected.
			if (!this._isConnected)
			{
				this._isConnected = true;
				this.Connected?.Invoke(this);
			}
			if (bPress == 0)
			{
				//笔尖离开平面时补发一个结束点
				if (!this.previousIsEnd)
				{
					this.previousIsEnd = true;
					this.NewPenPoint?.Invoke(new PenPointModel
					{
						X = -1,
						Y = -1,
						Force = -1,
						IsEnd = true
					});
				}
				// Hover samples are still passed on with Force 0, so PenManager's mouse mode moves
				// the cursor without pressing.
				this.NewPenPoint?.Invoke(new PenPointModel
				{
					X = bx,
					Y = by,
					Force = 0,
					IsEnd = false
				});
			}
			else
			{
				this.previousIsEnd = false;
				// Pressure is divided by _maxForce, so a reading of 250 gives 0.5 and 500 gives
				// 1.0; higher readings are not clamped.
				this.NewPenPoint?.Invoke(new PenPointModel
				{
					X = bx,
					Y = by,
					Force = (double)bPress / (double)this._maxForce,
					IsEnd = false
				});
			}
		}

        public void VerifyPassword(string pwd, Action<bool> resultFun)
        {
        }

        public void SetPenLedColorFun(uint color)
        {
        }
    }
}
