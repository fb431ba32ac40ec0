using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelneVel.CommonUtils;

namespace WelneVel.App.Common
{
    /// <summary>
    /// Small values kept across restarts, one JSON file in CacheData beside the program.
    /// </summary>
    public static class CacheHelper
    {
        private static readonly object sync = new object();

        public static string FilePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.PathCombine("CacheData").PathCombine("cache.json");

        /// <summary>
        /// Returns default(T) for a key never set or a file that cannot be read.
        /// </summary>
        public static T Get<T>(string key)
        {
            lock (sync)
            {
                var token = Load()[key];
                return token == null ? default(T) : token.ToObject<T>();
            }
        }

        public static void Set<T>(T value, string key)
        {
            lock (sync)
            {
                var all = Load();
                all[key] = value == null ? null : JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, all.ToString(Formatting.None));
            }
        }

        private static JObject Load()
        {
            try
            {
                return File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
            }
            catch (Exception)
            {
                return new JObject();
            }
        }
    }
}
