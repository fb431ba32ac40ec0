/*
 * XORs each byte with a fixed ASCII key that repeats along the data. The enhanced variant also
 * XORs each byte with the previous ciphertext byte, so one changed input byte alters every
 * encrypted byte after it.
 */
namespace TELNERIO.Toolkit.Encrypt
{
    /// <summary>
    /// 按位异或：每个字节与循环使用的密钥字节异或，加密与解密相同
    /// </summary>
    public static class XOREncryptAndDecryptHelper
    {
        internal static readonly byte[] Key = System.Text.Encoding.ASCII.GetBytes("TELNERIO");

        public static byte[] Encrypt(byte[] data)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                result[i] = (byte)(data[i] ^ Key[i % Key.Length]);
            return result;
        }

        public static byte[] Decrypt(byte[] data)
        {
            return Encrypt(data);
        }
    }

    /// <summary>
    /// 增强异或：在密钥异或之外再与前一个密文字节异或（链式）
    /// </summary>
    public static class EnXOREncryptAndDecryptHelper
    {
        public static byte[] Encrypt(byte[] data)
        {
            byte[] result = new byte[data.Length];
            // The chain starts at 0, so the first byte gets only the key XOR.
            byte previous = 0;
            for (int i = 0; i < data.Length; i++)
                previous = result[i] = (byte)(data[i] ^ XOREncryptAndDecryptHelper.Key[i % XOREncryptAndDecryptHelper.Key.Length] ^ previous);
            return result;
        }

        public static byte[] Decrypt(byte[] data)
        {
            byte[] result = new byte[data.Length];
            byte previous = 0;
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ XOREncryptAndDecryptHelper.Key[i % XOREncryptAndDecryptHelper.Key.Length] ^ previous);
                // The chain uses the incoming ciphertext byte rather than the decoded one,
                // mirroring Encrypt, which chained on its own output.
                previous = data[i];
            }
            return result;
        }
    }
}
