/*
 * Kinds of pen an IPen reports; N2Impl returns N2.
 */
namespace TELNERIO.Device.Pen.Impl
{
    /// <summary>
    /// 笔类型
    /// </summary>
    public enum PenType
    {
        无,
        N2,
        罗博,
        和教育
    }
}
