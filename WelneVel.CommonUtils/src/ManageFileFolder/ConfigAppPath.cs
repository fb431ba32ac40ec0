using System;
using System.IO;

namespace WelneVel.CommonUtils.ManageFileFolder
{
    /// <summary>
    /// Folder and file names of the app's data.
    /// </summary>
    public static class ConfigAppPath
    {
        public const string USERS = "Users";

        public const string FileName_TextbooksInfo = "TextbooksInfo.dat";

        public const string FileName_ChaptersInfo = "ChaptersInfo.dat";

        public const string FolderName_MyResource = "MyResource";

        /// <summary>
        /// The machine-wide data folder the setup program creates and opens to everyone.
        /// </summary>
        public static string RootPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "微课通");

        /// <summary>
        /// Working folder for downloads and other temporary files.
        /// </summary>
        public static string WelneVelTempDir { get; } = Path.Combine(Path.GetTempPath(), "WelneVel");

        /// <summary>
        /// Where downloaded resources are kept; set by the resource views.
        /// </summary>
        public static string MyResourcePath { get; set; } = Path.Combine(WelneVelTempDir, FolderName_MyResource);
    }
}
