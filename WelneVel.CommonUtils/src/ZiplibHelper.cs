using Ionic.Zip;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// Zip helpers over DotNetZip.
    /// </summary>
    public static class ZiplibHelper
    {
        /// <summary>
        /// Extracts every entry of the zip into the folder, overwriting files; password may be null.
        /// </summary>
        public static void UnZipFile(string zipPath, string folder, string password)
        {
            using (var zip = ZipFile.Read(zipPath))
            {
                zip.Password = password;
                zip.ExtractAll(folder, ExtractExistingFileAction.OverwriteSilently);
            }
        }
    }
}
