/*
 * Sorts file extensions into accepted resource kinds and exposes one shared GlobalConstant
 * instance. GlobalMethod's three checks each strip dots from both ends and lowercase the input
 * before matching a fixed list, so ".MP4" and "mp4" are treated alike. The audio and video lists
 * are subsets of the list in IsValidResouce, which also accepts image types, "swf" and "tir".
 * GlobalConstant has no members beyond Default, which returns an instance created when the type is
 * initialized.
 */
using WelneVel.App.Common;
using WelneVel.CommonUtils;

namespace WelneVel.App.Core
{
    public static class GlobalMethod
    {
        #region MetaData.ResourceType分类

        public static bool IsValidResouce(string ext)
        {
            // Trim removes every leading and trailing '.', so "..JPG" becomes "jpg"; a null ext
            // throws here instead of returning false.
            var e = ext.Trim(trimChars: '.').ToLower();

            switch (e)
            {
                case "jpg":
                case "jpeg":
                case "bmp":
                case "png":
                case "gif":
                case "mp3":
                case "wav":
                case "wma":
                case "m4a":
                case "rm":
                case "rmvb":
                case "avi":
                case "flv":
                case "wmv":
                case "f4v":
                case "mkv":
                case "mp4":
                case "mpg":
                case "mov":
                case "webm":
                case "3gp":
                case "asf":
                case "swf":
                // "swf" and "tir" count as resources but are neither audio nor video in the
                // methods below.
                case "tir":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 是否是音频
        /// </summary>
        /// <param name="ext"></param>
        /// <returns></returns>
        public static bool IsAudio(string ext)
        {
            // Same normalization as IsValidResouce; every extension listed here also passes that
            // check.
            var e = ext.Trim(trimChars: '.').ToLower();

            switch (e)
            {
                case "mp3":
                case "wav":
                case "wma":
                case "m4a":
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsVideo(string ext)
        {
            // Every video extension matched here is also in the IsValidResouce list, so a true
            // result here implies a true result there.
            var e = ext.Trim(trimChars: '.').ToLower();

            switch (e)
            {
                case "rm":
                case "rmvb":
                case "avi":
                case "flv":
                case "wmv":
                case "f4v":
                case "mkv":
                case "mp4":
                case "mpg":
                case "mov":
                case "webm":
                case "3gp":
                case "asf":
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }

    
    /// <summary>
    /// 全局使用的常量
    /// </summary>
    public class GlobalConstant : ObservableObject
    {
        public static GlobalConstant Default
        {
            get
            {
                return _default;
            }
        }

        public GlobalConstant()
        {
        }

        /// <summary>
        /// Default always hands out this one instance, even though the public constructor allows
        /// others to be made.
        /// </summary>
        private static readonly GlobalConstant _default = new GlobalConstant();
    }
}
