using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// String helpers for paths, folders and text.
    /// </summary>
    public static class StringExtensions
    {
        public static string PathCombine(this string path, string append)
        {
            return Path.Combine(path, append);
        }

        /// <summary>
        /// Creates the folder when it is missing and returns its path.
        /// </summary>
        public static string CreateFolderIfNotExist(this string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        public static void DeleteFileIfExist(this string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GetMD5Hash(this string str)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Whether a file can be written in the folder.
        /// </summary>
        public static bool HasFolderAuth(this string folder)
        {
            try
            {
                var probe = Path.Combine(folder, Guid.NewGuid().ToString("N"));
                File.WriteAllBytes(probe, new byte[0]);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives Everyone full control of the folder, inherited by its files and subfolders.
        /// </summary>
        public static void AddEveryoneSecurity(this string folder)
        {
            var dInfo = new DirectoryInfo(folder);
            var dSecurity = dInfo.GetAccessControl();
            dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
        }

        /// <summary>
        /// Replaces the characters a file name may not hold with '_'.
        /// </summary>
        public static string ReplaceInvalidChar(this string fileName)
        {
            return string.Concat(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        public static string StringFormat(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
