/*
 * Numbers the interaction modes as 1 for one device and 2 for two; no member has the value 0.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 互动类型，例如单设备互动，双设备互动
    /// </summary>
    public enum RemoteControlType
    {
        SingleDevice = 1,
        DualDevice = 2
    }
}
