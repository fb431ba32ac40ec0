/*
 * Wraps a native USB library for pen-input devices as one shared controller object and turns the
 * raw 62-byte reports it delivers into typed .NET events. The native library calls recv_data on
 * its own thread; that method converts the bytes into a ROBOT_REPORT, puts it on a static queue
 * under a lock, and signals a worker thread. The worker thread started by the constructor drains
 * the queue and hands each report to one of three parsers, chosen by the current device type. Each
 * parser decodes the payload into a marshalled struct and raises the matching event. The remaining
 * public methods mostly forward straight to the native functions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace DraneNia
{
    /// <summary>
    /// Used as a singleton through GetInstance. Subscribers to its events are called on the worker
    /// thread, not on the thread that subscribed, and they run one at a time in the order the
    /// reports arrived.
    /// </summary>
    public class telmevexController
    {
        #region 事件

        //网关
        public delegate void GateWayDeviceStatus(GATEWAY_STATUS gwS);
        /// <summary>
        /// Raised for gateway status reports. The status is the device_status byte of a node_status
        /// struct, cast to GATEWAY_STATUS.
        /// </summary>
        public event GateWayDeviceStatus gateWayStatusEvt;

        //节点
        public delegate void NodeDeviceStatus(NODE_STATUS ns);
        /// <summary>
        /// Raised for node status reports. It must have a subscriber for getOfflineNoteDataEvt to
        /// fire, because the handler returns before reaching that event when this one is empty.
        /// </summary>
        public event NodeDeviceStatus nodeStatusEvt;

        //大数据读取完成
        public delegate void BigDataReport(byte bIndex, byte bPenStatus, Int16 bx, Int16 by, Int16 bPress);

        //节点在线状态
        public delegate void OnLineStatus(int nIndex, Boolean bOnLine);
        /// <summary>
        /// Raised once per payload byte whose value differs from the cached m_deviceStatus entry at
        /// the same index, so unchanged devices produce no call.
        /// </summary>
        public event OnLineStatus onlineStatusEvt;

        //退出投票
        public delegate void ExitVotePattern(string strValue);
        public event ExitVotePattern exitVotePatternEvt;

        //错误码处理
        public delegate void GatewayError(NEBULA_ERROR errorCode);
        public event GatewayError gatewayErrorEvt;

        /// <summary>
        /// bres is true only when the first payload byte is 0. On failure the three numbers are all
        /// passed as 0.
        /// </summary>
        public delegate void SetDeviveNetNum(bool bres, byte bCustomNum, byte bClassNum, byte bDeviceNum);
        public event SetDeviveNetNum setDeviceNetNumEvt;

        public delegate void FirmWare(byte bValue);
        public event FirmWare firWareEvt;

        public delegate void RawResult(byte bValue);
        public event RawResult rawResultEvt;

        public delegate void GatewayReboot(byte bValue);
        public event GatewayReboot gatewayRebootEvt;

        /// <summary>
        /// strVersion is built as four dotted parts from the version struct, most significant field
        /// first, and strMac is the lowercase hex form of the mac bytes.
        /// </summary>
        public delegate void GatewayVersion(String strVersion, byte bCustomNum, byte bClassNum, byte bDeviceNum, String strMac);
        public event GatewayVersion gatewatVersionEvt;

        /// <summary>
        /// The first argument is true when the report's reserved byte is 0. uPid is read from the
        /// first two payload bytes.
        /// </summary>
        public delegate void DeviceChange(bool bStatus, UInt16 uPid);
        public event DeviceChange deviceChangeEvt;

        public delegate void NodeDeviceMode(byte bValue);
        public event NodeDeviceMode nodeDeviceModeEvt;

        public delegate void KeyPress(eKeyPress Value);
        public event KeyPress keyPressEvt;

        /// <summary>
        /// deviceIndex comes from the report's reserved byte on gateway devices and is always 0 for
        /// the dongle.
        /// </summary>
        public delegate void ShowPage(byte deviceIndex, byte pageNumber, byte noteNumber);
        public event ShowPage showPageEvt;

        public delegate void ExitVote(byte[] status);
        public event ExitVote exitVoteEvt;

        public delegate void multiVoteResult(multi_vote_result result);
        public event multiVoteResult multiVoteResultEvt;

        /// <summary>
        /// Both arguments are the first two payload bytes, passed through without interpretation.
        /// </summary>
        public delegate void voteAnswerResult(byte deviceIndex, byte result);
        public event voteAnswerResult voteAnswerResultEvt;

        /// <summary>
        /// nIndex is the report's reserved byte. strMac is the first six payload bytes as uppercase
        /// hex with no separators.
        /// </summary>
        public delegate void subDeviceMac(int nIndex, String strMac);
        public event subDeviceMac subDeviceMacEvt;

        public delegate void dongleStatus(eDongleStatus status);
        public event dongleStatus dongleStatusEvt;

        public delegate void dongleVersion(st_version version);
        public event dongleVersion dongleVersionEvt;

        /// <summary>
        /// Receives one st_ble_device per scan-result report from the dongle.
        /// </summary>
        public delegate void dongleSanResult(st_ble_device slaveInfo);
        public event dongleSanResult dongleScanResultEvt;

        /// <summary>
        /// The nPress field is replaced before this event fires: it is 1 when nStatus is 0x11 and 0
        /// otherwise.
        /// </summary>
        public delegate void dongleDataPacket(PEN_INFO data);
        public event dongleDataPacket dongleDataPacketEvt;

        public delegate void dongleOptimizeDataPacket(byte status, UInt16 x, UInt16 y, float penWidthF);
        public event dongleOptimizeDataPacket dongleDataOptimizePacketEvt;

        public delegate void slaveStatus(node_status status);
        public event slaveStatus slaveStatusEvt;

        public delegate void slaveVersion(st_version version);
        public event slaveVersion slaveVersionEvt;

        public delegate void slaveError(eSlaveError errorCode);
        public event slaveError slaveErrorEvt;

        public delegate void setName(int result);

        //校准
        public delegate void enterAdjustMode();
        /// <summary>
        /// Takes no data; it only signals that the dongle reported the adjust-mode command.
        /// </summary>
        public event enterAdjustMode enterAdjustModeEvt;

        public delegate void adjustResult(eAdujstResult result);
        public event adjustResult adjustResultEvt;

        //非易书C40需要做的
        public delegate void getOfflineNoteData(byte noteCount);
        /// <summary>
        /// Fired from the node-status report with that report's note_num field.
        /// </summary>
        public event getOfflineNoteData getOfflineNoteDataEvt;

        /// <summary>
        /// The header struct is passed by ref, so a subscriber can modify the local copy. The count
        /// comes from the report's reserved byte, not from the payload.
        /// </summary>
        public delegate void startSyncNoteData(byte noteCount, ref note_header_info noteHeaderInfo);
        public event startSyncNoteData startSyncNoteDataEvt;

        /// <summary>
        /// Raised once per ROBOT_SYNC_PACKET report, between startSyncNoteDataEvt and
        /// endSyncNoteDataEvt.
        /// </summary>
        public delegate void syncNoteData(byte bPenStatus, Int16 sx, Int16 sy, Int16 sPress);
        public event syncNoteData syncNoteDataEvt;

        public delegate void endSyncNoteData();
        public event endSyncNoteData endSyncNoteDataEvt;

        /// <summary>
        /// Fired with float pen-width points when the optimized point format is in use. P1 devices
        /// use their own P1 event instead whenever it has a subscriber.
        /// </summary>
        public delegate void returnOptimizePointData(byte bPenStatus, UInt16 bx, UInt16 by, float fPenWidthF);
        public event returnOptimizePointData returnOptimizePointDataEvt;

        /// <summary>
        /// Used only for TelmeVex_P1 devices when optimization is off. When it has a subscriber, it
        /// replaces m_dataDelgate for those devices.
        /// </summary>
        public delegate void returnP1PointData(byte bPenStatus, Int16 sx, Int16 sy, Int16 sPress);
        public event returnP1PointData returnP1PointDataEvt;

        public delegate void returnP1OptimizePointData(byte bPenStatus, UInt16 sx, UInt16 sy, float penWidthF);
        public event returnP1OptimizePointData returnP1OptimizePointDataEvt;
        #endregion

        /// <summary>
        /// Signature of m_dataDelgate. bIndex carries the report's reserved byte for
        /// ROBOT_MASS_DATA and is 0 for the P1 and original-packet paths.
        /// </summary>
        public delegate void returnPointData(byte bIndex, byte bPenStatus, Int16 bx, Int16 by, Int16 bPress);
       
        
        #region Dll Wrapper
        /// <summary>
        /// Matches the native callback that delivers each report. recv_data has this shape and
        /// reads only the first pointer, copying a fixed 62 bytes from it.
        /// </summary>
        public delegate void DataCallBack(IntPtr byteArray, int nValue, IntPtr pValue);
        public delegate void DataCallBackEx(Byte[] byteArray, int nValue, IntPtr pValue);
        
        /// <summary>
        /// Registers the native callback for a device type. This must be called before ConnectOpen
        /// so that incoming reports reach recv_data.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern internal void ConnectInitialize(int nDeviceType, DataCallBack pCallBack, IntPtr pContext);

        /// <summary>
        /// Opens the device through the native library and returns its Int32 status code unchanged
        /// to _ConnectOpen callers.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal Int32 ConnectOpen();

        /// <summary>
        /// Releases the native connection. Both _ConnectDispose and _CloseConnect call it.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void ConnectDispose();

        /// <summary>
        /// The byte returned by the native side is marshalled as a one-byte bool.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        extern static internal bool IsConnected();

        //16进制发送数据

        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void Send(cmdId pCmdId);

        //固件升级
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void Update(String strFileNameMcu, String strFileNameBle, IntPtr pVersion);

        /// <summary>
        /// Takes the three network numbers as ints, although the confirmation event reports them as
        /// bytes.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetConfig(int nCustumNum, int nClassNum, int nDeviceNum);

        //得到当前在线的设备
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal int GetDeviceCount();

        /// <summary>
        /// Fills a USB_INFO for the device at index i and returns false when no such device exists.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        extern static internal bool GetDeviceInfo(int i, ref USB_INFO usbinfo);

        /// <summary>
        /// Fills an extended DEVICE_INFO for index i. _GetAvailableDevice uses it only to read the
        /// device type.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        extern static internal bool GetDeviceInfo2(int i, ref DEVICE_INFO usbinfo);
        
        //连接子设备
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void ConnectSlave(int nID);

        //设置子设备的蓝牙名称
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetSlaveName(String slaveName);

        //得到网关坐标的宽度（分辨率）
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal int Width();

        /// <summary>
        /// Counterpart of Width: the coordinate height reported by the native library.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal int Height();

        /// <summary>
        /// Makes the native side send float pen-width points. It is called through
        /// setTrailsIsOptimize so that the local parser flag stays in step.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetOptimizeStatus(Boolean bOptimize);

        /// <summary>
        /// Forwarded unchanged to the native library; no range check is done here.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetPenWidth(float fPenWidth);

        /// <summary>
        /// Forwarded unchanged to the native library; this class keeps no copy of the value.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetPressStatus(Boolean bPress);

        /// <summary>
        /// Forwarded unchanged to the native library; no check is done on the page number here.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetPage(int nPage);

        /// <summary>
        /// Forwarded unchanged to the native library; no range check is done here.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetPointDelay(float delay);

        /// <summary>
        /// Forwarded unchanged to the native library; no range check is done here.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetPointDamping(float damping);

        /// <summary>
        /// Forwarded unchanged to the native library; no check is done on the key string here.
        /// </summary>
        [DllImport("RobotUsbWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        extern static internal void SetKey(String key);

        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Copies the first Marshal.SizeOf(type) bytes into unmanaged memory and reads them back as
        /// the struct, so bytes beyond that size are ignored. For example, a 62-byte payload with a
        /// 10-byte struct uses bytes 0 to 9.
        /// </summary>
        public static object ByteToStruct(byte[] bytes, Type type)
        {
            int size = Marshal.SizeOf(type);
            // A payload shorter than the struct returns null instead of reading past the array.
            // Every caller that checks for null drops the report in that case.
            if (size > bytes.Length)
            {
                return null;
            }
            //分配结构体内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将byte数组拷到分配好的内存空间
            Marshal.Copy(bytes, 0, structPtr, size);
            //将内存空间转换为目标结构体
            object obj = Marshal.PtrToStructure(structPtr, type);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }

        #endregion
        #region PRIVATE METHODS
        /// <summary>
        /// Shared between the native callback thread, which fills it, and the worker thread, which
        /// empties it. It is touched only while holding lockThis.
        /// </summary>
        private static Queue<ROBOT_REPORT> qData = new Queue<ROBOT_REPORT>();
        private static object lockThis = new object();
        /// <summary>
        /// An auto-reset event wakes the worker once per Set. Several Sets before a wait collapse
        /// into one wake-up, which is why handleData drains the whole queue each time.
        /// </summary>
        private static AutoResetEvent mEvent = new AutoResetEvent(false);
        /// <summary>
        /// Held statically, so every GetInstance caller shares the same events and worker thread
        /// until _ConnectDispose clears it.
        /// </summary>
        private static telmevexController _instance = null;
        /// <summary>
        /// The loop flag for the worker thread. _ConnectDispose clears it and then signals mEvent
        /// so the thread wakes up and sees the change.
        /// </summary>
        private bool m_bRuning = true;
        private Thread m_handleDataThread = null;

        /// <summary>
        /// Keeps the delegate given to native code reachable. Without this reference the garbage
        /// collector could collect it while the native library still calls through it.
        /// </summary>
        private DataCallBack m_ps;
        private bool m_bVoteMulit;

        //针对笔迹类
        public returnPointData m_dataDelgate = null;

        //设置是否绘制光滑曲线
        private Boolean m_bTrailsOptimize = false;

        //保存设备状态
        private byte[] m_deviceStatus = new byte[60];       

        //当前选择的设备类型
        public eDeviceType m_deviveType;

        /// <summary>
        /// Private so that instances come only from GetInstance. Every new instance starts its own
        /// worker thread at once.
        /// </summary>
        private telmevexController()
        {
            if(m_handleDataThread == null)
            {
                m_bRuning = true;
                m_handleDataThread = new Thread(new ThreadStart(handleData));
                m_handleDataThread.Start();
            }
        }

        /// <summary>
        /// Runs until m_bRuning is false. Each wake-up moves all queued reports into a local queue
        /// under the lock, then parses them outside the lock, so slow event handlers don't block
        /// recv_data from enqueuing.
        /// </summary>
        private void handleData()
        {
            while(m_bRuning)
            {
                mEvent.WaitOne(); //wait for Set()
                
                // On shutdown, reports still queued are discarded rather than dispatched.
                if(!m_bRuning)
                {
                    lock (lockThis)
                    {
                        qData.Clear();
                    }
                    return;
                }

                Queue<ROBOT_REPORT> new_data;
                new_data = new Queue<ROBOT_REPORT>();
                lock(lockThis)
                {
                    while(qData.Count>0)
                    {
                        new_data.Enqueue(qData.Dequeue());
                    }
                }

                while(new_data.Count > 0)
                {
                    ROBOT_REPORT the_result = new_data.Dequeue();

                    //handle and parsering to original data
                    if (m_deviveType == eDeviceType.Dongle)
                    {
                        handleDongleData(ref the_result);
                    }
                    else if (m_deviveType == eDeviceType.TelmeVex_P1 || m_deviveType == eDeviceType.T7E_TS)
                    {
                        handleP1Data(ref the_result);
                    }
                    else
                    {
                        handleNebulaData(ref the_result);
                    }                   
                }                
            }
        }

        /// <summary>
        /// Parses reports for P1 and T7E_TS devices. The payload is read as the optimized struct or
        /// the plain struct depending on m_bTrailsOptimize, which must match what the native side
        /// was told through SetOptimizeStatus.
        /// </summary>
        private void handleP1Data(ref ROBOT_REPORT report)
        {
            // cmd_id is narrowed to a byte before the enum lookup; the other two parsers cast it
            // to the enum directly.
            Byte btCmd = (Byte)report.cmd_id;
            ROBOT_NEBULA_TYPE parserMode = (ROBOT_NEBULA_TYPE)btCmd;

            // Device change reports are handled first because their payload is a product id, not a
            // pen struct.
            if(parserMode == ROBOT_NEBULA_TYPE.ROBOT_DEVICE_CHANGE)
            {
                if (deviceChangeEvt == null) return;
                Boolean bRemove = (0 == report.reserved);
                UInt16 uPid = BitConverter.ToUInt16(report.payload, 0);
                deviceChangeEvt(bRemove, uPid);
                return;
            }

            object obj = null;
            if (m_bTrailsOptimize)
            {
                obj = ByteToStruct(report.payload, typeof(PEN_INFOF));
                if (obj == null)
                {
                    return;
                }

                PEN_INFOF stPen = (PEN_INFOF)obj;

                // A P1 device with a P1 subscriber gets only the P1 event. T7E_TS devices, or P1
                // devices without that subscriber, fall through to the shared optimized event.
                if (m_deviveType == eDeviceType.TelmeVex_P1 && returnP1OptimizePointDataEvt != null)
                {
                    returnP1OptimizePointDataEvt(stPen.nStatus, stPen.nX, stPen.nY, stPen.fPenWidth);
                    return;
                }                    

                if(returnOptimizePointDataEvt != null)
                    returnOptimizePointDataEvt(stPen.nStatus, stPen.nX, stPen.nY, stPen.fPenWidth);
            }
            else
            {
                obj = ByteToStruct(report.payload, typeof(PEN_INFO));
                if (obj == null)
                {
                    return;
                }
                PEN_INFO stPen = (PEN_INFO)obj;

                // The same choice as the optimized branch: P1 with a subscriber goes to the P1
                // event, and everything else goes to m_dataDelgate with device index 0.
                if (m_deviveType == eDeviceType.TelmeVex_P1 && returnP1PointDataEvt != null)
                {
                    returnP1PointDataEvt(stPen.nStatus, stPen.nX, stPen.nY, stPen.nPress);
                    return;
                }
                
                if (m_dataDelgate != null)
                    m_dataDelgate(0, stPen.nStatus, stPen.nX, stPen.nY, stPen.nPress);
            }
        }

        //解析回来的数据
        private void handleNebulaData(ref ROBOT_REPORT the_result)
        {
            // Report types not listed in this switch fall through and are ignored without any
            // event.
            switch ((ROBOT_NEBULA_TYPE)the_result.cmd_id)
            {
                case ROBOT_NEBULA_TYPE.ROBOT_GATEWAY_STATUS:
                    {
                        object obj_node_status = ByteToStruct(the_result.payload, typeof(node_status));
                        if (obj_node_status == null) return;

                        node_status stNodeStatus = (node_status)obj_node_status;
                        if (gateWayStatusEvt == null) return;
                        // The gateway reuses the node_status layout, and only its device_status
                        // byte is used here.
                        gateWayStatusEvt((GATEWAY_STATUS)stNodeStatus.device_status);
                        
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_NODE_STATUS:
                    {
                        object obj_node_status = ByteToStruct(the_result.payload, typeof(node_status));
                        if (obj_node_status == null) return;

                        node_status stNodeStatus = (node_status)obj_node_status;
                        if (nodeStatusEvt == null) return;
                        nodeStatusEvt((NODE_STATUS)stNodeStatus.device_status);

                        // The same report also carries the count of stored notes, which is
                        // forwarded to the offline-note subscriber.
                        if (getOfflineNoteDataEvt != null)
                        {
                            getOfflineNoteDataEvt(stNodeStatus.note_num);
                        }
                        
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_ONLINE_STATUS:
                    {                       
                        // Payload bytes are compared one by one with m_deviceStatus, which starts
                        // at all zeros. For example, if the last payload was 1,0 and the new one
                        // is 1,1, only index 1 fires, with true.
                        if (onlineStatusEvt == null) return;
                        Boolean stOnlineStatus = true;

                        for (int nIndex = 0; nIndex < the_result.payload.Length; nIndex++)
                        {
                            byte btValue = the_result.payload[nIndex]; 
                            if(btValue == m_deviceStatus[nIndex])
                            {
                                continue;
                            }
                            // The cache is updated before the event fires, so the next report is
                            // compared with this value.
                            m_deviceStatus[nIndex] = btValue;
                            if (btValue == 0)
                            {
                                stOnlineStatus = false;
                            }
                            else
                            {
                                stOnlineStatus = true;
                            }
                            onlineStatusEvt(nIndex, stOnlineStatus);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_EXIT_VOTE:
                    {
                        // The raw payload array is passed on, not a parsed value.
                        if (exitVoteEvt == null) return;
                        byte btValue = the_result.payload[0];
                        string strValue = btValue.ToString();
                        exitVoteEvt(the_result.payload);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_MASS_DATA:
                    {
                        if (m_dataDelgate == null) return;
                        object obj = ByteToStruct(the_result.payload, typeof(PEN_INFO));
                        if (obj == null) return;
                        PEN_INFO stPen = (PEN_INFO)obj;

                        if (m_dataDelgate != null)
                        {
                            // Mass data carries the sending device's index in the reserved byte,
                            // which becomes bIndex for the subscriber.
                            m_dataDelgate(the_result.reserved, stPen.nStatus, stPen.nX, stPen.nY, stPen.nPress);
                        }
                        
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_GATEWAY_ERROR:
                    {
                        if (gatewayErrorEvt == null) return;
                        byte btValue = the_result.payload[0];
                        gatewayErrorEvt((NEBULA_ERROR)btValue);

                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SET_DEVICE_NUM:
                    {
                        if (setDeviceNetNumEvt == null) return;
                        byte btValue = the_result.payload[0];
                        // A first payload byte of 0 means success, and bytes 1 to 3 then hold the
                        // custom, class and device numbers. Any other value reports failure with
                        // zeros.
                        if (btValue == 0)
                        {
                            setDeviceNetNumEvt(true, the_result.payload[1], the_result.payload[2], the_result.payload[3]);
                        }
                        else
                        {
                            setDeviceNetNumEvt(false, 0, 0, 0);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_FIRMWARE_DATA:
                    {
                        if (firWareEvt == null) return;
                        firWareEvt(the_result.payload[0]);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_RAW_RESULT:
                    {
                        if (rawResultEvt == null) return;
                        rawResultEvt(the_result.payload[0]);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_GATEWAY_REBOOT:
                    {
                        if (gatewayRebootEvt == null) return;
                        gatewayRebootEvt(the_result.payload[0]);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_GATEWAY_VERSION:
                    {
                        if (gatewatVersionEvt == null) return;
                        object obj = ByteToStruct(the_result.payload, typeof(ST_DEVICE_INFO));
                        if (obj == null) return;
                        ST_DEVICE_INFO stDeviceInfo = (ST_DEVICE_INFO)obj;

                        String strMac = GetMac(stDeviceInfo.mac);
                        String strVersion = stDeviceInfo.version.version4.ToString() + "." + stDeviceInfo.version.version3.ToString() + "." +
                                            stDeviceInfo.version.version2.ToString() + "." + stDeviceInfo.version.version.ToString();
                        gatewatVersionEvt(strVersion, stDeviceInfo.custom_num, stDeviceInfo.class_num, stDeviceInfo.device_num, strMac);

                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_DEVICE_CHANGE:
                    {
                        if (deviceChangeEvt == null) return;
                        Boolean bRemove = (0 == the_result.reserved);
                        // BitConverter uses the machine's byte order. On a little-endian host,
                        // payload bytes 0x34 and 0x12 give a pid of 0x1234.
                        UInt16 uPid = BitConverter.ToUInt16(the_result.payload, 0);
                        deviceChangeEvt(bRemove, uPid);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_NODE_MODE:
                    {
                        if (nodeDeviceModeEvt == null) return;
                        nodeDeviceModeEvt(the_result.payload[0]);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_KEY_PRESS:
                    {
                        if (keyPressEvt == null) return;
                        keyPressEvt((eKeyPress)the_result.payload[0]);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SHOW_PAGE:
                    {
                        if (showPageEvt == null) return;
                        showPageEvt(the_result.reserved, the_result.payload[0], the_result.payload[1]);
                        break;
                    }

              
                case ROBOT_NEBULA_TYPE.ROBOT_ORIGINAL_PACKET:
                    {
                        if (m_dataDelgate == null) return;
                        object obj = ByteToStruct(the_result.payload, typeof(PEN_INFO));
                        if (obj != null)
                        {
                            PEN_INFO stPen = (PEN_INFO)obj;

                            //P2命令国内版和海外版状态码不通， 转换到国内版格式
                            stPen.nPress = stPen.nStatus == 0x11 ? (short)1 : (short)0;
                            m_dataDelgate(0, stPen.nStatus, stPen.nX, stPen.nY, stPen.nPress);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_OPTIMIZE_PACKET:
                    {
                        if (returnOptimizePointDataEvt == null) return;
                        object obj = ByteToStruct(the_result.payload, typeof(PEN_INFOF));
                        if (obj != null)
                        {
                            PEN_INFOF stPen = (PEN_INFOF)obj;
                            returnOptimizePointDataEvt(stPen.nStatus, stPen.nX, stPen.nY, stPen.fPenWidth);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_EXIT_VOTE_MULIT:
                    {
                        if (multiVoteResultEvt == null) return;
                        object obj = ByteToStruct(the_result.payload, typeof(multi_vote_result));
                        if (obj != null)
                        {
                            multi_vote_result result = (multi_vote_result)obj;
                            multiVoteResultEvt(result);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_VOTE_ANSWER:
                    {
                        if (voteAnswerResultEvt == null) return;
                        voteAnswerResultEvt(the_result.payload[0], the_result.payload[1]);
                        break;
                    }

              
                // The note count comes from the reserved byte, and the payload holds the note
                // header struct.
                case ROBOT_NEBULA_TYPE.ROBOT_SYNC_TRANS_BEGIN:
                    {
                        if (startSyncNoteDataEvt != null)
                        {
                            byte btNoteCount = the_result.reserved;
                            note_header_info stHeaderInfo = (note_header_info)ByteToStruct(the_result.payload, typeof(note_header_info));

                            startSyncNoteDataEvt(btNoteCount, ref stHeaderInfo);                           
                        }
                        break;
                    }

                case ROBOT_NEBULA_TYPE.ROBOT_SYNC_TRANS_END:
                    {
                        if(endSyncNoteDataEvt != null)
                        {
                            endSyncNoteDataEvt();
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SYNC_PACKET:
                    {
                        // Sync points are decoded even when there is no subscriber. A payload too
                        // short for PEN_INFO ends the call without an event.
                        object obj = ByteToStruct(the_result.payload, typeof(PEN_INFO));
                        if (obj == null) return;
                        if(syncNoteDataEvt != null)
                        {
                            
                            PEN_INFO stPen = (PEN_INFO)obj;                           
                            syncNoteDataEvt(stPen.nStatus, stPen.nX, stPen.nY, stPen.nPress);
                        }
                        break;
                    }

                case ROBOT_NEBULA_TYPE.ROBOT_MASS_MAC:
                    {
                        if (subDeviceMacEvt == null) return;
                        int nIndex = the_result.reserved;

                        String strMac = string.Empty;

                        StringBuilder sb = new StringBuilder();

                        // Only the first six payload bytes are used, each written as two uppercase
                        // hex digits. For example, 0A 1B gives "0A1B".
                        for(int i=0; i<6; i++)
                        {
                            sb.Append(the_result.payload[i].ToString("X2"));
                        }

                        strMac = sb.ToString();

                        subDeviceMacEvt(nIndex, strMac);

                        break;
                    }
            }           
        }

        /// <summary>
        /// Parses reports when the device type is Dongle. Several command ids that appear in
        /// handleNebulaData map to different events here, for example slave status instead of node
        /// status.
        /// </summary>
        private void handleDongleData(ref ROBOT_REPORT report)
        {
            switch ((ROBOT_NEBULA_TYPE)report.cmd_id)
            {
                case ROBOT_NEBULA_TYPE.ROBOT_DONGLE_STATUS:
                    {
                        byte btStatus = report.payload[0];
                        byte btType = report.payload[1];
                        // The second payload byte selects how to read the first. Type 1 casts the
                        // status byte to eDongleStatus, type 2 always reports DONGLE_DFU, and any
                        // other type raises nothing.
                        if(1 == btType)
                        {
                            if (dongleStatusEvt != null)
                            {                                
                                dongleStatusEvt((eDongleStatus)btStatus);
                            }
                        }
                        else if(2 == btType)
                        {
                            if (dongleStatusEvt != null)
                            {
                                dongleStatusEvt(eDongleStatus.DONGLE_DFU);
                            }
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_DONGLE_VERSION:
                    {
                        object obj = ByteToStruct(report.payload, typeof(st_version));
                        if (dongleVersionEvt != null)
                        {
                            dongleVersionEvt((st_version)obj);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_DONGLE_SCAN_RES:
                    {
                        object obj = ByteToStruct(report.payload, typeof(st_ble_device));
                        st_ble_device info = (st_ble_device)obj;
                        if(dongleScanResultEvt != null)
                        {
                            dongleScanResultEvt(info);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_ORIGINAL_PACKET:
                    {
                        object obj = ByteToStruct(report.payload, typeof(PEN_INFO));
                        if(dongleDataPacketEvt != null)
                        {
                            PEN_INFO penInfo = (PEN_INFO)obj;
                            //P2命令国内版和海外版状态码不通， 转换到国内版格式
                            penInfo.nPress = penInfo.nStatus == 0x11 ? (short)1 : (short)0;
                            System.Console.WriteLine("recv dongle origin packet x = {0} y = {1} press = {2}", penInfo.nX, penInfo.nY, penInfo.nPress);
                            dongleDataPacketEvt(penInfo);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_OPTIMIZE_PACKET:
                    {
                        object obj = ByteToStruct(report.payload, typeof(PEN_INFOF));
                        if (dongleDataOptimizePacketEvt != null)
                        {
                            PEN_INFOF penInfo = (PEN_INFOF)obj;

                            dongleDataOptimizePacketEvt(penInfo.nStatus, penInfo.nX, penInfo.nY, penInfo.fPenWidth);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SLAVE_STATUS:
                    {
                        object obj = ByteToStruct(report.payload, typeof(node_status));
                        if(slaveStatusEvt != null)
                        {
                            slaveStatusEvt((node_status)obj);
                        }

                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SYNC_TRANS_BEGIN:
                    {
                        if (startSyncNoteDataEvt != null)
                        {
                            byte btNoteCount = report.reserved;
                            note_header_info stHeaderInfo = (note_header_info)ByteToStruct(report.payload, typeof(note_header_info));

                            startSyncNoteDataEvt(btNoteCount, ref stHeaderInfo);
                        }
                        break;
                    }

                case ROBOT_NEBULA_TYPE.ROBOT_SYNC_TRANS_END:
                    {
                        if (endSyncNoteDataEvt != null)
                        {
                            endSyncNoteDataEvt();
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SYNC_PACKET:
                    {
                        object obj = ByteToStruct(report.payload, typeof(PEN_INFO));
                        if (obj == null) return;
                        if (syncNoteDataEvt != null)
                        {

                            PEN_INFO stPen = (PEN_INFO)obj;
                            syncNoteDataEvt(stPen.nStatus, stPen.nX, stPen.nY, stPen.nPress);
                        }
                        break;
                    }

                case ROBOT_NEBULA_TYPE.ROBOT_SLAVE_VERSION:
                    {
                        object obj = ByteToStruct(report.payload, typeof(st_version));
                        if (slaveVersionEvt != null)
                        {
                            slaveVersionEvt((st_version)obj);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SLAVE_ERROR:
                    {
                        if (slaveErrorEvt != null)
                        {
                            slaveErrorEvt((eSlaveError)report.payload[0]);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_KEY_PRESS:
                    {
                        if (keyPressEvt == null) return;
                        keyPressEvt((eKeyPress)report.payload[0]);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SHOW_PAGE:
                    {
                        if (showPageEvt == null) return;
                        // The dongle report has no device index, so 0 is passed in that position.
                        showPageEvt(0, report.payload[0], report.payload[1]);
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_ENTER_ADJUST_MODE:
                    {
                        if (enterAdjustModeEvt != null) enterAdjustModeEvt();
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_MODULE_ADJUST_RESULT:
                    {
                        if (adjustResultEvt != null)
                        {
                            adjustResultEvt((eAdujstResult)report.payload[0]);
                        }
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_DEVICE_CHANGE:
                    {
                        if (deviceChangeEvt == null) return;
                        Boolean bRemove = (0 == report.reserved);
                        UInt16 uPid = BitConverter.ToUInt16(report.payload, 0);
                        deviceChangeEvt(bRemove, uPid);
                        break;
                    }

                // These commands are recognised but produce no event on the dongle path.
                case ROBOT_NEBULA_TYPE.ROBOT_SET_RTC:
                    {
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_ENTER_SYNC:
                    {
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_EXIT_SYNC:
                    {
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_GET_SYNC_HEAD:
                    {
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_VOTE_ANSWER:
                    {
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_SET_NAME:
                    {
                        break;
                    }
                case ROBOT_NEBULA_TYPE.ROBOT_MODULE_VERSION:
                    {
                        break;
                    }                    
            }
        }


        /// <summary>
        /// Formats each byte as two lowercase hex digits with no separators, so 0A 1B gives "0a1b".
        /// An empty array gives an empty string.
        /// </summary>
        private String GetMac(byte[] mac)
        {
            StringBuilder sb = new StringBuilder();
            foreach(byte bVal in mac)
            {
                sb.AppendFormat("{0:x2}", bVal);
            }
            return sb.ToString();
        }


        #endregion

        #region PUBLIC METHOD

        /// <summary>
        /// Creates the instance, and with it the worker thread, on first use. After _ConnectDispose
        /// has cleared _instance, the next call builds a new instance with a fresh thread.
        /// </summary>
        public static telmevexController GetInstance()
        {
            if (null == _instance)
            {
                _instance = new telmevexController();
            }
            return _instance;
        }

        /// <summary>
        /// Setting this changes which parser handleData uses for later reports without telling the
        /// native side. _ConnectInitialize sets both.
        /// </summary>
        public eDeviceType Device_Type
        {
            get { return m_deviveType; }
            set { m_deviveType = value; }
        }

        /// <summary>
        /// Stores the callback delegate in m_ps before handing it to native code, and records the
        /// device type that handleData uses to pick a parser.
        /// </summary>
        public void _ConnectInitialize(eDeviceType eDevTy, IntPtr pContext)
        {
            m_ps = new DataCallBack(recv_data);
            int nType = (int)eDevTy;
            m_deviveType = eDevTy;
            ConnectInitialize(nType, m_ps, pContext);
        }

        /// <summary>
        /// 处理接收到的数据
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="pValue"></param>
        static private void recv_data(IntPtr byteArray, int nValue, IntPtr pValue)
        {
            // A fixed 62 bytes are copied from the native pointer, independent of the report type.
            byte[] bytes = new byte[62];          
            Marshal.Copy(byteArray, bytes, 0, 62);
            object res = ByteToStruct(bytes, typeof(ROBOT_REPORT));

            //append to queue
            lock (lockThis)                
            {
                qData.Enqueue((ROBOT_REPORT)res);
            }

            //notify
            mEvent.Set();
        }

        /// <summary>
        /// Returns the native status code unchanged.
        /// </summary>
        public Int32 _ConnectOpen()
        {
            return ConnectOpen();
        }

        /// <summary>
        /// Stops the worker: it clears the flag, wakes the thread, waits up to 500 ms for it to
        /// exit, and otherwise aborts it. It then closes the native side and clears the singleton,
        /// so this instance should not be used afterwards.
        /// </summary>
        public void _ConnectDispose()
        {
            if(m_bRuning || m_handleDataThread != null)
            {
                m_bRuning = false;
                mEvent.Set();
                bool bClosed = m_handleDataThread.Join(500);
                if(!bClosed)
                {
                    m_handleDataThread.Abort();
                }

                m_handleDataThread = null;
            }

            ConnectDispose();

            if(null != _instance)
            {
                _instance = null;
            }
            
        }

        /// <summary>
        /// Unlike _ConnectDispose, this closes only the native connection. The worker thread and
        /// the singleton stay in place.
        /// </summary>
        public void _CloseConnect()
        {
            ConnectDispose();
        }

        public Boolean _IsConnected()
        {
            return IsConnected();
        }

        public void _Send(cmdId pCmdId)
        {
            Send(pCmdId);
        }

        public void _Update(string strFileNameMcu, string strFileNameBle, IntPtr pVersion)
        {
            Update(strFileNameMcu, strFileNameBle, pVersion);
        }

        public void _SetConfig(int nCustumNum, int nClassNum, int nDeviceNum)
        {
            SetConfig(nCustumNum, nClassNum, nDeviceNum);
        }

        /// <summary>
        /// Returns false without touching any ref argument when GetDeviceInfo fails. On success,
        /// name, vid and pid are set, and dtype changes only if GetDeviceInfo2 also succeeds.
        /// </summary>
        public Boolean _GetAvailableDevice(int i, ref UInt16 nPid, ref UInt16 nVid, ref String strName, ref eDeviceType dtype)
        {
            USB_INFO strDeviceInfo = new USB_INFO();
            Boolean bResult = GetDeviceInfo(i, ref strDeviceInfo);

            if (false == bResult)
            {
                return false;
            }

            // The fixed-size name buffer is decoded as ASCII and cut at the first NUL, so trailing
            // padding is dropped. For example, "Pen\0\0" becomes "Pen".
            strName = Encoding.ASCII.GetString(strDeviceInfo.szDevName);
            {
                int nIndex = strName.IndexOf('\0');
                if (nIndex > 0)
                {
                    strName = strName.Substring(0, nIndex);
                }
            }

            nVid = strDeviceInfo.nVendorNum;
            nPid = strDeviceInfo.nProductNum;
            
            DEVICE_INFO strDeviceInfoEx = new DEVICE_INFO();
            if(GetDeviceInfo2(i, ref strDeviceInfoEx))
            {
                dtype = strDeviceInfoEx.type;
            }

            return bResult;
        }

        /// <summary>
        /// Sets the receiver for plain pen points from the P1, mass-data and original-packet paths.
        /// Assigning it replaces any earlier delegate rather than adding to it.
        /// </summary>
        public void initDeletgate(ref returnPointData datad)
        {
            m_dataDelgate = datad;
	    }

        public void outputPointData(byte bIndex, byte bPenStatus, Int16 bx, Int16 by, Int16 bPress)
        {
        }

        /// <summary>
        /// Returns the native count. Pass indexes below this value to _GetAvailableDevice.
        /// </summary>
        public int _GetDeviceCount()
        {
            return GetDeviceCount();
        }

        /// <summary>
        /// Passes the id straight to the native library.
        /// </summary>
        public void connectSlaveDevice(int nID)
        {
            ConnectSlave(nID);
        }

        /// <summary>
        /// Passes the name straight to the native library.
        /// </summary>
        public void setSlaveDeviceName(String strSlaveName)
        {
            SetSlaveName(strSlaveName);
        }

        /// <summary>
        /// Returns the coordinate width reported by the native library, read on each call.
        /// </summary>
        public int getWidth()
        {
            return Width();
        }

        /// <summary>
        /// Returns the coordinate height reported by the native library, read on each call.
        /// </summary>
        public int getHeight()
        {
            return Height();
        }

        /// <summary>
        /// Sets the local flag before informing the native side. handleP1Data reads this flag to
        /// decide whether incoming payloads are PEN_INFOF or PEN_INFO.
        /// </summary>
        public void setTrailsIsOptimize(Boolean bOptimize)
        {
            m_bTrailsOptimize = bOptimize;
            SetOptimizeStatus(bOptimize);
        }


        /// <summary>
        /// Passes the width straight to the native library.
        /// </summary>
        public void setPenWidthF(float fPenWidth)
        {
            SetPenWidth(fPenWidth);
        }

        /// <summary>
        /// Passes the flag straight to the native library.
        /// </summary>
        public void setPressStatus(Boolean bPress)
        {
            SetPressStatus(bPress);
        }

        /// <summary>
        /// Passes the page number straight to the native library.
        /// </summary>
        public void setPage(int nPage)
        {
            SetPage(nPage);
        }

        /// <summary>
        /// Passes the delay straight to the native library.
        /// </summary>
        public void setPointDelay(float delay)
        {
            SetPointDelay(delay);
        }

        /// <summary>
        /// Passes the damping straight to the native library.
        /// </summary>
        public void setPointDamping(float damping)
        {
            SetPointDamping(damping);
        }

        /// <summary>
        /// Passes the key string straight to the native library as an ANSI string.
        /// </summary>
        public void setKey(String keyStr)
        {
            SetKey(keyStr);
        }

        #endregion
    }
}
