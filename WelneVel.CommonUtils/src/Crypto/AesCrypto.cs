using System.IO;
using System.Security.Cryptography;

namespace WelneVel.CommonUtils.Crypto
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) with the IV written in front of the cipher text.
    /// </summary>
    public static class AesCrypto
    {
        /// <summary>
        /// The key length picks the AES variant; a 32-byte key gives AES-256. Each call gets a
        /// fresh random IV.
        /// </summary>
        public static byte[] Encrypt(byte[] bytes, byte[] key)
        {
            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                aes.Key = key;
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    // Disposing the CryptoStream writes the padded final block, so output is read
                    // only after it: 20 bytes in give 16 of IV plus 32 of cipher.
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decrypt(byte[] bytes, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // The first block, 16 bytes, is the IV; shorter input throws.
                var iv = new byte[aes.BlockSize / 8];
                System.Array.Copy(bytes, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(bytes, iv.Length, bytes.Length - iv.Length);
                }
            }
        }
    }
}
