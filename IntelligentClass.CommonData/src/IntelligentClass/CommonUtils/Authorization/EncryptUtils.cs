/*
 * Converts strings and bytes to and from Base64, DES and TripleDES forms, and hashes them with
 * MD5, all through static methods with no instance state. The one-argument Base64 and MD5 string
 * overloads pass UTF-8 to the overload that takes an Encoding. DES3EncryptEx and DES3DecryptEx
 * build a key on each call: 8 random bytes, such as those from GenRandom, are encrypted with GK,
 * inverted by change, and appended to the random bytes by byteMerger. Both sides must pass the
 * same random bytes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IntelligentClass.CommonUtils.Authorization
{
    public class EncryptUtils
    {

        /// <summary>
        /// Base64加密
        /// </summary>
        /// <param name="input">要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public static string Base64Encrypt(string input)
        {
            return Base64Encrypt(input, new UTF8Encoding());
        }
        /// <summary>
        /// Base64加密
        /// </summary>
        /// <param name="input">要加密的字符串</param>
        /// <param name="encode">字符的编码</param>
        /// <returns>加密后的字符串</returns>
        public static string Base64Encrypt(string input, Encoding encode)
        {
            // Every 3 input bytes become 4 characters, with '=' padding at the end; "ab" in UTF-8
            // gives "YWI=".
            return Convert.ToBase64String(encode.GetBytes(input));
        }

        /// <summary>
        /// Base64解密
        /// </summary>
        /// <param name="input">要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public static string Base64Decrypt(string input)
        {
            return Base64Decrypt(input, new UTF8Encoding());
        }

        /// <summary>
        /// Base64解密
        /// </summary>
        /// <param name="input">要解密的字符串</param>
        /// <param name="encode">字符的编码</param>
        /// <returns>解密后的字符串</returns>
        public static string Base64Decrypt(string input, Encoding encode)
        {
            // Invalid Base64 throws a FormatException here, unlike DESDecrypt, which returns null
            // for it.
            return encode.GetString(Convert.FromBase64String(input));
        }

        /// <summary>  
        /// DES加密  
        /// </summary>  
        /// <param name="data"></param>  
        /// <param name="key"></param>  
        /// <param name="iv"></param>  
        /// <returns></returns>  
        public static string DESEncrypt(string data, string key, string iv)
        {
            // DES needs an 8-byte key and an 8-byte IV, so both strings must be 8 ASCII
            // characters. Encoding.ASCII turns non-ASCII characters into '?'.
            var bKey = Encoding.ASCII.GetBytes(key);
            var bIV = Encoding.ASCII.GetBytes(iv);
            var cryptoProvider = new DESCryptoServiceProvider();

            var result = new System.IO.MemoryStream();
            var enStream = new CryptoStream(result, cryptoProvider.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write);
            var stWriter = new System.IO.StreamWriter(enStream);
            stWriter.Write(data);
            // The writer's buffered text must reach the CryptoStream before FlushFinalBlock pads
            // and closes the cipher; otherwise that text is left out.
            stWriter.Flush();
            enStream.FlushFinalBlock();
            stWriter.Flush();

            // GetBuffer can return more bytes than were written, so only Length bytes are encoded.
            // For example, 8 bytes of text pad to 16 bytes, which become 24 Base64 characters.
            return Convert.ToBase64String(result.GetBuffer(), 0, (int)result.Length);
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <returns></returns>
        public static string DESDecrypt(string data, string key, string iv)
        {
            var bKey = Encoding.ASCII.GetBytes(key);
            var bIV = Encoding.ASCII.GetBytes(iv);
            byte[] bysEd;
            try
            {
                bysEd = Convert.FromBase64String(data);
            }
            catch (Exception)
            {
                // Only a Base64 error becomes null; a bad key or a padding error thrown later is
                // not caught.
                return null;
            }
            var cryptoProvider = new DESCryptoServiceProvider();
            var mStreamIn = new System.IO.MemoryStream(bysEd);
            var enStream = new CryptoStream(mStreamIn, cryptoProvider.CreateDecryptor(bKey, bIV), CryptoStreamMode.Read);
            var strReader = new System.IO.StreamReader(enStream);

            return strReader.ReadToEnd();
        }

        /// <summary>
        /// MD5加密 
        /// </summary>
        /// <param name="input">要加密的字符串</param>       
        public static string MD5Encrypt(string input)
        {
            return MD5Encrypt(input, new UTF8Encoding());
        }
        /// <summary>
        /// MD5加密 
        /// </summary>
        /// <param name="input">要加密的字符串</param>
        /// <param name="encode">字符的编码</param>   
        public static string MD5Encrypt(string input, Encoding encode)
        {
            var md5CryptoService = new MD5CryptoServiceProvider();
            var bytes = md5CryptoService.ComputeHash(encode.GetBytes(input));
            // The 16-byte digest is returned as 24 Base64 characters, not as hex like the stream
            // overload returns.
            return Convert.ToBase64String(bytes);
        }

       /// <summary>
       /// 文件的Md5加密
       /// </summary>
       /// <param name="stream"></param>
       /// <returns></returns>
        public static string MD5Encrypt(System.IO.Stream stream)
        {
            // ComputeHash reads from the stream's current position to its end, so callers must set
            // the position first.
            var md5CryptoService = MD5.Create();
            var bytes = md5CryptoService.ComputeHash(stream);
            var sb = new StringBuilder();
            foreach (var b in bytes)
            {
                // Each byte becomes two lowercase hex digits, 32 characters in all; 0x0A becomes
                // "0a".
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// MD5加密16位 
        /// </summary>
        /// <param name="input">要加密的字符串</param>
        /// <param name="encode">字符的编码</param>
        /// <returns></returns>
        public static string MD5Encrypt16(string input, Encoding encode)
        {
            var md5CryptoService = new MD5CryptoServiceProvider();
            var bytes = md5CryptoService.ComputeHash(encode.GetBytes(input));
            // Only digest bytes 4 to 11 are kept. BitConverter writes uppercase pairs like
            // "0A-1B", so removing the dashes leaves 16 uppercase hex characters.
            return BitConverter.ToString(bytes, 4, 8).Replace("-", "");
        }

        #region DES3Encrypt

        public static byte[] DES3Encrypt(byte[] data, byte[] key)
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            // TripleDES accepts only 16- or 24-byte keys; any other length throws when Key is set.
            provider.Key = key;
            provider.Mode = CipherMode.ECB;
            provider.Padding = PaddingMode.PKCS7;

            // PKCS7 always adds padding: 5 bytes become 8, and 8 bytes become 16.
            return provider.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] DES3Decrypt(byte[] data, byte[] key)
        {
            TripleDESCryptoServiceProvider provider = new TripleDESCryptoServiceProvider();
            provider.Key = key;
            provider.Mode = CipherMode.ECB;
            provider.Padding = PaddingMode.PKCS7;

            return provider.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
        }


        public static byte[] change(byte[] bytes)
        {
            // Writing to a new array leaves the input unchanged. Each byte is inverted, so 0x0F
            // becomes 0xF0, and applying change twice restores the bytes.
            byte[] destinationArray = new byte[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                byte value = bytes[i];
                destinationArray[i] = (byte)~value;
            }
            return destinationArray;
        }

        public static byte[] byteMerger(byte[] byte_1, byte[] byte_2)
        {
            byte[] buffer = new byte[byte_1.Length + byte_2.Length];
            Buffer.BlockCopy(byte_1, 0, buffer, 0, byte_1.Length);
            Buffer.BlockCopy(byte_2, 0, buffer, byte_1.Length, byte_2.Length);
            return buffer;
        }

        public static string DES3EncryptEx(byte[] byteRandom, byte[] data)
        {
            // With 8 random bytes, encryption pads them to 16, change keeps 16, and the merge
            // gives 8 + 16 = 24 key bytes. With 16 random bytes the key would be 16 + 24 = 40
            // bytes, which is rejected.
            byte[] datacase = change(DES3Encrypt(byteRandom, GK));
            byte[] keycase = byteMerger(byteRandom, datacase);
            byte[] encresult = DES3Encrypt(data, keycase);

            return Convert.ToBase64String(encresult);
        }

        public static string DES3DecryptEx(byte[] byteRandom, byte[] data)
        {
            byte[] datacase = change(DES3Encrypt(byteRandom, GK));
            byte[] keycase = byteMerger(byteRandom, datacase);
            // The key is derived exactly as in DES3EncryptEx. data must be raw ciphertext, so
            // Base64 text from DES3EncryptEx has to be decoded first.
            byte[] encresult = DES3Decrypt(data, keycase);

            return Encoding.UTF8.GetString(encresult);
        }

        #endregion


        /// <summary>
        /// Base64随机数加密
        /// </summary>
        public static string GenRandom()
        {
            return GenRandom(out byte[] data);
        }
        public static string GenRandom(out byte[] data)
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                data = new byte[8];
                // 8 random bytes encode to 12 Base64 characters ending in one '='.
                rng.GetBytes(data);
                return Convert.ToBase64String(data);
            }
        }


        /// <summary>
        /// Both Ex methods read this array on every call, so changing its contents changes every
        /// derived key.
        /// </summary>
        public static byte[] GK = new byte[]
        {
            0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08,
            0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10,
            0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18
        };
    }
}
