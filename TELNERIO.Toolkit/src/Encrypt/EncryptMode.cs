/*
 * Numbers the payload encryption choices; 0 means the data is sent as it is.
 */
namespace TELNERIO.Toolkit.Encrypt
{
    /// <summary>
    /// 数据加密方式
    /// </summary>
    public enum EncryptMode
    {
        RawData = 0,
        XOR = 1,
        DES = 2,
        RSA = 3,
        EnXOR = 4
    }
}
