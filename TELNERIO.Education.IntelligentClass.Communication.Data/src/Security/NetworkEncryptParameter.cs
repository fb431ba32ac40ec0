/*
 * Exposes the fixed key and IV for packet encryption as get-only static properties over static
 * byte arrays.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data.Security
{
    public static class NetworkEncryptParameter
    {
        /// <summary>
        /// 数据包加密密文
        /// </summary>
        private static byte[] interactiveClassDesEncryptKey={ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Returns the stored array itself, so every caller shares the same bytes. The eight-byte
        /// key and IV lengths match DES's key and block size.
        /// </summary>
        public static byte[] InteractiveClassDesEncryptKey
        {
            get { return NetworkEncryptParameter.interactiveClassDesEncryptKey; }
        }

        /// <summary>
        /// 数据包加密向量
        /// </summary>
        private static byte[] interactiveClassDesEncryptIV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static byte[] InteractiveClassDesEncryptIV
        {
            get { return NetworkEncryptParameter.interactiveClassDesEncryptIV; }
        }
    }
}
