/*
 * Encrypts or decrypts a whole buffer in one call with DES, using the provider defaults of CBC
 * mode and PKCS7 padding; each call builds and disposes its own provider and transform.
 */
using System.Security.Cryptography;

namespace TELNERIO.Toolkit.Encrypt
{
    /// <summary>
    /// DES（CBC，PKCS7填充）加解密，密钥和向量均为8字节
    /// </summary>
    public static class DESEncryptAndDecryptHelper
    {
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform transform = des.CreateEncryptor(key, iv))
            {
                // Padding grows the ciphertext to the next multiple of 8 bytes, so 10 bytes in
                // give 16 out and 16 bytes in give 24.
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform transform = des.CreateDecryptor(key, iv))
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
