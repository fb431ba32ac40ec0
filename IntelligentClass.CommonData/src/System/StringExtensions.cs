/*
 * Extension helpers for UTF-8, hex and Base64 conversion, SHA-256, MD5 and HMAC hashing, GZip
 * compression, AES encryption and decryption, and URL string joining. Several return null for null
 * or empty input instead of throwing. The string overloads of the hashes run through ToUTF8Bytes
 * first, so an empty string hashes to null rather than to the hash of no bytes. The Base64, HMAC
 * and AES helpers hand their input straight to the framework and let its exceptions through. The
 * two CBC AES methods both derive the IV from the MD5 of the key, so decrypting needs only the
 * same key.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace System
{
    /// <summary>
    /// 字符串静态帮助类
    /// </summary>
    public static class StringExtensions
    {
        #region 文本处理相关方法

        /// <summary>
        /// 用utf8转换成字节数组
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static byte[] ToUTF8Bytes(this string val)
        {
            // Null and empty text both give null rather than an empty array. ToSHA256Bytes and
            // ToMD5Bytes rely on this to return null for empty text.
            if (!string.IsNullOrEmpty(val))
            {
                return Encoding.UTF8.GetBytes(val);
            }
            return null;
        }

        /// <summary>
        /// 用UTF8转成字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToUTF8String(this byte[] bytes)
        {
            // The reverse conversion also returns null for a null or zero-length array.
            if (bytes != null && bytes.Length > 0)
            {
                return Encoding.UTF8.GetString(bytes);
            }
            return null;
        }
        /// <summary>
        /// 字节数组转成16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes)
        {
            if (bytes != null && bytes.Length > 0)
            {
                // BitConverter writes bytes as dash-separated uppercase pairs, so {0x0A, 0xFF}
                // becomes "0A-FF", then "0AFF" once the dashes are removed. Null or empty input
                // gives null.
                return BitConverter.ToString(bytes).Replace("-", "");
            }
            return null;
        }
        /// <summary>
        /// 字节数组转成小写16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToLHexString(this byte[] bytes)
        {
            // The null-conditional calls keep null input null; {0x0A, 0xFF} becomes "0aff".
            return bytes?.ToHexString()?.ToLower();
        }
        /// <summary>
        /// 字节数组转成大写16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToUHexString(this byte[] bytes)
        {
            return bytes?.ToHexString()?.ToUpper();
        }

        /// <summary>
        /// 16进制字符串转成字节数组
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static byte[] HexStringToBytes(this string hexStr)
        {
            if (string.IsNullOrEmpty(hexStr)) return null;
            // Each byte takes two characters, so an odd-length string drops its last character:
            // "ABC" gives the single byte 0xAB. A pair that is not valid hex makes Convert.ToByte
            // throw FormatException.
            int byteCount = hexStr.Length / 2;
            byte[] bytes = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                bytes[i] = Convert.ToByte(hexStr.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// 运用sha256加密获取字节
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] ToSHA256Bytes(this byte[] bytes)
        {
            // Unlike the MD5 helper, this makes no empty check. An empty array is hashed normally,
            // and null is passed straight to ComputeHash; the result is 32 bytes.
            return new SHA256Managed().ComputeHash(bytes);
        }
        /// <summary>
        /// 使用UTF8编码将字符串转成字节数组至sha256加密获取字节数组
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] ToSHA256Bytes(this string str)
        {
            byte[] buffer = str.ToUTF8Bytes();
            // ToUTF8Bytes returns null for null or empty text, and that null is returned as is
            // instead of being hashed.
            if (buffer == null) return null;
            return buffer.ToSHA256Bytes();
        }

        /// <summary>
        /// md5加密
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] ToMD5Bytes(this byte[] bytes)
        {
            // Returns the 16-byte MD5 hash, or null for a null or empty array. The AES helpers use
            // this to build their IV from the key.
            if (bytes != null && bytes.Length > 0)
            {
                return new MD5CryptoServiceProvider().ComputeHash(bytes);
            }
            return null;
        }
        /// <summary>
        /// Md5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] ToMD5Bytes(this string str)
        {
            // Follows the same null rule as the string overload of ToSHA256Bytes.
            byte[] buff = str.ToUTF8Bytes();
            if (buff == null) return null;
            return buff.ToMD5Bytes();
        }

        /// <summary>
        /// 字节码转换成Base64字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToBase64String(this byte[] bytes)
        {
            // There is no null check: the value goes straight to Convert, so null throws
            // ArgumentNullException.
            return Convert.ToBase64String(bytes) ;
        }

        /// <summary>
        /// Base64字符串转换成字节码
        /// </summary>
        /// <param name="base64Str"></param>
        /// <returns></returns>
        public static byte[] ToBase64Bytes(this string base64Str)
        {
            // Malformed Base64 makes Convert.FromBase64String throw FormatException.
            return Convert.FromBase64String(base64Str);
        }

        /// <summary>
        /// 获取HMAC-SHA1加密后的字节
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static byte[] ToHMACSHA1(this byte[] bytes, byte[] secretKey)
        {
            // The HMAC object is disposed after a single hash. The result is 20 bytes here for
            // SHA-1 and 32 bytes for SHA-256 below.
            using (var hmac = new HMACSHA1(secretKey))
            {
                return hmac.ComputeHash(bytes);
            }
        }
        /// <summary>
        /// 获取HMAC-SHA256加密后的字节
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="secretKey"></param>
        /// <returns></returns>
        public static byte[] ToHMACSHA256(this byte[] bytes, byte[] secretKey)
        {
            using (var hmac = new HMACSHA256(secretKey))
            {
                return hmac.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// 获取字符串UTF8编码格式
        /// </summary>
        /// <param name="msgBytes"></param>
        /// <returns></returns>
        public static string GetUtf8String(this byte[] msgBytes)
        {
            // Encoding.UTF8 replaces invalid byte sequences with U+FFFD rather than throwing, so
            // the fallback text is returned mainly when msgBytes is null.
            string str = null;
            try
            {
                //UTF8编码格式字符串
                str = Encoding.UTF8.GetString(msgBytes);
            }
            catch
            {
                str = "非UTF8字符串";
            }
            return str;
        }

        /// <summary>
        /// 将byte[]转成16进制的形式
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetHexString(this byte[] bytes)
        {
            // Lowercase hex through the x2 format, like ToLHexString, but null and empty arrays
            // give an empty string rather than null; {0x0A, 0xFF} gives "0aff".
            string str = string.Empty;
            if (bytes != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    sb.Append(bytes[i].ToString("x2"));
                }
                str = sb.ToString();
            }
            return str;
        }

        /// <summary>
        /// 使用GZip进行字节压缩
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] ToCompressBytes(this byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true so the memory stream stays usable after the GZip stream
                // closes. The GZip stream must be closed before ToArray, because closing writes
                // the final compressed block and footer; calling ToArray first would return
                // truncated data.
                Stream zipStream = new GZipStream(stream, CompressionMode.Compress, true);
                zipStream.Write(bytes, 0, bytes.Length);
                zipStream.Close();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 使用GZip解压缩字节码
        /// </summary>
        /// <param name="compressBytes"></param>
        /// <returns></returns>
        public static byte[] ToDecompressBytes(this byte[] compressBytes)
        {
            byte[] bytes = null;
            using (MemoryStream outStream = new MemoryStream())
            {
                using (MemoryStream inStream = new MemoryStream(compressBytes))
                {
                    try
                    {
                        // Any failure here, such as input that is not GZip data or is truncated,
                        // is caught and turned into a null result instead of an exception. A null
                        // compressBytes throws earlier, when the input stream is built outside the
                        // try.
                        Stream zipStream = new GZipStream(inStream, CompressionMode.Decompress);
                        zipStream.CopyTo(outStream);
                        zipStream.Close();
                        bytes = outStream.ToArray();
                    }
                    catch (Exception)
                    {
                        bytes = null;
                    }
                }
            }
            return bytes;
        }

        /// <summary>
        /// 对字节进行AES加密
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="aesKey"></param>
        /// <returns></returns>
        public static byte[] ToAESEncryptBytes(this byte[] bytes, byte[] aesKey)
        {
            byte[] encrypt = null;
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    // The IV is the 16-byte MD5 of the key, which matches the AES block size, so
                    // the same data and key always give the same ciphertext. The key must be 16,
                    // 24 or 32 bytes or the Key setter throws, and the catch rethrows every
                    // exception unchanged.
                    aes.IV = aesKey.ToMD5Bytes();
                    //CBC 和 PKCS7Padding
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    //创建对称加密的转换器
                    var transform = aes.CreateEncryptor(aes.Key, aes.IV);
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // Disposing the CryptoStream flushes the last block with PKCS7 padding, so
                        // ToArray runs only after this using block ends. With this padding, 20
                        // input bytes become 32 bytes of ciphertext, and 32 input bytes become 48.
                        using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(bytes, 0, bytes.Length);
                        }
                        encrypt = memoryStream.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }
            return encrypt;
        }

        /// <summary>
        /// 对字节进行AES加密解密
        /// </summary>
        /// <param name="encryptBytes"></param>
        /// <param name="aesKey"></param>
        /// <returns></returns>
        public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey)
        {
            // Decrypts the whole array; null input throws NullReferenceException when its Length
            // is read.
            return encryptBytes.ToAESDecryptBytes(aesKey, 0, encryptBytes.Length);
        }
        /// <summary>
        /// 对字节进行AES加密解密
        /// </summary>
        /// <param name="encryptBytes"></param>
        /// <param name="aesKey"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static byte[] ToAESDecryptBytes(this byte[] encryptBytes, byte[] aesKey, int index, int count)
        {
            byte[] decrypt = null;
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    // Uses the same MD5-of-key IV as ToAESEncryptBytes, so the key alone is enough
                    // to reverse that method's output.
                    aes.IV = aesKey.ToMD5Bytes();
                    // CBC 和 PKCS7Padding
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    ICryptoTransform transform = aes.CreateDecryptor(aes.Key, aes.IV);
                    //创建对称解密的转换器
                    using (var memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                        {
                            // Only count bytes starting at index are decrypted, so ciphertext
                            // sitting inside a larger buffer needs no copying. A wrong key or bad
                            // padding makes the flush at the end of this using block throw
                            // CryptographicException.
                            cryptoStream.Write(encryptBytes, index, count);
                        }
                        decrypt = memoryStream.ToArray();
                    }
                }
            }
            catch
            {
                throw;
            }
            return decrypt;
        }

        /// <summary>
        /// AESECB_PKCS7p5p加密解密板
        /// </summary>
        /// <param name="enBytes"></param>
        /// <param name="keyBytes"></param>
        /// <returns></returns>
        public static byte[] ToAESDecryptECB_PKCS7(this byte[] enBytes, byte[] keyBytes)
        {
            byte[] decrypt = null;
            try
            {
                // ECB needs no IV. The whole input is decrypted in one TransformFinalBlock call,
                // which also removes the PKCS7 padding, and the key length rules are the same as
                // for the CBC methods.
                RijndaelManaged rDel = new RijndaelManaged();
                rDel.Key = keyBytes;
                rDel.Mode = CipherMode.ECB;
                rDel.Padding = PaddingMode.PKCS7;
                ICryptoTransform ictD = rDel.CreateDecryptor();
                decrypt = ictD.TransformFinalBlock(enBytes, 0, enBytes.Length);
            }
            catch
            {
                throw;
            }
            return decrypt;
        }


        /// <summary>
        /// Url 获取主机部分前缀 (如http://host.example:8080/api/v1/ 返回 http://host.example:8080)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetPrefixUrl(this string val)
        {
            if (val.Length < 9) return val;
            var start = val.IndexOf('/', 8);
            if (start < 0) return val;
            return val.Substring(0, start);
        }

        /// <summary>
        /// Url拼接
        /// </summary>
        /// <param name="val"></param>
        /// <param name="append">  /cms/push/ppt 或者 cms/push/ppt</param>
        /// <returns></returns>
        public static string UrlCombine(this string val, string append)
        {
            if (string.IsNullOrEmpty(val)) return append;
            if (string.IsNullOrEmpty(append)) return val;
            return val.TrimEnd('/') + "/" + append.TrimStart('/');
        }
        #endregion
    }
}
