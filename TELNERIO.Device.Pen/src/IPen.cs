using System;
using System.Collections.Generic;
using TELNERIO.Device.Pen.Impl;

namespace TELNERIO.Device.Pen
{
    /// <summary>
    /// Buttons are compared by name, not by number. The values are implicit and follow the order of
    /// the members, so inserting a member in the middle renumbers everything after it.
    /// </summary>
    public enum ECommandType
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// 授课模式(开始)
        /// </summary>
        Start,
        /// <summary>
        /// 听课模式(暂停)
        /// </summary>
        Pause,
        /// <summary>
        /// 保存
        /// </summary>
        Save,
        /// <summary>
        /// 缩小
        /// </summary>
        ZoomOut,
        /// <summary>
        /// 放大
        /// </summary>
        ZoomIn,
        /// <summary>
        /// 实际大小
        /// </summary>
        ActualSize,
        /// <summary>
        /// 蓝色笔
        /// </summary>
        Blue,
        /// <summary>
        /// 黑色笔
        /// </summary>
        Black,
        /// <summary>
        /// 红色笔
        /// </summary>
        Red,
        /// <summary>
        /// 细笔
        /// </summary>
        Thin,
        /// <summary>
        /// 中间粗笔
        /// </summary>
        Middle,
        /// <summary>
        /// 粗笔
        /// </summary>
        Thick,
        /// <summary>
        /// 屏显推送(大屏幕课堂推送)
        /// </summary>
        ScreenBroadcast,
        /// <summary>
        /// 页面推送
        /// </summary>
        PagePush,
        /// <summary>
        /// 发布作业
        /// </summary>
        PublishHomework,
        /// <summary>
        /// 存档
        /// </summary>
        Archive,
        /// <summary>
        /// Each name ends in the RGB hex value of the ink colour it selects.
        /// </summary>
        Color_000000,
        Color_F93610,
        Color_3C6BF0,
        Color_FF2084,
        Color_FBCB26,
        Color_BDBDBD,
        Color_27E0C8,
        Color_9C3FCD,
        Color_FFFFFF,
        PPTNext,
        PPTPrevious,
        /// <summary>
        /// Each name ends in the RGB hex value of the background colour it selects.
        /// </summary>
        Bg_000000,
        Bg_FFFFFF,
        Bg_00FF00,
        Rotate,
        Erase,
        Pen,
        /// <summary>
        /// 结束录制
        /// </summary>
        FinishRecord,
        /// <summary>
        /// 画板：格子背景
        /// </summary>
        grid,
        /// <summary>
        /// 画板：黄色笔
        /// </summary>
        Write_Yellow,
        /// <summary>
        /// 画板：绿色笔
        /// </summary>
        Write_Green,
        /// <summary>
        /// 画板：蓝色笔
        /// </summary>
        Write_Blue,
        /// <summary>
        /// 画板：粉色笔
        /// </summary>
        Write_Pink,
        /// <summary>
        /// 画板：红色笔
        /// </summary>
        Write_Red,
        /// <summary>
        /// 画板：橙色笔
        /// </summary>
        Write_Orange,
        /// <summary>
        /// 画板：紫色笔
        /// </summary>
        Write_Purple,
        /// <summary>
        /// 画板：灰色笔
        /// </summary>
        Write_Grey
    }
    /// <summary>
    /// Common contract for all pen drivers. Points, commands and connection changes are delivered
    /// through events.
    /// </summary>
    public interface IPen
    {
        /// <summary>
        /// 笔的类型
        /// </summary>
        PenType PenType { get; }

        /// <summary>
        /// 是否连接
        /// </summary>
        bool IsConnceted { get; }

        /// <summary>
        /// 是否支持页面切换
        /// </summary>
        bool SupportSwitchPage { get; }

        /// <summary>
        /// 配置列表
        /// </summary>
        List<PenConfig> ConfigList { get; }

        /// <summary>
        /// 笔地址列表
        /// </summary>
        List<string> PenIdList { get; }

        /// <summary>
        /// 当前笔配置
        /// </summary>
        PenConfig CurrentConfig { get; }

        /// <summary>
        /// 请求输入密码
        /// </summary>
        event Action PasswordRequired;

        /// <summary>
        /// 笔连接
        /// </summary>
        event Action<IPen> Connected;

        /// <summary>
        /// 笔断开连接
        /// </summary>
        event Action<IPen> Disconnected;

        /// <summary>
        /// 电量变化事件
        /// </summary>
        event Action<bool, int> PowerChanged;

        /// <summary>
        /// 点数据收集
        /// </summary>
        event Action<PenPointModel> NewPenPoint;

        /// <summary>
        /// 按键命令
        /// </summary>
        event Action<ECommandType> NewCommand;

        void Dispose();

        /// <summary>
        /// The result comes back through resultFun, and it may be called later from a native
        /// callback instead of before this method returns.
        /// </summary>
        void VerifyPassword(string pwd,Action<bool> resultFun);

        void SetPenLedColorFun(UInt32 color);
    }
}
