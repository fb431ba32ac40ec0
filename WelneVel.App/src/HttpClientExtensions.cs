/*
 * Adds GET and POST helpers on HttpClient that read a response body as text and turn it into a
 * typed result. All overloads lead into two async cores that take a Uri, a completion option and a
 * token; string addresses pass through CreateUri first. Each core sends the request and checks
 * cancellation, then reads the body through ReadAsStringAsync, which disposes the response and
 * throws on a non-success status. It checks cancellation again and runs the given deserializer or
 * Json.NET on the thread pool. Separate helpers turn an object into string or form-urlencoded
 * content through a JToken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelneVel.App
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// The token default equals CancellationToken.None. Here the callback parameter comes
        /// before the token, unlike the other token overloads.
        /// </summary>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, Func<string, TResult> deserializeCallback = null, CancellationToken token = new CancellationToken())
        {
            return HttpClientExtensions.GetAsync<TResult>(httpClient, requestUri, HttpCompletionOption.ResponseContentRead, token, deserializeCallback);
        }

        /// <summary>
        /// Overloads without a token pass CancellationToken.None, so these requests can't be
        /// cancelled.
        /// </summary>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.GetAsync<TResult>(httpClient, requestUri, HttpCompletionOption.ResponseContentRead, CancellationToken.None, deserializeCallback);
        }

        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, HttpCompletionOption completionOption, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.GetAsync<TResult>(httpClient, requestUri, completionOption, CancellationToken.None, deserializeCallback);
        }

        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpCompletionOption completionOption, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.GetAsync<TResult>(httpClient, requestUri, completionOption, CancellationToken.None, deserializeCallback);
        }

        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.GetAsync<TResult>(httpClient, requestUri, HttpCompletionOption.ResponseContentRead, cancellationToken, deserializeCallback);
        }

        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.GetAsync<TResult>(httpClient, requestUri, HttpCompletionOption.ResponseContentRead, cancellationToken, deserializeCallback);
        }

        /// <summary>
        /// A cancellation that arrives after the response but before or during the read is caught
        /// by the two checks, so no body is deserialized for a cancelled call.
        /// </summary>
        public static async Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            var response = await httpClient.GetAsync(requestUri, completionOption, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // A non-2xx status throws HttpRequestException here, before any deserializing.
            var readResult = await ReadAsStringAsync(response);
            string resultStr = readResult;
            cancellationToken.ThrowIfCancellationRequested();
            if (deserializeCallback != null)
            {
                // Parsing runs on a thread-pool thread, off the caller's context (for example the
                // WPF dispatcher); the token is not passed to Task.Run.
                return await Task.Run(() => deserializeCallback(resultStr));
            }
            else
            {
                // Without a callback, Json.NET maps the body text straight to TResult.
                return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(resultStr));
            }
        }

        /// <summary>
        /// String addresses are turned into a Uri first.
        /// </summary>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.GetAsync<TResult>(httpClient, HttpClientExtensions.CreateUri(requestUri), completionOption, cancellationToken, deserializeCallback);
        }

        public static Task<TResult> PostAsync<TResult>(this HttpClient httpClient, string requestUri, HttpContent content, Func<string, TResult> deserializeCallback = null, CancellationToken token = new CancellationToken())
        {
            return HttpClientExtensions.PostAsync<TResult>(httpClient, requestUri, content, token, deserializeCallback);
        }

        public static Task<TResult> PostAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpContent content, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.PostAsync<TResult>(httpClient, requestUri, content, CancellationToken.None, deserializeCallback);
        }

        public static Task<TResult> PostAsync<TResult>(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            return HttpClientExtensions.PostAsync<TResult>(httpClient, HttpClientExtensions.CreateUri(requestUri), content, cancellationToken, deserializeCallback);
        }

        /// <summary>
        /// Works the same way as the GET core but sends the given content.
        /// </summary>
        public static async Task<TResult> PostAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpContent content, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            var response = await httpClient.PostAsync(requestUri, content, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            var readResult = await ReadAsStringAsync(response);
            string resultStr = readResult;
            cancellationToken.ThrowIfCancellationRequested();
            if (deserializeCallback != null)
            {
                return await Task.Run(() => deserializeCallback(resultStr));
            }
            else
            {
                return await Task.Run(() => JsonConvert.DeserializeObject<TResult>(resultStr));
            }
        }

        /// <summary>
        /// A null or empty string gives a null Uri, which HttpClient resolves to its BaseAddress.
        /// Relative text such as "api/items" stays relative and is resolved against BaseAddress.
        /// </summary>
        private static Uri CreateUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return null;
            }
            else
            {
                return new Uri(uri, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Object tokens become form content built from each property name and its value's ToString
        /// text; any other token is sent as its JSON text in a StringContent.
        /// </summary>
        private static HttpContent ToHttpContent<T>(this T obj)
        {
            var token = JToken.FromObject(obj);
            if (token.Type == JTokenType.Object)
            {
                return new FormUrlEncodedContent(token
                    .Cast<KeyValuePair<String, JToken>>()
                    .Select(property => new KeyValuePair<String, String>(property.Key, property.Value.ToString())));
            }
            else
            {
                return new StringContent(token.ToString());
            }
        }

        /// <summary>
        /// Uses StringContent's default UTF-8 encoding and text/plain media type.
        /// </summary>
        public static StringContent ToStringContent<T>(this T obj)
        {
            return new StringContent(JToken.FromObject(obj).ToString());
        }

        /// <summary>
        /// mediaType defaults to "text/plain", so JSON endpoints need "application/json" passed
        /// explicitly.
        /// </summary>
        public static StringContent ToStringContent<T>(this T obj, System.Text.Encoding encoding, string mediaType = "text/plain")
        {
            return new StringContent(JToken.FromObject(obj).ToString(), encoding, mediaType);
        }

        /// <summary>
        /// Only objects are accepted; arrays or primitives such as 5 throw
        /// InvalidOperationException.
        /// </summary>
        public static FormUrlEncodedContent ToFormUrlEncodedContent<T>(this T obj)
        {
            var token = JToken.FromObject(obj);
            if (token.Type == JTokenType.Object)
            {
                return new FormUrlEncodedContent(token
                    .Cast<KeyValuePair<String, JToken>>()
                    .Select(property => new KeyValuePair<String, String>(property.Key, property.Value.ToString())));
            }
            else
            {
                throw new InvalidOperationException("无法从基础类型创建 FormUrlEncodedContent 对象。");
            }
        }

        /// <summary>
        /// The response and its content are disposed whether reading succeeds or
        /// EnsureSuccessStatusCode throws, so the response can't be read again afterwards.
        /// </summary>
        public static async Task<string> ReadAsStringAsync(this HttpResponseMessage response)
        {
            using (response)
            {
                using (var content = response.EnsureSuccessStatusCode().Content)
                {
                    return await content.ReadAsStringAsync();
                }
            }
        }
    }
}
