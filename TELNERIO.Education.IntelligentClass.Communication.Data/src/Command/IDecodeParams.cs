/*
 * Carries decoder settings as plain settable values: DecodeWith, DecodeHeight, Fps and an opaque
 * DecodeParams byte array.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 解码器参数
    /// </summary>
    public interface IDecodeParams
    {
        int DecodeWith { get; set; }

        int DecodeHeight { get; set; }

        int Fps { get; set; }

        byte[] DecodeParams { get; set; }
    }
}
