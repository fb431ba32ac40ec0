/*
 * Extension methods that send HttpClient requests and turn the response body into a typed result.
 * The GET, POST and DELETE overloads that take a deserialize callback all end in a core method.
 * That method sends the request, requires a success status and reads the body as a string through
 * the private ReadAsStringAsync helper, which disposes the response. It then runs the callback, or
 * Json.NET's DeserializeObject when none is given, as a task through TaskFactoryExtensions.
 * RequestAsync and its Post and Get wrappers instead return the raw string or byte array, log
 * failures and non-"000000" JSON codes, and rethrow.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http
{
    /// <summary>
    /// HttpClient扩展方法
    /// </summary>
    static class HttpClientExtensions
    {
        /// <summary>
        /// 删除主机的请求
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri"></param>
        /// <param name="content"></param>
        /// <param name="deserializeCallback"></param>
        /// <returns></returns>
        public static async Task<TResult> DeleteAsync<TResult>(this HttpClient httpClient, string requestUri, HttpContent content, Func<string, TResult> deserializeCallback = null)
        {
            var factory = Task.Factory;
            // The callback parameter is optional; when it is null the method falls back to
            // Json.NET, so a caller deserializing straight into TResult needs no code of its own.
            // The method group takes the type Func<string, TResult> from the left operand of the
            // ?? operator.
            var callback = deserializeCallback ?? JsonConvert.DeserializeObject<TResult>;
            // HttpClient's own DeleteAsync takes no body, so a DELETE request message is built by
            // hand to carry content. The inner await yields an HttpResponseMessage, so the outer
            // ReadAsStringAsync is the private helper below. That helper throws
            // HttpRequestException on a non-success status and disposes the response and its
            // content.
            var response = await (await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Delete, requestUri) { Content = content })).ReadAsStringAsync();
            // Func<string, TResult> does not convert to Func<object, TResult>, so this binds to
            // the StartNew<T, TResult> extension. That extension wraps the callback and starts it
            // as a new task on the factory's scheduler. A JsonException or any other exception
            // thrown by the callback surfaces at this await.
            return await factory.StartNew(callback, response);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个Uri，表示要向其发送请求的请求</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, Func<string, TResult> deserializeCallback = null)
        {
            // Defaults the completion option to ResponseContentRead and the token to None, then
            // forwards to the string overload that takes both. This and the other callback-taking
            // GetAsync overloads all reach the Uri-based core method.
            return httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead, CancellationToken.None, deserializeCallback);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个Uri，表示要向其发送请求的请求</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, Func<string, TResult> deserializeCallback = null)
        {
            return httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead, CancellationToken.None, deserializeCallback);
        }

        /// <summary>
        /// 根据指定的响应结果读取方式根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="completionOption">指示操作应被视为已完成，并分别在检索整个响应后和读取响应标头后立即完成</param>
        /// <param name="requestUri">一个 Uri，表示要向其发送请求的请求</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, HttpCompletionOption completionOption, Func<string, TResult> deserializeCallback = null)
        {
            return httpClient.GetAsync(requestUri, completionOption, CancellationToken.None, deserializeCallback);
        }

        /// <summary>
        /// 根据指定的响应结果读取方式根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="completionOption">指示操作应被视为已完成，并分别在检索整个响应后和读取响应标头后立即完成</param>
        /// <param name="requestUri">一个 Uri，表示要向其发送请求的请求</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpCompletionOption completionOption, Func<string, TResult> deserializeCallback = null)
        {
            return httpClient.GetAsync(requestUri, completionOption, CancellationToken.None, deserializeCallback);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个 Uri，表示要向其发送请求的请求</param>
        /// <param name="cancellationToken"></param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            return httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead, cancellationToken, deserializeCallback);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个 Uri，表示要向其发送请求的请求</param>
        /// <param name="cancellationToken"></param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            return httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead, cancellationToken, deserializeCallback);
        }

        /// <summary>
        /// 根据指定的响应结果读取方式根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="completionOption">指示操作应被视为已完成，并分别在检索整个响应后和读取响应标头后立即完成</param>
        /// <param name="cancellationToken"></param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static async Task<TResult> GetAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            var factory = Task.Factory;
            var callback = deserializeCallback ?? JsonConvert.DeserializeObject<TResult>;
            // With ResponseHeadersRead the inner await completes once the headers arrive, and the
            // helper then reads the body; with ResponseContentRead the body is already buffered.
            // The token is passed only to the send; neither the body read nor the deserializing
            // task receives it.
            var response = await (await httpClient.GetAsync(requestUri, completionOption, cancellationToken)).ReadAsStringAsync();
            return await factory.StartNew(callback, response);
        }

        /// <summary>
        /// 根据指定的响应结果读取方式根据反序列化 Callback 异步获取请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="completionOption">指示操作应被视为已完成，并分别在检索整个响应后和读取响应标头后立即完成</param>
        /// <param name="requestUri">一个 URI 类型实例，表示要向其发送请求的请求</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Task<TResult> GetAsync<TResult>(this HttpClient httpClient, string requestUri, HttpCompletionOption completionOption, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            // The string is converted with ToUri before it reaches the Uri-based core method.
            return httpClient.GetAsync(requestUri.ToUri(), HttpCompletionOption.ResponseContentRead, cancellationToken, deserializeCallback);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步发送？请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个 URI 类型实例，表示要向其发送请求的请求。</param>
        /// <param name="content">请求的内容。</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> PostAsync<TResult>(this HttpClient httpClient, string requestUri, HttpContent content, Func<string, TResult> deserializeCallback = null)
        {
            // Forwards with CancellationToken.None. The string overloads go through ToUri, and
            // every callback-taking POST overload here ends in the Uri-based core method.
            return httpClient.PostAsync(requestUri, content, CancellationToken.None, deserializeCallback);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步发送？请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个 URI 类型实例，表示要向其发送请求的请求。</param>
        /// <param name="content">请求的内容。</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> PostAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpContent content, Func<string, TResult> deserializeCallback = null)
        {
            return httpClient.PostAsync(requestUri, content, CancellationToken.None, deserializeCallback);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步发送？请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个 URI 类型实例，表示要向其发送请求的请求。</param>
        /// <param name="content">请求的内容。</param>
        /// <param name="cancellationToken">取消操作的时候分配的取消标记</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static Task<TResult> PostAsync<TResult>(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            return httpClient.PostAsync(requestUri.ToUri(), content, cancellationToken, deserializeCallback);
        }

        /// <summary>
        /// 根据反序列化 Callback 异步发送？请求结果
        /// </summary>
        /// <typeparam name="TResult">反序列化后的类型实例</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestUri">一个 URI 类型实例，表示要向其发送请求的请求。</param>
        /// <param name="content">请求的内容。</param>
        /// <param name="cancellationToken">取消操作的时候分配的取消标记</param>
        /// <param name="deserializeCallback">响应结果（JSON数据）反序列化回调方法</param>
        /// <returns></returns>
        public static async Task<TResult> PostAsync<TResult>(this HttpClient httpClient, Uri requestUri, HttpContent content, CancellationToken cancellationToken, Func<string, TResult> deserializeCallback = null)
        {
            var factory = Task.Factory;
            var callback = deserializeCallback ?? JsonConvert.DeserializeObject<TResult>;
            // EnsureSuccessStatusCode throws HttpRequestException for a non-2xx status before any
            // body is read. It returns the same response, so the helper then reads and disposes
            // it.
            var response = await (await httpClient.PostAsync(requestUri, content, cancellationToken)).EnsureSuccessStatusCode().ReadAsStringAsync();
            return await factory.StartNew(callback, response);
        }

        #region 取消 Http 请求头键值对个数限制

        /// <summary>
        /// 取消 Http 请求头键值对个数限制
        /// </summary>
        /// <param name="httpClient"></param>
        public static void RemoveRequestHeadersLimit(this HttpClient httpClient)
        {
            // Uses reflection to set a non-public instance field named invalidHeaders, on the base
            // type of the default header collection, to null. This works only where that base type
            // declares such a field; otherwise GetField returns null and the SetValue call throws.
            httpClient.DefaultRequestHeaders.GetType()
                .BaseType.GetField("invalidHeaders", BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(httpClient.DefaultRequestHeaders, null);
        }
        #endregion

        #region 转换数据内容

        /// <summary>
        /// 序列化为 StringContent 实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="settings">自定义序列化方式</param>
        /// <returns></returns>
        public static StringContent ToStringContent<T>(this T obj, JsonSerializerSettings settings = null)
        {
            // Serializes with the given settings, or Json.NET's defaults when null, and labels the
            // body application/json with UTF-8. For example, an object with Id 5 becomes {"Id":5}.
            return new StringContent(JsonConvert.SerializeObject(obj, settings), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// 输出返回结果
        /// </summary>
        /// <param name="httpContent"></param>
        /// <returns></returns>
        public static async Task<string> ReadContentStringAsync(this HttpContent httpContent)
        {
            // Only string and form-encoded bodies are read as text. Any other content, such as a
            // stream or byte array, yields an empty string, and so does null content, because
            // neither type test matches null.
            if (httpContent is StringContent || httpContent is FormUrlEncodedContent)
            {
                return await httpContent.ReadAsStringAsync();
            }

            //如果是Stream 或byte[] 之类的要取文件名字等信息更麻烦
            return string.Empty;
        }
        #endregion

        #region 工具方法

        /// <summary>
        /// 转换为标准的URI格式
        /// </summary>
        /// <param name="requestUri"></param>
        /// <returns></returns>
        static Uri ToUri(this string requestUri)
        {
            // A null or empty string becomes a null Uri. RelativeOrAbsolute keeps a path such as
            // "api/items" relative, so HttpClient resolves it against its BaseAddress.
            return string.IsNullOrEmpty(requestUri) ? default(Uri) : new Uri(requestUri, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// The using blocks dispose both the response and its content once the text is read, so
        /// callers never hold the response. EnsureSuccessStatusCode throws HttpRequestException for
        /// a non-2xx status, and the response is still disposed as the exception leaves the using
        /// block.
        /// </summary>
        static async Task<string> ReadAsStringAsync(this HttpResponseMessage response)
        {
            //此方法返回的HttpContent实例不会缓冲，直接释放掉
            using (response)
            {
                using (HttpContent content = response.EnsureSuccessStatusCode().Content)
                {
                    return await content.ReadAsStringAsync();
                }
            }
        }
        #endregion

        /// <summary>
        /// 封装Http请求示例
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="requestMessage">请求消息</param>
        /// <param name="token">请求取消对象</param>
        /// <returns></returns>
        public static async Task<T> RequestAsync<T>(this HttpClient httpClient, HttpRequestMessage requestMessage, System.Threading.CancellationToken token = default)
        {
            // response stays null until the send succeeds, so the finally block disposes only a
            // response that exists. result starts as default(T) and is set only for string or
            // byte[]. For any other T the body is never read and the method returns default(T),
            // for example null for a class or 0 for int.
            HttpResponseMessage response = null;
            var result = default(T);

            // The request body is read before sending so that it can appear in the error logs;
            // null content is logged as an empty string.
            var requestContent = requestMessage.Content == null ? "" : await requestMessage.Content.ReadAsStringAsync();

            // The send uses ResponseHeadersRead, so it returns after the headers arrive and the
            // body is read below. EnsureSuccessStatusCode throws HttpRequestException for a
            // non-2xx status, which the general catch logs and rethrows. A TaskCanceledException,
            // whether from the token or from HttpClient's timeout, goes to the first catch
            // instead.
            try
            {
                //请求数据
                response = (await httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, token)).EnsureSuccessStatusCode();
                //T类型是String
                if (typeof(T) == typeof(string))
                {
                    // The whole body is read as text, then boxed through object so it can be cast
                    // to T.
                    var content = await response?.Content.ReadAsStringAsync();
                    result = (T)(object)content;
                }
                //T类型是Byte[] 
                else if (typeof(T) == typeof(byte[]))
                {
                    // The same round-trip through object casts the byte array to T. The JSON check
                    // below never runs for this case.
                    var content = await response?.Content.ReadAsByteArrayAsync();
                    result = (T)(object)content;
                }

                //解析返回的内容包含{ "result": {{ result }}, "code": {{ code }}}的话
                //result或code是000000时标识成功
                if (typeof(T) == typeof(string) && response.Headers.TryGetValues("Content-Type", out var contentTypes) && contentTypes.Contains("application/json"))
                {
                    // Only a string result reaches this block, and only when the response header
                    // list has a Content-Type value exactly equal to application/json. Any parse
                    // or check failure, such as a body that is a JSON array rather than an object,
                    // is swallowed. This check can therefore only add a log line and never changes
                    // the result.
                    try
                    {
                        var obj = JObject.Parse(result as string);
                        // Each field, when present, must be "000000". {"code":"000000"} logs
                        // nothing, while {"result":"000000","code":"100"} logs because code
                        // differs, and a body with neither field logs nothing. Values are compared
                        // through ToString, so a numeric 0 counts as a mismatch.
                        if ((obj.TryGetValue("result", out var resultValue) && resultValue.ToString() != "000000")
                            || (obj.TryGetValue("code", out var codeValue) && codeValue.ToString() != "000000")
                           )
                        {
                            // Logs the method, URL, request body and parsed response at error
                            // level, yet the call still returns the result normally.
                            IntelligentClass.Logger.Log<IntelligentClass.Logger.Default>.Error($"{requestMessage.Method.Method.ToUpper()} {requestMessage.RequestUri}  {requestContent}\r\n Response:{obj?.ToString()}\r\n");
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation is logged only at info level and rethrown unchanged, so callers
                // still see TaskCanceledException.
                IntelligentClass.Logger.Log<IntelligentClass.Logger.Default>.Info($"[请求已取消] {requestMessage.RequestUri}");
                //继续抛出异常给后续处理程序捕获；如使用： http.GetAsync(url).GetResult();  调用端会继续收到TaskCanceledException
                throw;
            }
            catch (Exception ex)
            {
                // result is usually still default(T) here, because exceptions from the JSON check
                // never reach this catch, so the logged response text is mostly null. A non-null
                // byte[] result would be decoded as UTF-8 for the log.
                var responseText = (typeof(T) == typeof(string)) ? (result as string) : ((typeof(T) == typeof(byte[]) && result != null) ? Encoding.UTF8.GetString(result as byte[]) : null);
                IntelligentClass.Logger.Log<IntelligentClass.Logger.Default>.Error($"{requestMessage.Method.Method.ToUpper()} {requestMessage.RequestUri}  {requestContent}\r\n Response:{responseText}\r\n{ex}");
                //继续抛出异常给后续处理程序捕获；如使用： http.GetAsync(url).GetResult();  调用端会继续收到Exception
                throw;
            }
            finally
            {
                // Runs on success, cancellation and failure alike. String and byte[] results are
                // already fully read by this point, so disposing the response loses nothing that
                // is returned.
                response?.Dispose();
            }

            return result;
        }
        /// <summary>
        /// 封装Post表单json数据请求
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="url">路径</param>
        /// <param name="content">Http内容</param>
        /// <param name="token">请求取消对象</param>
        /// <returns></returns>
        public static async Task<T> PostAsync<T>(this HttpClient httpClient, string url, string content, System.Threading.CancellationToken token = default)
        {
            // Wraps a ready JSON string in UTF-8 application/json content and sends it through
            // RequestAsync, so T must be string or byte[] to get the body back.
            return await httpClient.RequestAsync<T>(new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(content, Encoding.UTF8, "application/json") }, token);
        }

        /// <summary>
        /// 封装Get无参数请求
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="httpClient"></param>
        /// <param name="url">路径</param>
        /// <param name="token">请求取消对象</param>
        /// <returns></returns>
        public static async Task<T> GetAsync<T>(this HttpClient httpClient, string url, System.Threading.CancellationToken token = default)
        {
            // Sends a bodiless GET through RequestAsync, with the same logging, rethrow and
            // string-or-byte[] rules.
            return await httpClient.RequestAsync<T>(new HttpRequestMessage(HttpMethod.Get, url), token);
        }
    }
}
