/*
 * Encrypts and decrypts buffers of any length with RSA by cutting them into blocks the key can
 * take and joining the per-block results. The key pair comes from a named CSP key container, which
 * the provider creates with a new key pair when it does not exist yet. Decryption therefore needs
 * the container that holds the same key pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace TELNERIO.Toolkit.Encrypt
{
    /// <summary>
    /// RSA（PKCS#1 v1.5）分块加解密，密钥对保存在指定名称的密钥容器中
    /// </summary>
    public static class RSAEncryptAndDecryptHelper
    {
        public const string DefaultKeyContainerName = "TELNERIO.Toolkit.RSA";

        private static RSACryptoServiceProvider Open(string keyContainerName)
        {
            return new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = keyContainerName });
        }

        public static byte[] Encrypt(byte[] data, string keyContainerName)
        {
            using (RSACryptoServiceProvider rsa = Open(keyContainerName))
            {
                // PKCS#1 v1.5 padding takes 11 bytes, so a 1024-bit key encrypts at most 117 bytes
                // per block. Each block yields 128 bytes, so 300 bytes in become 3 blocks and 384
                // bytes out.
                return Transform(data, rsa.KeySize / 8 - 11, block => rsa.Encrypt(block, false));
            }
        }

        public static byte[] Decrypt(byte[] data, string keyContainerName)
        {
            using (RSACryptoServiceProvider rsa = Open(keyContainerName))
            {
                // Each ciphertext block is exactly the key size in bytes, which matches what
                // Encrypt wrote.
                return Transform(data, rsa.KeySize / 8, block => rsa.Decrypt(block, false));
            }
        }

        private static byte[] Transform(byte[] data, int blockSize, Func<byte[], byte[]> transform)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                for (int offset = 0; offset < data.Length; offset += blockSize)
                {
                    // The last block may be shorter than blockSize; an empty input produces an
                    // empty output.
                    byte[] block = new byte[Math.Min(blockSize, data.Length - offset)];
                    Buffer.BlockCopy(data, offset, block, 0, block.Length);
                    byte[] result = transform(block);
                    ms.Write(result, 0, result.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
