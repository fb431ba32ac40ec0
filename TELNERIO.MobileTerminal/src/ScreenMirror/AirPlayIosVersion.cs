namespace TELNERIO.MobileTerminal.ScreenMirror
{
    /// <summary>
    /// 无线投影的IOS系统类型
    /// </summary>
    public enum AirPlayIosVersion
    {
        /// <summary>
        /// 6.7.8系统
        /// </summary>
        V6_7_8 = 1,
        /// <summary>
        /// 9系统之后
        /// </summary>
        V9OrLater = 2
    }
}
