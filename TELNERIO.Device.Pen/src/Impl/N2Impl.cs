/*
 * Connects a native pen driver to the IPen interface. N2Config provides fixed page layouts, and
 * N2Impl registers callbacks with a native library, then turns connect, disconnect, power,
 * password and coordinate notifications into IPen events. Each coordinate is matched to the
 * PenConfig whose NoteId and inclusive page range contain it, and is raised through NewPenPoint
 * with force scaled to a fraction. A pen-up, or in hover mode a light touch, raises an end-marker
 * point with IsEnd set. Password checks are asynchronous: VerifyPassword sends the code, and a
 * later connect or password-request notification answers the stored callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace TELNERIO.Device.Pen.Impl
{
    public class N2Config
    {
        /// <summary>
        /// Builds a new list of four layouts on every call. Order matters, because OnNewCoordinate
        /// takes the first layout whose NoteId matches and whose inclusive StartPageId..EndPageId
        /// range holds the point's page.
        /// </summary>
        public static List<PenConfig> GetConfigList()
        {
            List<PenConfig> configList = new List<PenConfig>();

            // Layout for note 552. It has a function strip from y 0 with height 746, and a valid
            // writing area starting at y 747 whose height 4913 brings it to 747 + 4913 = 5660, the
            // book height. Every top-row button passes 262 + 100 = 362 as its fifth argument. Only
            // the Archive entry carries 551 and a single page id.
            PenConfig penConfig = new PenConfig()
            {
                BookWidth = 7900,
                BookHeight = 5660,
                ButtonAreaList = new List<ButtonAreaModel>{
                    new ButtonAreaModel(552, 846549536, 13544792356, 675, 262 + 100, 247, 247, ECommandType.Start),
                    new ButtonAreaModel(552, 846549536, 13544792356, 1136, 262 + 100, 247, 247, ECommandType.Pause),
                    new ButtonAreaModel(552, 846549536, 13544792356, 1540, 262 + 100, 247, 247, ECommandType.Save),
                    new ButtonAreaModel(552, 846549536, 13544792356, 2240, 262 + 100, 247, 247, ECommandType.ZoomIn),
                    new ButtonAreaModel(552, 846549536, 13544792356, 2680, 262 + 100, 247, 247, ECommandType.ZoomOut),
                    new ButtonAreaModel(552, 846549536, 13544792356, 3100, 262 + 100, 247, 247, ECommandType.ActualSize),
                    new ButtonAreaModel(552, 846549536, 13544792356, 4190, 262 + 100, 170, 240, ECommandType.Blue),
                    new ButtonAreaModel(552, 846549536, 13544792356, 4358, 262 + 100, 170, 240, ECommandType.Red),
                    new ButtonAreaModel(552, 846549536, 13544792356, 4538, 262 + 100, 170, 240, ECommandType.Black),
                    new ButtonAreaModel(552, 846549536, 13544792356, 4901, 262 + 100, 170, 240, ECommandType.Thin),
                    new ButtonAreaModel(552, 846549536, 13544792356, 5088, 262 + 100, 170, 240, ECommandType.Middle),
                    new ButtonAreaModel(552, 846549536, 13544792356, 5261, 262 + 100, 170, 240, ECommandType.Thick),
                    new ButtonAreaModel(552, 846549536, 13544792356, 6243, 262 + 100, 247, 247, ECommandType.ScreenBroadcast),
                    new ButtonAreaModel(552, 846549536, 13544792356, 6678, 262 + 100, 247, 247, ECommandType.PagePush),
                    new ButtonAreaModel(552, 846549536, 13544792356, 7105, 262 + 100, 247, 247, ECommandType.PublishHomework),

                    new ButtonAreaModel(551, 13544789265, 13544789265, 4150, 2110, 950, 320, ECommandType.Archive),
                },
                NoteId = 552,
                StartPageId = 846549536,
                EndPageId = 13544792356,
                FunctionX = 0,
                FunctionY = 0,
                FunctionWidth = 7900,
                FunctionHeight = 746,
                ValidX = 0,
                ValidY = 747,
                ValidWidth = 7900,
                ValidHeight = 4913
            };
            configList.Add(penConfig);

            // Single-page layout for page 840041045 under note 0, made only of button areas. Book
            // size and valid area are not set, so they keep whatever PenConfig starts them at.
            penConfig = new PenConfig()
            {
                ButtonAreaList = new List<ButtonAreaModel>{
                    new ButtonAreaModel(0, 840041045, 840041045, 2613, 1200, 280, 280, ECommandType.Start),
                    new ButtonAreaModel(0, 840041045, 840041045, 3029, 1000 + 200, 280, 280, ECommandType.Save),
                    new ButtonAreaModel(0, 840041045, 840041045, 3445, 1000 + 200, 330, 300, ECommandType.Thin),
                    new ButtonAreaModel(0, 840041045, 840041045, 3783, 1000 + 200, 330, 300, ECommandType.Middle),
                    new ButtonAreaModel(0, 840041045, 840041045, 4172, 1000 + 200, 330, 300, ECommandType.Thick),
                    new ButtonAreaModel(0, 840041045, 840041045, 4630, 1000 + 200, 300, 300, ECommandType.Rotate),
                    new ButtonAreaModel(0, 840041045, 840041045, 5047, 1000 + 200, 300, 300, ECommandType.Erase),
                    new ButtonAreaModel(0, 840041045, 840041045, 5459, 1000 + 200, 330, 300, ECommandType.PPTPrevious),
                    new ButtonAreaModel(0, 840041045, 840041045, 5800, 1000 + 200, 330, 300, ECommandType.PPTNext),


                    new ButtonAreaModel(0, 840041045, 840041045, 2618, 1670, 330, 300, ECommandType.Pen),
                    new ButtonAreaModel(0, 840041045, 840041045, 2980, 1670, 200, 220, ECommandType.Color_000000),
                    new ButtonAreaModel(0, 840041045, 840041045, 3221, 1670, 200, 220, ECommandType.Color_F93610),
                    new ButtonAreaModel(0, 840041045, 840041045, 3456, 1670, 200, 220, ECommandType.Color_3C6BF0),
                    new ButtonAreaModel(0, 840041045, 840041045, 3691, 1670, 200, 220, ECommandType.Color_FF2084),
                    new ButtonAreaModel(0, 840041045, 840041045, 3926, 1670, 200, 220, ECommandType.Color_FBCB26),
                    new ButtonAreaModel(0, 840041045, 840041045, 4160, 1670, 200, 220, ECommandType.Color_BDBDBD),
                    new ButtonAreaModel(0, 840041045, 840041045, 4387, 1670, 200, 220, ECommandType.Color_27E0C8),
                    new ButtonAreaModel(0, 840041045, 840041045, 4634, 1670, 250, 220, ECommandType.Color_9C3FCD),

                    new ButtonAreaModel(0, 840041045, 840041045, 5421, 1670, 200, 220, ECommandType.Bg_000000),
                    new ButtonAreaModel(0, 840041045, 840041045, 5651, 1670, 200, 220, ECommandType.Bg_FFFFFF),
                    new ButtonAreaModel(0, 840041045, 840041045, 5862, 1670, 230, 220, ECommandType.Bg_00FF00),
                },
                NoteId = 0,
                StartPageId = 840041045,
                EndPageId = 840041045
            };
            configList.Add(penConfig);

            // Note 250 over pages 841032960..841032990, 31 pages counting both ends. Its valid
            // width of 11300 is twice the book width of 5650.
            penConfig = new PenConfig()
            {
                BookWidth = 5650,
                BookHeight = 8000,
                NoteId = 250,
                StartPageId = 841032960,
                EndPageId = 841032990,
                ValidX = 0,
                ValidY = 0,
                ValidWidth = 11300,
                ValidHeight = 8000
            };
            configList.Add(penConfig);

            // Covers note 0 from 3281409 to 840041044. The range ends one page before the second
            // layout's page 840041045, so the two note-0 ranges never overlap, and each page
            // resolves to exactly one of them. IsFullBook is set only in this layout.
            penConfig = new PenConfig()
            {
                IsFullBook = true,
                BookWidth = 3800,
                BookHeight = 5600,
                NoteId = 0,
                StartPageId = 3281409,
                EndPageId = 840041044,
                ValidX = 0,
                ValidY = 0,
                ValidWidth = 3800,
                ValidHeight = 5600
            };
            configList.Add(penConfig);
            return configList;
        }
    }

    public class N2Impl : IPen
    {
        /// <summary>
        /// Callback saved by the latest VerifyPassword call that passed the local checks. A connect
        /// answers it with true and then clears it. A password request answers it with false but
        /// leaves it stored.
        /// </summary>
        private Action<bool> _passwordResultFun;

        private bool _isConnected;
        private List<PenConfig> _configList;
        /// <summary>
        /// Ids of connected pens as formatted in OnPenConnected. An id is added on connect, unless
        /// the address formats to 00000000, and removed on disconnect.
        /// </summary>
        private List<string> _penIdList;
        /// <summary>
        /// Layout matched by the last accepted point. It is reused while points stay on the same
        /// note and page range, and stays null until some point matches a layout.
        /// </summary>
        private PenConfig _currentConfig;
        /// <summary>
        /// Pen type from the most recent connect. A value of 0 selects _f110MaxForce as the force
        /// divisor in OnNewCoordinate; any other value selects _f120MaxForce.
        /// </summary>
        private int _n2Type = 0;

        /// <summary>
        /// 请求输入密码回调
        /// </summary>
        /// <param name="tryCount">尝试次数</param>
        public delegate void tagOnPenRequestPassword(int tryCount);

        /// <summary>
        /// 已连接回调函数
        /// </summary>
        /// <param name="nPenAddress">笔地址</param>
        /// <param name="nType">笔类型</param>
        /// <param name="time"></param>
        /// <param name="nPid"></param>
        public delegate void tagOnPenConnected(UInt64 nPenAddress, int nType, UInt64 time, UInt16 nPid);

        /// <summary>
        /// 已断开连接回调函数
        /// </summary>
        /// <param name="nPenAddress">笔地址</param>
        /// <param name="nType">笔类型</param>
        /// <param name="time"></param>
        public delegate void tagOnPenDisconnected(UInt64 nPenAddress, int nType, UInt64 time);

        /// <summary>
        /// 当接收到笔发出的坐标点时，会触发这个回调函数
        /// </summary>
        /// <param name="nPenAddress">笔地址</param>
        /// <param name="type">笔类型</param>
        /// <param name="time">时间</param>
        /// <param name="nPageAddress">pageId</param>
        /// <param name="sectionId">段码</param>
        /// <param name="ownerId">拥有者</param>
        /// <param name="noteId">页本ID</param>
        /// <param name="pageId">页句柄</param>
        /// <param name="x">坐标X(百分之一毫米)</param>
        /// <param name="y">坐标Y(百分之一毫米)</param>
        /// <param name="imgSeqNbr">图章编号</param>
        /// <param name="force">压力值（0~1024）</param>
        public delegate void tagOnNewCoordinate(UInt64 nPenAddress, int type, UInt64 time, UInt64 nPageAddress, UInt32 sectionId, UInt32 ownerId, UInt32 noteId, UInt32 pageId, int x, int y, byte imgSeqNbr, UInt16 force);

        /// <summary>
        /// 页面通知回调
        /// </summary>
        /// <param name="strAddress">笔地址</param>
        /// <param name="ntype"></param>
        /// <param name="time">时间戳</param>
        /// <param name="page">PageID</param>
        public delegate void tagOnNewPage(UInt64 strAddress, int ntype, int time, int page);

        /// <summary>
        /// 笔画回调
        /// </summary>
        /// <param name="penSerial">笔地址</param>
        /// <param name="ntype">没啥用</param>
        /// <param name="time">没啥用</param>
        /// <param name="page">Page地址</param>
        /// <param name="sx">起始坐标X</param>
        /// <param name="sy">起始坐标Y</param>
        /// <param name="ex">结束坐标X</param>
        /// <param name="ey">结束坐标Y</param>
        public delegate void tagOnNewStroke(UInt64 penSerial, int ntype, UInt64 time, UInt64 page, int sx, int sy, int ex, int ey);

        /// <summary>
        /// 笔接触
        /// </summary>
        /// <param name="nPenAddress"></param>
        /// <param name="type"></param>
        /// <param name="time"></param>
        /// <param name="penDownSeqNbr"></param>
        /// <param name="isStreamGenerated"></param>
        public delegate void tagOnPenDown(UInt64 nPenAddress, int type, UInt64 time, byte penDownSeqNbr, bool isStreamGenerated);

        /// <summary>
        /// 笔离开
        /// </summary>
        /// <param name="nPenSerial"></param>
        /// <param name="type"></param>
        /// <param name="time"></param>
        /// <param name="penDownSeqNbr"></param>
        /// <param name="isStreamGenerated"></param>
        public delegate void tagOnPenUp(UInt64 nPenSerial, int type, UInt64 time, byte penDownSeqNbr, bool isStreamGenerated);

        /// <summary>
        /// 电量通知
        /// </summary>
        /// <param name="isCharging">是否在充电</param>
        /// <param name="battery">电量</param>
        public delegate void OnPenPowerNotify(int isCharging, int battery);

        /// <summary>
        /// 已连接回调函数
        /// </summary>
        /// <param name="nPenAddress">笔地址</param>
        /// <param name="nType">笔类型</param>
        /// <param name="time"></param>
        /// <param name="nPid"></param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnPenConnected(tagOnPenConnected call);

        /// <summary>
        /// 电量通知
        /// </summary>
        /// <param name="isCharging">是否在充电</param>
        /// <param name="battery">电量</param>
		[DllImport("PenCOMMCPP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SetOnPenPowerNotify(OnPenPowerNotify call);

        /// <summary>
        /// 获取电量
        /// </summary>
        [DllImport("PenCOMMCPP.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPenPower();

        /// <summary>
        /// 笔请求密码回调
        /// </summary>
        /// <param name="call"></param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnPenRequestPassword(tagOnPenRequestPassword call);

        /// <summary>
        /// 设置密码
        /// </summary>
        /// <param name="password"></param>
        /// <returns>1表示成功发送,
        /// 0表示没有连接笔,
        /// 1040表示 笔处于离线模式,(这通常是由于直接在笔上关闭了蓝牙)
        /// 1081表示 笔压力传感器校正中,在此期间无法写点, 请等待！</returns>
        [DllImport("PenCOMMCPP.dll")]
        public static extern int SetPenPassword(UInt32 password);

        /// <summary>
        /// 设置指示灯颜色
        /// </summary>
        /// <param name="password"></param>
        /// <returns>1表示成功发送,
        /// 0表示没有连接笔,
        /// 1040表示 笔处于离线模式,(这通常是由于直接在笔上关闭了蓝牙)
        /// 1081表示 笔压力传感器校正中,在此期间无法写点, 请等待！</returns>
        [DllImport("PenCOMMCPP.dll")]
        public static extern int SetPenLedColor(UInt32 password);

        /// <summary>
        /// 已断开连接回调函数
        /// </summary>
        /// <param name="nPenAddress">笔地址</param>
        /// <param name="nType">笔类型</param>
        /// <param name="time"></param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnPenDisconnected(tagOnPenDisconnected call);

        /// <summary>
        /// 当接收到笔发出的坐标点时，会触发这个回调函数
        /// </summary>
        /// <param name="nPenAddress">笔地址</param>
        /// <param name="type">笔类型</param>
        /// <param name="time">时间</param>
        /// <param name="nPageAddress">pageId</param>
        /// <param name="sectionId">段码</param>
        /// <param name="ownerId">拥有者</param>
        /// <param name="noteId">页本ID</param>
        /// <param name="pageId">页句柄</param>
        /// <param name="x">坐标X(百分之一毫米)</param>
        /// <param name="y">坐标Y(百分之一毫米)</param>
        /// <param name="imgSeqNbr">图章编号</param>
        /// <param name="force">压力值（0~1024）</param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnNewCoordinate(tagOnNewCoordinate call);

        /// <summary>
        /// 笔接触
        /// </summary>
        /// <param name="nPenAddress"></param>
        /// <param name="type"></param>
        /// <param name="time"></param>
        /// <param name="penDownSeqNbr"></param>
        /// <param name="isStreamGenerated"></param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnPenDown(tagOnPenDown call);

        /// <summary>
        /// 笔离开
        /// </summary>
        /// <param name="nPenSerial"></param>
        /// <param name="type"></param>
        /// <param name="time"></param>
        /// <param name="penDownSeqNbr"></param>
        /// <param name="isStreamGenerated"></param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnPenUp(tagOnPenUp call);

        /// <summary>
        /// 笔画回调
        /// </summary>
        /// <param name="penSerial">笔地址</param>
        /// <param name="ntype">没啥用</param>
        /// <param name="time">没啥用</param>
        /// <param name="page">Page地址</param>
        /// <param name="sx">起始坐标X</param>
        /// <param name="sy">起始坐标Y</param>
        /// <param name="ex">结束坐标X</param>
        /// <param name="ey">结束坐标Y</param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnNewStroke(tagOnNewStroke call);

        /// <summary>
        /// 页面通知回调
        /// </summary>
        /// <param name="strAddress">笔地址</param>
        /// <param name="ntype"></param>
        /// <param name="time">时间戳</param>
        /// <param name="page">PageID</param>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void SetOnNewPage(tagOnNewPage call);

        /// <summary>
        /// 启动Stream!
        /// </summary>
        [DllImport("PenCOMMCPP.dll")]
        public static extern void StartPenCOMMStream();

        /// <summary>
        /// 设置悬停模式
        /// </summary>
        /// <returns>0:表示关闭悬停模式 1:表示启用悬停模式 -1:设置失败</returns>
        [DllImport("PenCOMMCPP.dll")]
        public static extern int SetPenHoverMode(int mode);

        public bool IsConnceted
        {
            get { return _isConnected; }
        }

        public List<PenConfig> ConfigList
        {
            get { return _configList; }
        }

        public PenConfig CurrentConfig
        {
            get
            {
                return _currentConfig;
            }
        }

        public List<string> PenIdList
        {
            get { return _penIdList; }
        }

        /// <summary>
        /// Implemented explicitly, so it can be read only through an IPen reference, not through a
        /// variable typed N2Impl.
        /// </summary>
        bool IPen.SupportSwitchPage
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The delegates are kept in fields so they stay reachable for as long as this object
        /// lives. The native side holds only function pointers to them, and if a delegate were
        /// garbage-collected, its pointer would no longer be valid.
        /// </summary>
        private tagOnPenRequestPassword ptagOnPenRequestPassword;
        private tagOnPenConnected ptagOnPenConnected;
        private tagOnPenDisconnected ptagOnPenDisconnected;
        private tagOnNewCoordinate ptagOnNewCoordinate;
        private tagOnPenDown ptagOnPenDown;
        private tagOnPenUp ptagOnPenUp;
        private OnPenPowerNotify onPenPowerNotify;

        /// <summary>
        /// All delegates, the layout list and the id list are created before any callback is
        /// registered, and the native stream is started last. Creating a second instance registers
        /// that instance's delegates through the same static setters.
        /// </summary>
        public N2Impl()
        {
            ptagOnPenConnected = new tagOnPenConnected(OnPenConnected);
            ptagOnPenRequestPassword = new tagOnPenRequestPassword(OnPenRequestPwd);
            ptagOnPenDisconnected = new tagOnPenDisconnected(OnPenDisonnected);
            ptagOnNewCoordinate = new tagOnNewCoordinate(OnNewCoordinate);
            ptagOnPenDown = new tagOnPenDown(OnPenDown);
            ptagOnPenUp = new tagOnPenUp(OnPenUp);
            onPenPowerNotify=new OnPenPowerNotify(OnPenPowerChangedNotify);
            _configList = N2Config.GetConfigList();
            _penIdList = new List<string>();

            SetOnPenConnected(ptagOnPenConnected);
            SetOnPenPowerNotify(onPenPowerNotify);
            SetOnPenRequestPassword(ptagOnPenRequestPassword);
            SetOnPenDisconnected(ptagOnPenDisconnected);
            SetOnNewCoordinate(ptagOnNewCoordinate);
            SetOnPenDown(ptagOnPenDown);
            SetOnPenUp(ptagOnPenUp);
            StartPenCOMMStream();
        }

        /// <summary>
        /// Force divisors. For example, a raw force of 128 becomes 128/255 ≈ 0.502 when the connect
        /// type is 0, and 128/999 ≈ 0.128 otherwise.
        /// </summary>
        private int _f110MaxForce = 255;
        private int _f120MaxForce = 999;

        private void OnPenConnected(ulong nPenAddress, int nType, UInt64 time, UInt16 nPid)
        {
            // The address is formatted as uppercase hex padded to at least eight digits, so 0x1A2B
            // becomes 00001A2B. Disconnect and coordinate handling use the same format, so the ids
            // match.
            var penId = string.Format("{0,8:X8}", nPenAddress);
            Common.Log.Info("penId:" + penId);

            if (penId.Equals("00000000"))
            {
                Common.Log.Info("获取笔地址为00000000");
            }
            else
            {
                _penIdList.Add(penId);
            }

            // The type of the latest connection decides the force scale for every later point,
            // whichever pen sent it.
            _n2Type = nType;

            _isConnected = true;
            Connected?.Invoke(this);
            // A pending VerifyPassword call gets true only here, once the pen actually connects.
            // It is then cleared so it fires only once.
            if (_passwordResultFun != null)
            {
                _passwordResultFun(true);
                _passwordResultFun = null;
            }
            // Hover mode is requested on every connect. A native result of 0 or 1 sets
            // isHoverMode, and -1 clears it.
            isHoverMode=SetPenHoverMode(1)>=0;
        }

        /// <summary>
        /// 电量变化通知
        /// </summary>
        /// <param name="isCharging"></param>
        /// <param name="battery"></param>
        private void OnPenPowerChangedNotify(int isCharging, int battery)
        {
            // While charging, the level is always reported as 100, whatever value the driver sent.
            if (isCharging == 1)
            {
                battery = 100;
            }
            // Copying the event to a local means the null check and the call use the same handler
            // list, even if handlers change in between.
            Action<bool, int> powerChanged = PowerChanged;
            if (powerChanged != null)
            {
                powerChanged(isCharging == 1, battery);
            }
        }

        /// <summary>
        /// A password request while a verification is pending is treated as a rejection, so the
        /// pending callback gets false. It is not cleared, so a later connect can still report true
        /// to it. PasswordRequired is raised on every request, whether or not one was pending.
        /// </summary>
        private void OnPenRequestPwd(int tryCount)
        {
            if (_passwordResultFun != null)
            {
                _passwordResultFun(false);
            }
            if (PasswordRequired != null)
            {
                PasswordRequired();
            }
        }

        private void OnPenDisonnected(ulong nPenAddress, int nType, UInt64 time)
        {
            // Formats the id the same way as on connect. List.Remove deletes only the first
            // matching entry and does nothing for an id that was never added, such as one from
            // address 0.
            var penId = string.Format("{0,8:X8}", nPenAddress);
            _isConnected = false;
            _penIdList.Remove(penId);
            Disconnected?.Invoke(this);
        }

        private bool isHoverMode;
        private bool isPreviousEnd = false;
        /// <summary>
        /// Set by OnPenDown. Cleared by OnPenUp, or by hover handling when force drops to 3 or
        /// below. Only hover-mode logic in OnNewCoordinate reads it.
        /// </summary>
        private bool isDown=false;

        private void OnNewCoordinate(ulong penAddress, int type, UInt64 time, UInt64 pageId, UInt32 sectionId,
            UInt32 ownerId, UInt32 noteId, UInt32 newPageId, int x, int y, byte imgSeqNbr, UInt16 force)
        {
            // In hover mode the pen also sends points while lifted, so force is forced to 0 when
            // isDown is false. While down, a force of 3 or less counts as lift-off: an end marker
            // is raised, isDown is cleared, and the current point still goes out below with force
            // 0.
            if (isHoverMode)
            {
                if (!isDown)
                {
                    //Hover模式下没按下，必须为0
                    force = 0;
                }
                else
                {
                    if (force <= 3)
                    {
                        force = 0;//激活层阈值
                        if (NewPenPoint != null)
                        {
                            PenPointModel pointEndModel = new PenPointModel()
                            {
                                X = -1,
                                Y = -1,
                                Force = -1,
                                IsEnd = true
                            };
                            NewPenPoint(pointEndModel);
                        }
                        isDown = false;
                    }
                }
            }


            var penId = string.Format("{0,8:X8}", penAddress);
            var strPageId = string.Format("{0,8:X8}", pageId);
            // The layout search runs again only when there is no cached layout, the note differs,
            // or the page falls outside the cached inclusive range. Because this test uses the raw
            // note id, points from note 551 never match the cache and always repeat the search.
            if (_currentConfig == null || _currentConfig.NoteId != noteId
                || (pageId < _currentConfig.StartPageId || pageId > _currentConfig.EndPageId))
            {
                // Note 551 is looked up as 552, and the raised point also carries 552. For
                // example, page 13544789265 on note 551 falls within 846549536..13544792356 and
                // resolves to the first layout.
                if (noteId == 551)
                {
                    noteId++;
                }
                _currentConfig = _configList.FirstOrDefault(penConfig => penConfig.NoteId == noteId
                    && (pageId >= penConfig.StartPageId && pageId <= penConfig.EndPageId));
            }

            // Points that match no layout are dropped without raising anything. Any hover end
            // marker raised above has already been sent.
            if(_currentConfig==null)
            {
                return;
            }

            PenPointModel penPoint;
            Action<PenPointModel> newPenPoint = NewPenPoint;
            if (newPenPoint != null)
            {
                // X and Y are passed on unchanged, in the units the native callback reports. Force
                // is the raw value divided by the divisor chosen through _n2Type. IsEnd is false
                // for every real coordinate.
                penPoint = new PenPointModel()
                {
                    NoteId = noteId,
                    PenId = penId,
                    PageId = pageId,
                    X = (int)x,
                    Y = (int)y,
                    Force = _n2Type == 0 ? ((double)force / (double)_f110MaxForce) : ((double)force / (double)_f120MaxForce),
                    IsEnd = false
                };

                newPenPoint(penPoint);
            }
        }

        /// <summary>
        /// Only sets isDown, which hover handling in OnNewCoordinate depends on to tell a lift-off
        /// from a point sent while the pen is lifted.
        /// </summary>
        private void OnPenDown(UInt64 nPenAddress, int type, UInt64 time, byte penDownSeqNbr, bool isStreamGenerated)
        {
            var penId = string.Format("{0,8:X8}", nPenAddress);
            var tcpMsg = $"N2";

            isDown = true;
        }

        /// <summary>
        /// Raises an end marker whose X, Y and Force are all -1 and which has no pen, page or note
        /// fields set. IsEnd is the only thing that marks it. If hover handling already ended the
        /// stroke at low force, this sends a second marker.
        /// </summary>
        private void OnPenUp(ulong nPenSerial, int type, UInt64 time, byte penDownSeqNbr, bool isStreamGenerated)
        {
            var penId = string.Format("{0,8:X8}", nPenSerial);
            var tcpMsg = $"N2";

            if (NewPenPoint != null)
            {
                PenPointModel pointEndModel = new PenPointModel()
                {
                    X = -1,
                    Y = -1,
                    Force = -1,
                    IsEnd = true
                };
                NewPenPoint(pointEndModel);
            }

            isDown=false;
        }

        /// <summary>
        /// Accepts exactly four characters, each of which must parse as a byte on its own, so only
        /// the digits 0-9 pass. Any other input reports false at once without contacting the pen.
        /// The digits are stored in reverse order and read as a UInt32 by BitConverter. For
        /// example, "1234" gives bytes {4,3,2,1}, which is 0x01020304 on a little-endian machine.
        /// </summary>
        public void VerifyPassword(string pwd, Action<bool> resultFun)
        {
            if (pwd.Length != 4)
            {
                if (resultFun != null)
                {
                    resultFun(false);
                }
                return;
            }
            byte[] wPasswordInByte = new byte[4];

            try
            {
                wPasswordInByte[0] = byte.Parse(pwd.Substring(3, 1));
                wPasswordInByte[1] = byte.Parse(pwd.Substring(2, 1));
                wPasswordInByte[2] = byte.Parse(pwd.Substring(1, 1));
                wPasswordInByte[3] = byte.Parse(pwd.Substring(0, 1));
            }
            catch
            {
                if (resultFun != null)
                {
                    resultFun(false);
                }
                return;
            }

            // The callback is stored before the native call so that a connect or password request
            // arriving during that call can answer it. Only a return of 1 means the password was
            // sent. Any other code reports false at once, but the callback stays stored, so a
            // later connect can still call it with true.
            _passwordResultFun = resultFun;
            if (SetPenPassword(BitConverter.ToUInt32(wPasswordInByte, 0)) != 1)
            {
                if (resultFun != null)
                {
                    resultFun(false);
                }
                return;
            }
        }


        public void SetPenLedColorFun(uint color)
        {
            // Passes the value straight to the native setter and discards the status code it
            // returns.
            SetPenLedColor(color);
        }

        public PenType PenType
        {
            get { return PenType.N2; }
        }

        public event Action PasswordRequired;

        public event Action<IPen> Connected;

        public event Action<IPen> Disconnected;

        public event Action<bool, int> PowerChanged;

        public event Action<PenPointModel> NewPenPoint;

        public event Action<ECommandType> NewCommand;

        public void Dispose()
        {
        }
    }
}
