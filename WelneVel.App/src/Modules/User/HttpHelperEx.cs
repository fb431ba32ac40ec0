using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelneVel.App.Modules.User
{
    public static class HttpHelperEx
    {
        /// <summary>
        /// Reads the "data" of a platform reply into the shape of <paramref name="model"/> (an
        /// anonymous type works). A result code other than "000000" throws.
        /// </summary>
        public static T DeserializResultJson<T>(string json, T model)
        {
            var obj = JObject.Parse(json);
            var result = obj.Value<string>("result");
            if (result != null && result != "000000")
                throw new InvalidOperationException("接口返回错误：" + json);
            var data = obj["data"];
            return data == null || data.Type == JTokenType.Null ? model : JsonConvert.DeserializeAnonymousType(data.ToString(), model);
        }
    }
}
