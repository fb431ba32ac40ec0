/*
 * Wraps a server reply in three parts, a result code, a message and typed data, read from the JSON
 * fields result, resultMsg and data. The non-generic RequestResult supplies Create helpers.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Common
{
    /// <summary>
    /// <see cref="IRequestResult{T}"/>的实现
    /// </summary>
    public sealed class RequestResult<T> : IRequestResult<T>
    {
        /// <summary>
        /// Only the exact code 000000 counts as success; any other code, or null, gives false.
        /// </summary>
        public bool Success => Result == "000000";

        /// <summary>
        /// 获取请求结果
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; private set; }

        /// <summary>
        /// 获取请求结果说明
        /// </summary>
        [JsonProperty("resultMsg")]
        public string Description { get; private set; }
        /// <summary>
        /// 获取请求返回的数据
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; private set; }

        /// <param name="result">结果</param>
        /// <param name="description">结果说明</param>
        /// <param name="data">结果数据</param>
        public RequestResult(string result, string description, T data)
        {
            Result = result;
            Description = description;
            Data = data;
        }
    }

    public static class RequestResult
    {
        public static RequestResult<object> Create(string result, string message)
        {
            // The no-data form uses object as the type argument and sets Data to null.
            return new RequestResult<object>(result, message, null);
        }

        public static RequestResult<T> Create<T>(string result, string message, T data)
        {
            return new RequestResult<T>(result, message, data);
        }
    }
}
