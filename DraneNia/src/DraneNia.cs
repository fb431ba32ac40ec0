/*
 * Declares the numeric codes and fixed-layout records used with interop marshaling. Enums give
 * product IDs, device kinds, statuses, errors, key presses and report types. Structs mirror byte
 * layouts so the marshaller can copy them to and from unmanaged memory. The Pack = 1 structs have
 * no padding, so their sizes are the sums of their fields; the others use default sequential
 * layout and may be padded. Enum members without explicit values count up from the previous one,
 * so member order fixes the numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace DraneNia
{
    /// <summary>
    /// Hex product IDs, listed but not contiguous: most lie in 0x6001–0x602F with gaps such as
    /// 0x6004–0x600C, while DONGLE_PID and P1_PID sit outside that range. Every value fits in 16
    /// bits, so it fits ushort fields such as DEVICECHANGE.uPid.
    /// </summary>
    public enum DEIVE_PID : int
    {
        GATEWAY_PID = 0x6001,
        T8A_PID = 0x6002,
        T9A_PID = 0x6003,
        X8_PID = 0x600D,
        T7PL_PID = 0x600E,
        T7E_TS_PID = 0x600F,
        T9_J0_PID = 0x6012,
        J0_A4_P_PID = 0x6013,
        T9E_PID = 0x6014,
        J0_T9_PID = 0x6015,
        T8B_PID = 0x601E,
        T9B_YD_PID = 0x601F,
        T7B_HF_PID = 0x6020,
        X8E_A5_PID = 0x6021,
        T9W_PID = 0x6022,
        T8C_PID = 0x6023,
        T7E_PID = 0x6025,
        T7E_HFHH_PID = 0x6026,
        P1_CX_M3_PID = 0x6028,
        T9W_TY_PID = 0x602A,
        S1_DE_PID = 0x602C,
        J7E_PID = 0x602D,
        J7B_HF_PID = 0x602E,
        J7B_ZY_PID = 0x602F,
        DONGLE_PID = 0x5001,
        P1_PID = 0x7806,
    }

    /// <summary>
    /// Default sequential layout puts one padding byte after bStatus, so uPid sits at offset 2 and
    /// the marshaled size is 4 bytes.
    /// </summary>
    public struct DEVICECHANGE
    {
        public byte bStatus;    // 0插入 1拔出
        public ushort uPid;
    }

    public struct DEVICE_INFO
    {
       /// <summary>
       /// The marshaller copies exactly 260 bytes inline, so type follows at offset 260 and the
       /// struct is 264 bytes.
       /// </summary>
       [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
       public byte[] szDevName;
       public eDeviceType type;
    }

    /// <summary>
    /// Implicit values run from 0 (NEBULA_STATUS_OFFLINE) to 7 (NEBULA_STATUS_VOTE_ANSWER), with
    /// NEBULA_STATUS_DFU at 5.
    /// </summary>
    public enum GATEWAY_STATUS : int
    {
        NEBULA_STATUS_OFFLINE,
        NEBULA_STATUS_STANDBY,
        NEBULA_STATUS_VOTE,
        NEBULA_STATUS_MASSDATA,
        NEBULA_STATUS_CONFIG,
        NEBULA_STATUS_DFU,                 // 该状态不可远程修改
        NEBULA_STATUS_MULTI_VOTE,
        NEBULA_STATUS_VOTE_ANSWER,
    }


    /// <summary>
    /// ERROR_NONE is 0 and each later member adds one, ending with ERROR_NO_NOTE = 7.
    /// </summary>
    public enum NEBULA_ERROR : int
    {
        ERROR_NONE = 0x00,
        ERROR_FLOW_NUM,
        ERROR_FW_LEN,
        ERROR_FW_CHECKSUM,
        ERROR_STATUS,
        ERROR_VERSION,
        ERROR_NAME_CONTENT,
        ERROR_NO_NOTE
    }

    /// <summary>
    /// Values follow position from 0, so DEVICE_ACTIVE is 4 and DEVICE_DFU_MODE is 11; inserting a
    /// member shifts every later code.
    /// </summary>
    public enum NODE_STATUS : int
    {
        DEVICE_POWER_OFF,
        DEVICE_STANDBY,
        DEVICE_INIT_BTN,
        DEVICE_OFFLINE,
        DEVICE_ACTIVE,
        DEVICE_LOW_POWER_ACTIVE,
        DEVICE_OTA_MODE,
        DEVICE_OTA_WAIT_SWITCH,
        DEVICE_TRYING_POWER_OFF,
        DEVICE_FINISHED_PRODUCT_TEST,
        DEVICE_SYNC_MODE,
        DEVICE_DFU_MODE,                   // 该状态不可远程修改
    }

    /// <summary>
    /// With default layout, one padding byte after nStatus puts nX at offset 2, nY at 4 and nPress
    /// at 6, for 8 bytes. The coordinates are signed here, unlike in PEN_INFOF.
    /// </summary>
    public struct PEN_INFO
    {
        public byte nStatus;
        public short nX;
        public short nY;
        public short nPress;

    }

    /// <summary>
    /// With default layout, nX is at offset 2 and nY at 4. Two padding bytes then align the 4-byte
    /// float at offset 8, for a total of 12 bytes.
    /// </summary>
    public struct PEN_INFOF
    {
        public byte nStatus;
        public ushort nX;
        public ushort nY;
        public float fPenWidth;
    }

    /// <summary>
    /// Codes follow position from 0 with no explicit values, so ROBOT_DEVICE_CHANGE is 20 and the
    /// last member, ROBOT_SEARCH_MODE, is 70.
    /// </summary>
    public enum ROBOT_NEBULA_TYPE : int
    {
        ROBOT_GATEWAY_STATUS,
        ROBOT_NODE_STATUS,
        ROBOT_ENTER_VOTE,
        ROBOT_EXIT_VOTE,
        ROBOT_EXIT_VOTE_MULIT,
        ROBOT_ENTER_BIG_DATA,
        ROBOT_MASS_DATA,
        ROBOT_EXIT_BIG_DATA,
        ROBOT_GATEWAY_ERROR,
        ROBOT_NODE_MODE,
        ROBOT_SET_DEVICE_NUM,
        ROBOT_ENTER_DFU,
        ROBOT_FIRMWARE_LEN,
        ROBOT_FIRMWARE_DATA,
        ROBOT_FIRMWARE_CHECK_SUM,
        ROBOT_RAW_RESULT,
        ROBOT_GATEWAY_REBOOT,
        ROBOT_EXIT_DFU,
        ROBOT_GATEWAY_VERSION,
        ROBOT_ONLINE_STATUS,
        ROBOT_DEVICE_CHANGE,
        ROBOT_DEVICE_CHANGED,       // 设备采集完成
        ROBOT_NODE_INFO,
        ROBOT_NODE_ERROR,
        ROBOT_ORIGINAL_PACKET,      //原始包
        ROBOT_SET_RTC,
        ROBOT_KEY_PRESS,
        ROBOT_SHOW_PAGE,            //页码
        ROBOT_ENTER_SYNC,
        ROBOT_EXIT_SYNC,
        ROBOT_GET_SYNC_HEAD,
        ROBOT_SYNC_TRANS_BEGIN,
        ROBOT_SYNC_PACKET,
        ROBOT_SYNC_TRANS_END,
        ROBOT_VOTE_ANSWER,
        ROBOT_OPTIMIZE_PACKET,       //去除区域外数据的原始数据包
        ROBOT_SET_PASSWORD,
        ROBOT_SET_CLASS_SSID,
        ROBOT_SET_CLASS_PWD,
        ROBOT_SET_STUDENT_ID,
        ROBOT_SET_SECRET,
        ROBOT_UPDATE_SEARCH,
        ROBOT_UPDATE_WIFI,
        ROBOT_MASS_MAC,
        ROBOT_LOG_OUTPUT,
        ROBOT_SWITCH_MODE,
        ROBOT_SET_BMP,
        ROBOT_DATA_PACKET,
        ROBOT_ENTER_EMR_DFU,
        ROBOT_FIRMWARE_EMR_LEN,
        ROBOT_FIRMWARE_EMR_DATA,
        ROBOT_FIRMWARE_EMR_CHECK_SUM,
        ROBOT_RAW_EMR_RESULT,
        ROBOT_GATEWAY_EMR_SWITCH,
        ROBOT_EXIT_EMR_DFU,
        ROBOT_DONGLE_STATUS,
        ROBOT_DONGLE_VERSION,
        ROBOT_DONGLE_SCAN_RES,
        ROBOT_SET_NAME,
        ROBOT_SLAVE_ERROR,
        ROBOT_SLAVE_STATUS,
        ROBOT_SLAVE_VERSION,
        ROBOT_MODULE_VERSION,
        ROBOT_ENTER_ADJUST_MODE,
        ROBOT_MODULE_ADJUST_RESULT,
        ROBOT_GET_X8_MAC,           // 获取X8设备的MAC地址
        ROBOT_DONGLE_BIND,          // Dongle配对
        ROBOT_GET_DEVICE_ID,            // 获取设备ID
        ROBOT_VIRTUAL_KEY_PRESS,        // 发送虚拟按钮按下的信息
        ROBOT_ENTER_SYNC_RES,           // 进入AP转储模式的返回
        ROBOT_SEARCH_MODE,              // 设置搜索模式
    }

    /// <summary>
    /// Packed to 62 bytes: cmd_id at offset 0, reserved at 1, then the 60-byte payload from offset
    /// 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ROBOT_REPORT
    {
        public byte cmd_id;
        public byte reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] payload;
    }

    /// <summary>
    /// Four consecutive bytes with no padding, 4 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ROBOT_STATUS
    {
        public byte device_states;
        public byte custom_num;
        public byte class_num;
        public byte device_num;
    }


    /// <summary>
    /// Packed to 15 bytes. The 4-byte version comes first, then the three number bytes at offsets
    /// 4–6, mac at 7–12 and hardware_num at 13–14.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ST_DEVICE_INFO
    {
        public ST_VERSION version;
        public byte custom_num;
        public byte class_num;
        public byte device_num;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] mac;
        private UInt16 hardware_num;      //硬件ID
    };

    /// <summary>
    /// Four bytes in order with no padding; st_version has the same layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ST_VERSION
    {
        public byte version;
        public byte version2;
        public byte version3;
        public byte version4;
    };

    /// <summary>
    /// No padding arises here: the two 260-byte buffers are followed by nVendorNum at offset 520
    /// and nProductNum at 522, for 524 bytes.
    /// </summary>
    public struct USB_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] szDevPath;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] szDevName;
        public ushort nVendorNum;
        public ushort nProductNum;
    }

    /// <summary>
    /// Codes run from 0 (VoteBegin) to 26 (GetMassMac). The blank line before UpdateSearch does not
    /// reset numbering, so UpdateSearch is 24.
    /// </summary>
    public enum cmdId : int
    {
        VoteBegin,
        VoteMulti,
        VotePoll,
        VoteEnd,
        WriteBegin,
        WriteEnd,
        SyncBegin,
        SyncEnd,
        UpdateStop,
        GetConfig,
        DongleVersion,
        DongleScanStart,
        DongleScanStop,
        DongleDisconnect,
        VoteAnswer,
        EnterUsb,
        ExitUsb,
        AdjustMode,
        GetMac,
        GetNodeInfo,
        ModuleVersion,
        GetDeviceID,
        SearchMode,
        SwitchMode,

        UpdateSearch,
        UpdateWifi,
        GetMassMac,
    }

    /// <summary>
    /// ADJUST_SUCCESSED is 0, ADJUST_FAILED 1 and ADJUST_TIMEOUT 2.
    /// </summary>
    public enum eAdujstResult : int
    {
        ADJUST_SUCCESSED = 0,
        ADJUST_FAILED,
        ADJUST_TIMEOUT,
    }

    /// <summary>
    /// Values from Elite onward continue from TelmeVex_P7 = 1, so Elite = 2. Reordering or inserting
    /// a member renumbers everything after it and breaks the byte in st_ble_device.device_type.
    /// </summary>
    public enum eDeviceType : int
    {
        Unknow = 0,          // 未知
        TelmeVex_P7 = 1,     // Elite(P7)
        Elite,
        Elite_Plus,          // EliteS(P8)
        TelmeVex_P1,         // P1
        Elite_Plus_New,   //同P7、P8(P8 Old)
        T8A,
        Elite_XY,
        J0_A5,
        Gateway,
        Dongle,
        J0_A4,
        T9A,
        X8,
        T7PL,
        T7E_TS,
        T7_TS,
        T7_XGL,

        /// <summary>
        /// Numbering carries on across the blank line, so T9_J0 is 18.
        /// </summary>
        T9_J0,
        J0_A4_P,
        T9E,
        J0_T9,
        T7_CY,
        D1_CY,

        /// <summary>
        /// C7 is 24, continuing after D1_CY = 23.
        /// </summary>
        C7,
        W7,
        S7_JD,// 板凳 弧度头弯头
        DM6,
        T7A,            //7A U头
        T7_HI,//普通T7B
        T8B,
        T9B_YD,
        T7B_HF, //带通信端口的
        X8E_A5,                 // X8 精英版
        T9W,    //S7宽屏笔
        T8C,
        S7_SD,  //S7凿子型号
        T7E,    //同T7系列传感器，3.7V电池
        T7E_HFHH,   //产品型号是T8B,传感器同T7B
        S7_JD_M3,
        P1_CX_M3,            // P1 M3 小白板，使用19号码管大传感器
        T9A_EN,       // T9A 主控和后盖降低功耗
        T9W_TY,    // T9W板凳笔
        T9B_YD2,    //DM6衍生的T9B YD， 弧度弯头，双传感器(因为版本号问题与T9B_YD冲突)
        S1_DE,  // S1笔触屏，带导航轨迹
        J7E,    // J7E
        J7B_HF, // J7B_HF
        J7B_ZY,
        T8S,

        J7B,
    }

    /// <summary>
    /// Values run from BLE_STANDBY = 0 to DONGLE_DFU = 8, and the blank lines do not break the
    /// sequence.
    /// </summary>
    public enum eDongleStatus : int
    {
        BLE_STANDBY,
        BLE_SCANNING,
        BLE_CONNECTING,
        BLE_CONNECTED,

        BLE_ACTIVE_DISCONNECT,
        BLE_RECONNECTING,
        BLE_LINK_BREAKOUT,
        BLE_DFU_START,

        DONGLE_DFU,
    }

    /// <summary>
    /// Explicit codes fall in two ranges, 0x01–0x05 and 0x20–0x25. Values 0x06–0x1F are not
    /// assigned to any member.
    /// </summary>
    public enum eKeyPress : int
    {
        CLICK = 0x01,
        DBCLICK = 0x02,
        PAGEUP = 0x03,
        PAGEDOWN = 0x04,
        CREATEPAGE = 0x05,

        PAGEUPCLICK = 0x20,
        PAGEUPDBCLICK = 0x21,
        PAGEUPPRESS = 0x22,

        PAGEDOWNCLICK = 0x23,
        PAGEDOWNDBCLICK = 0x24,
        PAGEDOWNPRESS = 0x25,
    }

    /// <summary>
    /// The high nibble is 0x1 for the plain states and 0x2 for the SIDE ones. The low bit separates
    /// suspend from write, so PEN_WRITE 0x11 is PEN_SUSPEND 0x10 with bit 0 set; PEN_LEAVE is 0.
    /// </summary>
    public enum ePenStatus : int
    {
        PEN_LEAVE = 0x00,
        PEN_SUSPEND = 0x10,
        PEN_WRITE = 0x11,
        PEN_SIDE_SUSPEND = 0x20,
        PEN_SIDE_WRITE = 0x21,
    }

    /// <summary>
    /// ERROR_SLAVE_NONE is 0 and the OTA errors follow as 1 through 5.
    /// </summary>
    public enum eSlaveError : int
    {
        ERROR_SLAVE_NONE,
        ERROR_OTA_FLOW_NUM,
        ERROR_OTA_LEN,
        ERROR_OTA_CHECKSUM,
        ERROR_OTA_STATUS,
        ERROR_OTA_VERSION,
    }

    /// <summary>
    /// Packed to 7 bytes: deviceIndex, then the 6-byte res array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct multi_vote_result
    {
        public byte deviceIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] res;
    }

    /// <summary>
    /// Three bytes with no padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct node_status
    {
        public byte device_status;
        public byte battery_level;
        public byte note_num;
    };


    /// <summary>
    /// Packed to 17 bytes: note_identifier at 0–1, page_id 2, note_id 3, flash_erase_flag 4,
    /// note_head_start 5, note_start_sector 6–7, note_len 8–11 and note_time 12–16. Multi-byte
    /// fields are read in the host's byte order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct note_header_info
    {
        public UInt16 note_identifier;  //用于数据头校验
        public byte page_id;
        public byte note_id;
        public byte flash_erase_flag;  //擦写标志

        public byte note_head_start;   //数据头开始扇区偏移量			
        public UInt16 note_start_sector;//数据开始扇区偏移量，保留

        public UInt32 note_len;       //数据长度
        public rtc_info note_time;
    };

    /// <summary>
    /// Five single bytes with no padding, so each date or time part holds only 0–255.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct rtc_info
    {
        public byte note_time_year;
        public byte note_time_month;
        public byte note_time_day;

        public byte note_time_hour;
        public byte note_time_min;
    };

    /// <summary>
    /// Packed to 28 bytes: num, rssi and match at offsets 0–2, addr at 3–8, device_name at 9–26 and
    /// device_type at 27.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct st_ble_device
    {
        public byte num;
        public byte rssi;
        public byte match;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] addr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] device_name;
        /// <summary>
        /// Read it by casting to eDeviceType. The largest member, J7B, is 49, so every member fits
        /// in this byte.
        /// </summary>
        public byte device_type;        // 对应枚举eDeviceType
    }

    /// <summary>
    /// Same layout as ST_VERSION, but the two are distinct types, so converting between them means
    /// copying the fields one by one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct st_version
    {
        public byte version;
        public byte version2;
        public byte version3;
        public byte version4;
    };


}
