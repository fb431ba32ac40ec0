/*
 * An HttpClient whose handler signs requests sent to gateway hosts. The signing credentials come
 * from a remote config call that starts when the type initializes and is kept as a shared task.
 * Invalidate replaces that task with a fresh fetch, and a failed fetch falls back to built-in
 * credentials. GetHeadersAsync builds the HMAC-SHA256 signature headers for a gateway URI, and
 * GetHeaders wraps it for synchronous callers.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using IntelligentClass.CommonData.Common;
using IntelligentClass.CommonUtils.Authorization;
using IntelligentClass.Logger;
using Newtonsoft.Json.Linq;

namespace IntelligentClass.CommonData.DigitalBrain
{
    public sealed class DigitalBrainClient : HttpClient
    {
        public DigitalBrainClient()
            : base(new DigitalBrainClientHandler()) { }

        public DigitalBrainClient(TimeSpan timeout)
            : base(new DigitalBrainClientHandler()) { Timeout = timeout; }

        public static DateTime? ServerTime { get; set; }

        /// <summary>
        /// Starts a new fetch; awaits that begin afterwards use the new task, while an await
        /// already in progress keeps the old one.
        /// </summary>
        public static void Invalidate()
        {
            getSecurityInfo = GetSecurityInfoAsync();
        }

        /// <summary>
        /// The pattern is unanchored and matched against the whole string, so a full URL passes
        /// when its host matches; the Uri overload checks only the host.
        /// </summary>
        public static bool IsGateway(string requestUri)
        {
            return gateway.IsMatch(requestUri);
        }

        public static bool IsGateway(Uri requestUri)
        {
            return gateway.IsMatch(requestUri.Host);
        }

        public static (string name, string value)[] GetHeaders(string gatewayUri, string method)
        {
            return GetHeaders(new Uri(gatewayUri, UriKind.Absolute), method);
        }

        /// <summary>
        /// Blocks the caller until the headers are ready. The async work starts through
        /// Task.Factory.StartNew so its awaits run off the calling thread, which is waiting on
        /// Result; the private helper completes the TaskCompletionSource.
        /// </summary>
        public static (string name, string value)[] GetHeaders(Uri gatewayUri, string method)
        {
            var tcs = new TaskCompletionSource<(string, string)[]>();
            _ = Task.Factory.StartNew(GetHeadersAsync, (tcs, gatewayUri, method));
            return tcs.Task.Result;
        }

        public static async Task<(string name, string value)[]> GetHeadersAsync(string gatewayUri, string method)
        {
            return await GetHeadersAsync(new Uri(gatewayUri, UriKind.Absolute), method);
        }

        /// <summary>
        /// Non-gateway URIs, and any failure while signing, give an empty array rather than an
        /// exception, so the request can still go out unsigned.
        /// </summary>
        public static async Task<(string name, string value)[]> GetHeadersAsync(Uri gatewayUri, string method)
        {
            try
            {
                if (IsGateway(gatewayUri))
                {
                    // Waits for the shared config fetch; once it has completed, this returns at
                    // once.
                    var securityInfo = await getSecurityInfo;
                    using (var hmac = new HMACSHA256(securityInfo.AppSecret))
                    {
                        var appKey = securityInfo.AppKey;
                        // Milliseconds since the Unix epoch from the server-anchored TimeTool
                        // clock, also sent as TY-Timestamp.
                        var timestamp = TimeTool.CurrentTimeMillis;
                        // The signed text is "appKey&METHOD&stage&timestamp", e.g. "k&GET&1&123".
                        // The method is upper-cased, so "get" and "GET" give the same signature.
                        var sign = hmac.ComputeHash(Encoding.UTF8.GetBytes($"{appKey}&{method.ToUpperInvariant()}&{stage}&{timestamp}")).ToBase64String();
                        return new[]
                        {
                            ("TY-Signature", sign),
                            ("TY-Timestamp", timestamp.ToString()),
                            ("TY-AppKey", appKey),
                            ("TY-Stage", stage),
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Log<IntelligentClass.Logger.Default>.Error("[DigitalBrain] 生成签名时产生异常：", ex);
            }
            return new (string, string)[0];
        }

        [DebuggerNonUserCode]
        private static async void GetHeadersAsync((TaskCompletionSource<(string, string)[]>, Uri, string) state)
        {
            try
            {
                var tcs = state.Item1;
                var value = await GetHeadersAsync(state.Item2, state.Item3);
                tcs.TrySetResult(value);
            }
            catch (Exception ex)
            {
                state.Item1.TrySetException(ex);
            }
        }

        private static string GetTimestamp()
        {
            // Ticks are 100 ns, so the tick difference divided by 10000 gives milliseconds since
            // the Unix epoch; ServerTime takes precedence over the UTC clock when set.
            return (((ServerTime ?? DateTime.UtcNow).Ticks - 621355968000000000L) / 10000L).ToString();
        }

        private static async Task<SecurityInfo> GetSecurityInfoAsync()
        {
            try
            {
                const string url = "https://course.example/hdcourse/api/digitalBrain/getConfig";
                // The out value random is kept as the key for decrypting the reply.
                var content = new StringContent("{\"random\": \"" + EncryptUtils.GenRandom(out var random) + "\"}", Encoding.UTF8, "application/json");
                var res = await (await httpClient.PostAsync(url, content)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
                var obj = JObject.Parse(res);
                // Any other result code becomes an exception, which the catch below turns into the
                // fallback credentials.
                if (obj.Value<string>("result") != "000000")
                {
                    throw new InvalidOperationException("无效状态：" + res);
                }
                // The decrypted text is slash-separated with at least four parts, and the first
                // part is ignored. For example a/K/S/C gives AppKey K, AppSecret S and AppCode C,
                // matching the argument order below.
                var tmp = EncryptUtils.DES3DecryptEx(random, Convert.FromBase64String(obj.Value<string>("data"))).Split('/');
                if (tmp.Length < 4)
                {
                    throw new Exception("无效数据：" + res);
                }
                return new SecurityInfo(tmp[1], tmp[3], tmp[2]);
            }
            catch (Exception ex)
            {
                // Every failure, including bad Base64 in the secret, ends here, so the task never
                // faults and GetHeadersAsync always gets credentials.
                Log<Default>.Error("[DigitalBrain] 获取配置时发生错误（启用缺省配置）：", ex);
                return new SecurityInfo("PLACEHOLDER_APP_KEY", "PLACEHOLDER_APP_CODE", "AppSecretPlaceholder");
            }
        }

        [DebuggerDisplay("AppKey: {AppKey}, AppCode: {AppCode}, AppSecret: {System.Convert.ToBase64String(AppSecret)}")]
        private sealed class SecurityInfo
        {
            internal string AppKey { get; }
            internal string AppCode { get; }
            /// <summary>
            /// Decoded from Base64 once in the constructor and used as the HMAC key.
            /// </summary>
            internal byte[] AppSecret { get; }

            internal SecurityInfo(string appKey, string appCode, string appSecret)
            {
                AppKey = appKey;
                AppCode = appCode;
                AppSecret = Convert.FromBase64String(appSecret);
            }
        }

        /// <summary>
        /// Reads an appSettings value from IntelligentClassApp.exe.config beside the entry
        /// assembly; returns null when the key is absent.
        /// </summary>
        private static string GetValue(string key)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName, "IntelligentClassApp.exe.config"));
            return doc.SelectSingleNode("configuration/appSettings/add[@key=\"" + key + "\"]/@value")?.Value;
        }

        /// <summary>
        /// Used only for the config fetch; its timeout bounds how long a signed request can wait on
        /// a fresh fetch.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromMilliseconds(5024) };

        private static readonly Regex gateway = new Regex(@"\S+\.api-gateway\.example", RegexOptions.IgnoreCase);

        /// <summary>
        /// Initialized with the type, so the config request starts the first time the type is used.
        /// </summary>
        private static Task<SecurityInfo> getSecurityInfo = GetSecurityInfoAsync();

        /// <summary>
        /// "3" in the 测试 environment and "1" otherwise; part of the signed text and sent as
        /// TY-Stage.
        /// </summary>
        private static string stage => Config.EnvType != Model.EnvType.测试 ? "1" : "3";
    }
}
