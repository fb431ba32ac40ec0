using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace WelneVel.CommonUtils.Security
{
    public static class MD5Tool
    {
        /// <summary>
        /// Lower-case hex MD5 of the file's content.
        /// </summary>
        public static string EncryptFile(string filePath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }
    }
}
