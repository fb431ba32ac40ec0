/*
 * Runs the pen drivers and routes their samples to the application as a process-wide singleton.
 * Init starts a point thread and, optionally, a stroke-saving thread, then creates the N2 and
 * TelmeVex drivers, which both push samples into one ConcurrentQueue. The first driver to report a
 * connection becomes CurrentPen. HandlePenPoint waits for it, drains the queue in small batches,
 * turns presses on button areas into throttled NewCommand events and drops points outside the page
 * range or valid area. Each batch then goes to OnNewPenPoints, which raises NewPenPoints or, with
 * no subscriber, drives the mouse. Close stops both loops.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Ink;
using TELNERIO.Device.Pen.DAL;
using System.Windows;
using TELNERIO.Device.Pen.Impl;
using TELNERIO.Device.Pen.Common;

namespace TELNERIO.Device.Pen
{
    /// <summary>
    /// 笔签管理
    /// </summary>
    public class PenManager
    {
        public static PenManager Instance = new PenManager();

        /// <summary>
        /// 处理笔点位线程
        /// </summary>
        private Thread _penPointThread;

        /// <summary>
        /// 点位保存线程
        /// </summary>
        private Thread _pointSaveThread;
        /// <summary>
        /// Loop condition of both worker threads; Init sets it and Close clears it.
        /// </summary>
        private bool _isRunning;
        private bool _isMouseMode;
        /// <summary>
        /// True between strokes; the first pressed point after it sends MouseDown and clears it,
        /// and an end point sets it again.
        /// </summary>
        private bool _isNewPoint;
        /// <summary>
        /// Written from driver callback threads and read by the point thread, hence the concurrent
        /// queue.
        /// </summary>
        private ConcurrentQueue<PenPointModel> _pointQueue;
        /// <summary>
        /// Exists only when Init ran with saveOfflinePoint; access is guarded by locking the queue
        /// object itself.
        /// </summary>
        private Queue<Stroke> _saveQueue;
        private bool _saveOfflinePoint;
        /// <summary>
        /// Last point that began a new page; SavePenPoint files strokes under its PageId, and each
        /// accepted point is compared with it to detect a page switch.
        /// </summary>
        private PenPointModel _previousPenPoint;
        /// <summary>
        /// Minimum gap in milliseconds between two NewCommand events.
        /// </summary>
        private int _commandInterval = 500;
        /// <summary>
        /// Chooses how DoMouse maps the board: fitted inside the screen with a 25-pixel margin when
        /// true, filling the screen and cropping the overflow when false.
        /// </summary>
        private bool _isScreen = true;

        /// <summary>
        /// Screen position and time of the last pen-down in mouse mode, used to detect a repeated
        /// tap; while the button is down, the position follows the pen.
        /// </summary>
        private Point _previewPoint;
        private long _previewTicks;
        private bool _isMouseDown;

        private IPen _N2Pen;
        private IPen _TelmeVex;
        private IPen _DRATELORPen;

        /// <summary>
        /// 笔点位发生改变时
        /// </summary>
        public event Action<List<PenPointModel>> NewPenPoints;

        /// <summary>
        /// 命令
        /// </summary>
        public event Action<ECommandType> NewCommand;

        /// <summary>
        /// 页发生改变时
        /// </summary>
        public event Action<string, ulong> PageSwitched;

        /// <summary>
        /// 密码验证失败
        /// </summary>
        public event Action PasswordRequired;

        /// <summary>
        /// 已驱动笔已连接
        /// </summary>
        public event Action Connected;

        /// <summary>
        /// 已驱动笔已断开
        /// </summary>
        public event Action Disconnected;

        /// <summary>
        /// 笔电量发生改变
        /// </summary>
        public event Action<bool, int> PowerChanged;

        /// <summary>
        /// 笔类型
        /// </summary>
        public PenType CurrentPenType
        {
            get
            {
                return CurrentPen?.PenType ?? PenType.无;
            }
        }

        /// <summary>
        /// 当前激活的笔
        /// </summary>
        public IPen CurrentPen { get; set; }

        /// <summary>
        /// 已激活笔是否连接
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // False while no pen is current, even if some driver reports a connection.
                return CurrentPen?.IsConnceted ?? false;
            }
        }

        /// <summary>
        /// 多开
        /// </summary>
        public bool IsMultiConnected { get; set; }


        /// <summary>
        /// 当前激活笔的编号
        /// </summary>
        public string CurrentPenId
        {
            get
            {
                // Null when no pen is current or its id list is empty.
                return CurrentPen?.PenIdList?.FirstOrDefault();
            }
        }

        /// <summary>
        /// 是否激活
        /// </summary>
        public static bool IsActived { get; set; }

        /// <summary>
        /// 初始化笔
        /// </summary>
        /// <param name="saveOfflinePoint">是否保存离线点位</param>
        /// <param name="isMouseMode">是否鼠标模式</param>
        public void Init(bool saveOfflinePoint = false, bool isMouseMode = false, bool isScreen = true)
        {
            IsActived = true;
            _isRunning = true;
            _saveOfflinePoint = saveOfflinePoint;
            _isMouseMode = isMouseMode;
            _isScreen = isScreen;
            _isNewPoint = true;
            // The save thread and its queue exist only in this mode, so SaveStroke needs it;
            // locking the null queue otherwise throws.
            if (_saveOfflinePoint)
            {
                _saveQueue = new Queue<Stroke>();
                _pointSaveThread = new Thread(new ThreadStart(SavePenPoint));
                _pointSaveThread.Start();
            }
            // The queue is created before any pen is built, because the TelmeVex constructor can
            // push points and connect at once.
            _pointQueue = new ConcurrentQueue<PenPointModel>();
            _penPointThread = new Thread(new ThreadStart(HandlePenPoint));
            _penPointThread.Start();

            // N2 driver failures (its native PenCOMMCPP.dll missing) are swallowed so that the
            // TelmeVex pen and the rest of start-up still work.
            try
            {
                _N2Pen = new N2Impl();
                _N2Pen.Connected += new Action<IPen>(_Pen_Connected);
                _N2Pen.Disconnected += new Action<IPen>(_Pen_Disconnected);
                // Removing before adding keeps this handler attached at most once.
                _N2Pen.PowerChanged -= new Action<bool, int>(_N2Pen_PowerChanged);
                _N2Pen.PowerChanged += new Action<bool, int>(_N2Pen_PowerChanged);
                _N2Pen.PasswordRequired += new Action(Pen_PasswordRequired);
                // Both drivers feed this same handler, which only enqueues; all filtering happens
                // on the point thread.
                _N2Pen.NewPenPoint += new Action<PenPointModel>(_N2Pen_NewPenPoints);
            }
            catch (Exception)
            {

            }

            // TelmeVex driver failures are swallowed so that the N2 pen still works.
            try
            {
                _TelmeVex = new TelmeVexImpl();

                _TelmeVex.Connected += new Action<IPen>(_Pen_Connected);

                _TelmeVex.Disconnected += new Action<IPen>(_Pen_Disconnected);

                _TelmeVex.NewPenPoint += new Action<PenPointModel>(_N2Pen_NewPenPoints);

                // A device opened inside the constructor raises Connected before these handlers
                // exist, so the connection is applied here directly.
                if (_TelmeVex.IsConnceted)
                {
                    _Pen_Connected(_TelmeVex);
                }
            }
            catch (Exception)
            {

            }
        }

        private void _Pen_Disconnected(IPen pen)
        {
            // Only the current pen's disconnect matters; another connected driver does not take
            // over until it raises Connected again.
            if (pen != CurrentPen)
            {
                return;
            }

            CurrentPen = null;
            // Drops this process's handle to the named mutex taken on connect, together with the
            // multi-instance flag below.
            _mutex?.Dispose();
            IsMultiConnected = false;
            Disconnected?.Invoke();
        }

        private Mutex _mutex;
        private Mutex _dratelorMutex;
        private void _Pen_Connected(IPen pen)
        {
            // First come wins: while the current pen is connected, other pens' connections are
            // ignored.
            if (IsConnected)
            {
                return;
            }

            CurrentPen = pen;
            bool isntNew;
            // The out value is true only when this call created the system-wide mutex with this
            // fixed name, so IsMultiConnected turns true when the name already existed, for
            // example while another process holds it.
            _mutex = new Mutex(true, "54509B79-D91B-45B9-A226-01248C502BFF", out isntNew);
            IsMultiConnected = !isntNew;

            Connected?.Invoke();
        }

        private void _N2Pen_PowerChanged(bool isCharge, int power)
        {
            PowerChanged?.Invoke(isCharge, power);
        }

        /// <summary>
        /// 关闭笔
        /// </summary>
        public void Close()
        {
            // Clearing the flag ends both loops at their next check, including the wait in
            // HandlePenPoint; the threads are not joined.
            _isRunning = false;
            _N2Pen?.Dispose();
            _TelmeVex?.Dispose();
            _DRATELORPen?.Dispose();
        }


        /// <summary>
        /// 重置当前笔点位信息
        /// </summary>
        public void ResetPage()
        {
            // The next accepted point then counts as a page switch, and SavePenPoint holds strokes
            // until it arrives.
            _previousPenPoint = null;
        }

        /// <summary>
        /// 保存笔迹
        /// </summary>
        /// <param name="stroke"></param>
        public void SaveStroke(Stroke stroke)
        {
            // Locks the same object as SavePenPoint, so enqueue and dequeue never interleave.
            lock (_saveQueue)
            {
                _saveQueue.Enqueue(stroke);
            }
        }

        /// <summary>
        /// 获取笔迹
        /// </summary>
        /// <param name="penId"></param>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public StrokeCollection GetStrokes(string penId, ulong pageId)
        {
            return PenDAL.Get(penId, pageId);
        }

        /// <summary>
        /// 清除当前书本笔迹
        /// </summary>
        public void ClearCurrentBookStrokes()
        {
            PenDAL.DeleteByCurrentConfig();
        }

        /// <summary>
        /// 保存笔点位
        /// </summary>
        private void SavePenPoint()
        {
            // Each outer pass polls ten times at 100 ms and takes at most one stroke per poll, so
            // a pass of about 1.1 seconds writes at most ten strokes; null strokes are dropped.
            List<Stroke> strokeList = new List<Stroke>();
            while (_isRunning)
            {
                for (int i = 0; i < 10; i++)
                {
                    lock (_saveQueue)
                    {
                        if (_saveQueue.Count > 0)
                        {
                            Stroke stroke = _saveQueue.Dequeue();
                            if (stroke != null)
                            {
                                strokeList.Add(stroke);
                            }
                        }
                    }
                    // Sleeping outside the lock keeps SaveStroke from waiting through the pause.
                    Thread.Sleep(100);
                }

                if (strokeList.Count > 0)
                {
                    // The batch is filed under the page of the last page-switch point; while no
                    // such point is known, the strokes are kept for a later write.
                    var previousPenPoint = _previousPenPoint;
                    if (previousPenPoint != null)
                    {
                        // Strokes go under the current pen's first id, which is null when no pen
                        // is current.
                        PenDAL.Add(CurrentPenId, previousPenPoint.PageId, strokeList);
                        strokeList.Clear();
                    }
                }


                Thread.Sleep(100);
            }
        }

        private void OnNewPenPoints(List<PenPointModel> penPointList)
        {
            // IsActived is a static gate set by Init; batches are dropped while it is false.
            if (!IsActived)
            {
                return;
            }
            if (penPointList.Count == 0)
            {
                return;
            }
            // Subscribers take priority: when any NewPenPoints handler is attached, mouse mode is
            // skipped for this batch.
            if (NewPenPoints != null)
            {
                NewPenPoints.Invoke(penPointList);
                return;
            }
            if (_isMouseMode)
            {
                DoMouse(penPointList);
            }
        }


        /// <summary>
        /// 模拟鼠标事件，如单机，双击
        /// </summary>
        public event Action MouseDoubleClick;

        /// <summary>
        /// 执行鼠标的模拟操作
        /// </summary>
        /// <param name="penPointList"></param>
        private void DoMouse(List<PenPointModel> penPointList)
        {
            // For the TelmeVex driver outside screen mode, the mapped area is shrunk by 500 on the
            // left and right and by 250 on the top and bottom.
            var baseValidWidth = 0; //根据笔设备的不同，start和length在鼠标模式有所不同
            var baseValidHeight = 0;
            var baseValidX = 0;
            var baseValidY = 0;

            // The mapping below scales one axis of the chosen area to the screen and centres the
            // other axis with an offset.
            var currentConfig = CurrentPen.CurrentConfig;
            if (CurrentPen.PenType == PenType.罗博)
            {
                if (_isScreen)
                {
                    baseValidWidth = currentConfig.ValidWidth;
                    baseValidHeight = currentConfig.ValidHeight;
                    baseValidX = currentConfig.ValidX;
                    baseValidY = currentConfig.ValidY;
                }
                else
                {
                    baseValidWidth = currentConfig.ValidWidth - 1000;
                    baseValidHeight = currentConfig.ValidHeight - 500;
                    baseValidX = currentConfig.ValidX + 500;
                    baseValidY = currentConfig.ValidY + 250;
                }
            }
            else
            {
                baseValidWidth = currentConfig.ValidWidth;
                baseValidHeight = currentConfig.ValidHeight;
                baseValidX = currentConfig.ValidX;
                baseValidY = currentConfig.ValidY;
            }

            foreach (var penPoint in penPointList)
            {
                if (!penPoint.IsEnd)
                {
                    double screenWidth = SystemParameters.PrimaryScreenWidth - (_isScreen ? 50 : 0);
                    double screenHeight = SystemParameters.PrimaryScreenHeight - (_isScreen ? 50 : 0);
                    double newX = -1, newY = -1;

                    // Compares aspect ratios to pick the scaling axis; with the 13700 by 8100
                    // TelmeVex board on a 1920 by 1080 screen in screen mode, the usable 1870 by
                    // 1030 is relatively wider (0.551 < 0.591), so the else branch scales by
                    // height.
                    if (screenHeight / screenWidth > Convert.ToDouble(baseValidHeight) / Convert.ToDouble(baseValidWidth))
                    {
                        if (_isScreen)
                        {
                            double ratio = screenWidth / baseValidWidth;
                            double yOffset = (screenHeight - baseValidHeight * ratio) / 2;
                            newX = (penPoint.X - baseValidX) * ratio + 25;
                            newY = (penPoint.Y - baseValidY) * ratio + yOffset;
                        }
                        else
                        {
                            // Outside screen mode the scale fills the screen on the other axis, so
                            // the offset is negative and the board's edges fall off screen; the
                            // same holds in the matching branch below.
                            double ratio = screenHeight / baseValidHeight;
                            double xOffset = (screenWidth - baseValidWidth * ratio) / 2;
                            newX = (penPoint.X - baseValidX) * ratio + xOffset;
                            newY = (penPoint.Y - baseValidY) * ratio;
                        }

                    }
                    else
                    {
                        if (_isScreen)
                        {
                            // Fits the height: ratio 1030 / 8100 ≈ 0.1272 and xOffset ≈ (1870 −
                            // 1742.1) / 2 ≈ 64, so the board centre (6850, 4050) lands at about
                            // (935, 540).
                            double ratio = screenHeight / baseValidHeight;
                            double xOffset = (screenWidth - baseValidWidth * ratio) / 2;
                            newX = (penPoint.X - baseValidX) * ratio + xOffset;
                            newY = (penPoint.Y - baseValidY) * ratio + 25;
                        }
                        else
                        {
                            double ratio = screenWidth / baseValidWidth;
                            double yOffset = (screenHeight - baseValidHeight * ratio) / 2;
                            newX = (penPoint.X - baseValidX) * ratio;
                            newY = (penPoint.Y - baseValidY) * ratio + yOffset;
                        }
                    }
                    // Negative results, from points left of or above the mapped area, are not sent
                    // to the mouse.
                    if (newX >= 0 && newY >= 0)
                    {
                        if (_isMouseDown)
                        {
                            _previewPoint.X = newX;
                            _previewPoint.Y = newY;
                        }
                        MouseHelper.MouseMove(newX, newY);
                        // Zero-force hover points only move the cursor; the first pressed point of
                        // a stroke presses the button.
                        if (_isNewPoint && penPoint.Force > 0)
                        {
                            _isNewPoint = false;
                            _isMouseDown = true;
                            MouseHelper.MouseDown();
                            //短时间内在同一位置再次落笔时立即抬起
                            if (DateTime.Now.Ticks - _previewTicks < 2000000 && Math.Abs(newX - _previewPoint.X) < 1 && Math.Abs(newY - _previewPoint.Y) < 1)
                            {
                                MouseHelper.MouseUp();
                                // After this early release the stroke continues as plain moves,
                                // and its end point sends another MouseUp.
                                MouseDoubleClick?.Invoke();
                            }
                            _previewTicks = DateTime.Now.Ticks;
                            _previewPoint.X = newX;
                            _previewPoint.Y = newY;
                        }
                    }
                }
                else
                {
                    // An end point releases the button whatever its coordinates and re-arms the
                    // next press.
                    _isNewPoint = true;
                    MouseHelper.MouseUp();
                    _isMouseDown = false;
                }
            }

        }

        /// <summary>
        /// 处理行笔
        /// </summary>
        private void HandlePenPoint()
        {
            // Reused across passes and cleared after every hand-off or error, so a batch never
            // spans two passes.
            var penPointList = new List<PenPointModel>();
            // Time of the last command sent, for the throttle below.
            var ticks = DateTime.Now.Ticks;
            while (_isRunning)
            {
                // Blocks until some pen is connected or the manager is closed, so no points are taken while disconnected.
                SpinWait.SpinUntil(() => IsConnected || !_isRunning, int.MaxValue);
                // With the 10 ms sleep at the end of each pass, other pens hand over at most ten
                // queued points per pass.
                int count = 10; //一次最多可以处理sleep周期内接收到的最大点数的笔的点数
                try
                {
                    // TelmeVex points skip command and area checks and are sent as they arrive: up
                    // to 30 per pass, stopping after an end point.
                    if (CurrentPenType == PenType.罗博)//罗博的笔点位有特性，不能跟其它笔点位混在一起处理，否则打落在笔记本上的笔迹会不准
                    {
                        count = 30;
                        // Points leave the queue in arrival order, so a long stroke takes several
                        // passes, and an end point always closes the batch.
                        while (_pointQueue.Count > 0 && count > 0)
                        {
                            _pointQueue.TryDequeue(out var penPoint);
                            if (penPoint == null)
                            {
                                break;
                            }

                            penPointList.Add(penPoint);
                            if (penPoint.IsEnd)
                            {
                                break;
                            }
                            count--;
                        }
                        // Called even with an empty batch, which OnNewPenPoints ignores.
                        OnNewPenPoints(penPointList);
                        penPointList.Clear();
                    }
                    else
                    {

                        // CurrentPen is checked on each step because a disconnect on another
                        // thread can clear it.
                        while (CurrentPen != null && _pointQueue.Count > 0 && count > 0)
                        {
                            _pointQueue.TryDequeue(out var penPoint);
                            if (penPoint == null)
                            {
                                break;
                            }
                            ECommandType commandType;
                            var currentConfig = CurrentPen.CurrentConfig;

                            commandType = ECommandType.None;
                            // Only pressed, non-end points can trigger commands, and a command
                            // point is never added to the batch.
                            if (!penPoint.IsEnd && penPoint.Force > 0)
                            {
                                commandType = GetIfIsCommand(penPoint, currentConfig);
                            }
                            if (commandType != ECommandType.None)
                            {
                                if (NewCommand != null)
                                {
                                    // Dividing ticks by 10000 gives milliseconds: a press 300 ms
                                    // after the last command is ignored, while one 600 ms after is
                                    // sent.
                                    if ((DateTime.Now.Ticks - ticks) / 10000 > this._commandInterval)
                                    {
                                        ticks = DateTime.Now.Ticks;
                                        // Handlers run on a thread-pool task, neither on the point
                                        // thread nor on the UI thread.
                                        Task.Factory.StartNew(() =>
                                        {
                                            NewCommand.Invoke(commandType);
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // End points always pass; other points need an inclusive page
                                // match and must lie strictly inside the valid area, so points on
                                // its border are dropped, and dropped points still use up the
                                // per-pass count.
                                if (penPoint.IsEnd || ((penPoint.PageId >= currentConfig.StartPageId && penPoint.PageId <= currentConfig.EndPageId)
                                      && penPoint.X > currentConfig.ValidX && penPoint.X < currentConfig.ValidX + currentConfig.ValidWidth
                                      && penPoint.Y > currentConfig.ValidY && penPoint.Y < currentConfig.ValidY + currentConfig.ValidHeight))
                                {
                                    if (!penPoint.IsEnd)
                                    {
                                        //切换书页
                                        if (_previousPenPoint == null || _previousPenPoint.PageId != penPoint.PageId)
                                        {
                                            // Recording the point here is what lets SavePenPoint
                                            // start writing strokes.
                                            _previousPenPoint = penPoint;
                                            PageSwitched?.Invoke(penPoint.PenId, penPoint.PageId);
                                        }
                                        penPointList.Add(penPoint);
                                    }
                                    else  //笔尖离开平面
                                    {
                                        penPointList.Add(penPoint);
                                        // Stopping at a lift means no batch carries points past
                                        // the end of a stroke.
                                        break;
                                    }
                                }
                            }
                            count--;
                        }
                        OnNewPenPoints(penPointList);
                        penPointList.Clear();
                    }

                }
                catch (Exception ex)
                {
                    // The batch in progress is discarded and the loop goes on.
                    Log.Error(ex.ToString());
                    penPointList.Clear();
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Returns the command of the first button whose rectangle strictly contains the point on a
        /// page in its range; for a button at X 100 with Width 200, X from 101 to 299 matches. None
        /// comes back when the list is null or empty, when nothing matches, or after an exception
        /// is logged.
        /// </summary>
        private ECommandType GetIfIsCommand(PenPointModel penPoint, PenConfig currentConfig)
        {
            ECommandType result = ECommandType.None;
            try
            {
                if (currentConfig.ButtonAreaList?.Any() != true)
                {
                    return result;
                }
                var buttonAreaModel = currentConfig.ButtonAreaList.FirstOrDefault(bm => penPoint.X > bm.X
                && penPoint.X < (bm.X + bm.Width) && penPoint.Y > bm.Y && penPoint.Y < (bm.Y + bm.Height) && (penPoint.PageId >= bm.StartPageId && penPoint.PageId <= bm.EndPageId)
                );
                if (buttonAreaModel != null)
                {
                    result = buttonAreaModel.CommandType;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// 接收笔推送来的笔点位
        /// </summary>
        /// <param name="penPoint"></param>
        private void _N2Pen_NewPenPoints(PenPointModel penPoint)
        {
            // Runs on driver callback threads; Init creates the queue before either driver exists.
            _pointQueue.Enqueue(penPoint);
        }

        public void VerifyPassword(string pwd, Action<bool> resultFun)
        {
            // Depends on the N2 driver created in Init; the TelmeVex pen is not involved.
            _N2Pen.VerifyPassword(pwd, resultFun);
        }

        public void SetPenLedColor(uint color)
        {
            _N2Pen.SetPenLedColorFun(color);
        }

        private void Pen_PasswordRequired()
        {
            PasswordRequired?.Invoke();
        }
    }
}
