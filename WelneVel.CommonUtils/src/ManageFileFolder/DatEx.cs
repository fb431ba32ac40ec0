using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace WelneVel.CommonUtils.ManageFileFolder
{
    /// <summary>
    /// Named sections of keyed objects, kept in memory and saved to or loaded from a .dat file per
    /// section. Objects keep their types through the file.
    /// </summary>
    public static class DatEx
    {
        private static readonly Dictionary<string, Dictionary<string, object>> _sections = new Dictionary<string, Dictionary<string, object>>();

        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public static void SetData(string section, string key, object data)
        {
            lock (_sections)
            {
                if (!_sections.TryGetValue(section, out var values))
                {
                    _sections[section] = values = new Dictionary<string, object>();
                }
                values[key] = data;
            }
        }

        public static object GetData(string section, string key)
        {
            lock (_sections)
            {
                return _sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var data) ? data : null;
            }
        }

        public static bool IsExist(string section, string key)
        {
            lock (_sections)
            {
                return _sections.TryGetValue(section, out var values) && values.ContainsKey(key);
            }
        }

        /// <summary>
        /// Writes the section to the file.
        /// </summary>
        public static void SaveDataInfo1(string section, string filePath)
        {
            lock (_sections)
            {
                _sections.TryGetValue(section, out var values);
                File.WriteAllText(filePath, JsonConvert.SerializeObject(values ?? new Dictionary<string, object>(), _settings));
            }
        }

        /// <summary>
        /// Replaces the section with the one saved in the file.
        /// </summary>
        public static void LoadDataInfo(string section, string filePath)
        {
            var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(filePath), _settings);
            lock (_sections)
            {
                _sections[section] = values ?? new Dictionary<string, object>();
            }
        }
    }
}
