/*
 * Sends HTTP requests and returns response bodies in three ways: SendAsync turns the JSON body
 * into a RequestResult through _DeserializeCallback, EasySendAsync returns the raw body text, and
 * HttpPost makes a blocking JSON POST with HttpWebRequest. The two async methods share one static
 * HttpClient and send every method other than GET as a POST. Both log failures other than
 * cancellation, with the method, URL and body, and then rethrow so callers still see the
 * exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelneVel.CommonUtils.Logger;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace WelneVel.App.Common
{
    public class HttpHelper
    {
        /// <summary>
        /// One client instance serves every async call in this class, so any change to its headers
        /// or timeout affects all of them.
        /// </summary>
        public static HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Null values are ignored when reading JSON, so members that are null in the response keep
        /// their default values.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <param name="method">请求方式POST,GET等</param>
        /// <param name="requestUri">请求URL</param>
        /// <param name="content">请求内容</param>
        public static async Task<RequestResult<TResult>> SendAsync<TResult>(HttpMethod method, string requestUri, string content = "", CancellationToken token = default(CancellationToken))
        {
            try
            {
                // Any other method, such as PUT or DELETE, falls through to the POST branch below.
                if (method == HttpMethod.Get)
                {
                    return await _httpClient.GetAsync<RequestResult<TResult>>(requestUri, _DeserializeCallback<TResult>, token);
                }

                return await _httpClient.PostAsync<RequestResult<TResult>>(requestUri, new StringContent(content, Encoding.UTF8, "application/json"), _DeserializeCallback<TResult>, token);
            }
            catch (Exception ex)
            {
                // Cancellation is expected when the caller aborts, so it is rethrown without a log
                // entry.
                if (!(ex is OperationCanceledException))
                {
                    Log.Info("请求出错：" + method.ToString().ToUpper() + " " + requestUri + " " + content + " " + ex.Message);
                }

                throw ex;
            }
        }

        private static RequestResult<TResult> _DeserializeCallback<TResult>(string value)
        {
            RequestResult<TResult> result = JsonConvert.DeserializeObject<RequestResult<TResult>>(value, settings);
            // DeserializeObject gives null for input such as an empty body or the literal null. A
            // "Failed" result that carries the raw text is built instead, so callers get an object
            // rather than null.
            if (result == null)
            {
                result = RequestResult.Create("Failed", string.Format("JSON: {0}", value), default(TResult));
            }

            return result;
        }

        public static async Task<string> EasySendAsync(HttpMethod method, string requestUri, string content = "", CancellationToken token = default(CancellationToken), string mediaType = "application/json")
        {
            try
            {
                if (method == HttpMethod.Get)
                {
                    var response = await _httpClient.GetAsync(requestUri, token);
                    // Checks the token again after the response has arrived and before its body is
                    // read.
                    token.ThrowIfCancellationRequested();
                    return await response.ReadAsStringAsync();
                }

                // mediaType lets callers send bodies that are not JSON. The GET branch above never
                // sends content.
                var response2 = await _httpClient.PostAsync(requestUri, new StringContent(content, Encoding.UTF8, mediaType), token);
                token.ThrowIfCancellationRequested();
                return await response2.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                {
                    Log.Info("请求出错：" + method.ToString().ToUpper() + " " + requestUri + " " + content + " " + ex.Message);
                }

                throw ex;
            }
        }

        /// <summary>
        /// timeout is in milliseconds. Zero or a negative value keeps the request's default
        /// timeout.
        /// </summary>
        public static string HttpPost(string url, string postStr, int timeout = 0)
        {
            string result = string.Empty;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json;charset=utf-8";
            httpWebRequest.KeepAlive = false;
            // The length is the UTF-8 byte count, not the character count. For example, "中a" is 2
            // characters but 4 bytes.
            httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(postStr);
            if (timeout > 0)
            {
                httpWebRequest.Timeout = timeout;
            }
            using (Stream requestStream = httpWebRequest.GetRequestStream())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(postStr);
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
            }
            // GetResponse throws a WebException for error status codes, so only the body of a
            // successful response reaches the return below.
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8")))
                    {
                        result = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                    responseStream.Close();
                }
                httpWebResponse.Close();
            }

            return result;
        }
    }
}
