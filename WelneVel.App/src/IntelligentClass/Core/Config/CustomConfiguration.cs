/*
 * Loads the last lesson context from a JSON file on first access, caches it, and writes the whole
 * object back whenever LastChapterIdNotLogin is set.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using WelneVel.CommonUtils.ManageFileFolder;
using WelneVel.Core.Config;

namespace IntelligentClass.Core.Config
{
    /// <summary>
    /// The last lesson context (<see cref="LastCourse"/>), kept in one JSON file under the common
    /// data folder.
    /// </summary>
    public static class CustomConfiguration
    {
        public static string FilePath { get; set; } = Path.Combine(ConfigAppPath.RootPath, "LastCourse.json");

        private static LastCourse lastCourse;

        public static LastCourse LastCourse
        {
            get
            {
                // Loaded only once. A missing file, unreadable JSON or JSON "null" all yield a
                // fresh LastCourse, so this never returns null, and changing FilePath afterwards
                // does not reload it.
                if (lastCourse == null)
                {
                    try
                    {
                        lastCourse = File.Exists(FilePath) ? JsonConvert.DeserializeObject<LastCourse>(File.ReadAllText(FilePath)) : null;
                    }
                    catch (Exception)
                    {
                        lastCourse = null;
                    }
                    lastCourse = lastCourse ?? new LastCourse();
                }
                return lastCourse;
            }
        }

        /// <summary>
        /// 未登录时最后选择的章节
        /// </summary>
        public static string LastChapterIdNotLogin
        {
            get => LastCourse.LastChapterIdNotLogin;
            set
            {
                LastCourse.LastChapterIdNotLogin = value;
                // The folder is created first so that the first save works, and the whole cached
                // object is written, not just this field.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(LastCourse));
            }
        }
    }
}
