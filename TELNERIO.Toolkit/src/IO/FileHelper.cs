/*
 * String helpers for file names: extracting the extension and replacing the characters the
 * platform rejects in file names.
 */
using System.IO;

namespace TELNERIO.Toolkit.IO
{
    public static class FileHelper
    {
        /// <summary>
        /// 文件名最后一个点起的扩展名（如".mp4"），没有时为空串
        /// </summary>
        public static string GetActualExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return string.Empty;
            int index = fileName.LastIndexOf('.');
            // A name with no dot gives an empty string. "a.tar.gz" gives ".gz", and a name with a
            // leading dot such as ".cfg" gives the whole name.
            return index < 0 ? string.Empty : fileName.Substring(index);
        }

        /// <summary>
        /// 把文件名中的非法字符（含路径分隔符）替换为replacement，得到只含名称的文件名
        /// </summary>
        public static string ValidFileName(string fileName, string replacement)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;
            foreach (char c in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c.ToString(), replacement);
            // Both slash kinds are replaced explicitly as well, and surrounding spaces are trimmed
            // after replacement.
            return fileName.Replace("/", replacement).Replace("\\", replacement).Trim();
        }
    }
}
