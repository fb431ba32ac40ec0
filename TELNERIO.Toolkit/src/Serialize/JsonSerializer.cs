/*
 * Thin wrappers over Newtonsoft's JsonConvert with its default settings in both directions; on
 * reading, T names the type to build.
 */
using Newtonsoft.Json;

namespace TELNERIO.Toolkit.Serialize
{
    /// <summary>
    /// Newtonsoft.Json上的JSON序列化
    /// </summary>
    public static class JsonSerializer
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeSerialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
