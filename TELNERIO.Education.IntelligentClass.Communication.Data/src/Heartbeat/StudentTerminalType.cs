/*
 * Numbers the student terminal kinds from 1 to 6; no member has the value 0, so
 * default(StudentTerminalType) matches none of them.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 学生终端类型
    /// Pc=1，Pad=2，Phone=3，中控编号=4，PadHD=5（HD终端）；蓝牙手宝排在其后
    /// </summary>
    public enum StudentTerminalType
    {
        Pc = 1,
        Pad = 2,
        Phone = 3,
        CentralControl = 4,
        PadHD = 5,
        BluetoothPen = 6
    }
}
