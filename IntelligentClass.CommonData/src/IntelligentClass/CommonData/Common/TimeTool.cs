/*
 * Keeps a clock anchored to a server-reported time. SetRemoteTimeAsync fetches that time and
 * stores it with a restarted stopwatch, and Now adds the elapsed stopwatch time to the anchor.
 * Until a fetch succeeds, the anchor is the local time at type initialization.
 */
using IntelligentClass.Logger;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentClass.CommonData.Common
{
    public class TimeTool
    {
        public static Task InitTask { get; private set; }

        private static DateTime RemoteTime
        {
            get => _remoteTime;
            // Restarting the stopwatch makes Elapsed count from this anchor, e.g. an anchor of
            // 10:00:00 read 90 s later gives Now of 10:01:30.
            set
            {
                _remoteTime = value;
                _Stopwatch.Restart();
            }
        }

        public static DateTime Now => _remoteTime.Add(_Stopwatch.Elapsed);

        /// <summary>
        /// Milliseconds since the Unix epoch in UTC, derived from the anchored Now.
        /// </summary>
        public static long CurrentTimeMillis => (long)(Now.ToUniversalTime() - new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        private static Stopwatch _Stopwatch = Stopwatch.StartNew();

        private static DateTime _remoteTime = DateTime.Now;

        public static async Task SetRemoteTimeAsync(CancellationToken token)
        {
            HttpClient httpClient = new HttpClient();
            string url = (Main.ServerDomain ?? "http://campus.api-gateway.example").UrlCombine("/brain-gateway/system/interface/api/timestamp");
            try
            {
                string timeStr = await httpClient.GetAsync<string>(url, token);
                DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));

                // The reply is a quoted millisecond count; appending four zeros multiplies by
                // 10000 to get ticks, e.g. 1500 becomes 15000000 ticks, 1.5 s after the local
                // epoch start.
                long timeStamp = long.Parse(timeStr.Replace("\"", "") + "0000");
                RemoteTime = startTime.Add(new TimeSpan(timeStamp));
            }
            catch (Exception ex)
            {
                Log<Default>.Error($"校园大脑获取服务器时间失败 {url}，异常：{ex}");
                // Fallback uses the Date header of a HEAD response; an exception here is not
                // caught and reaches the caller.
                var req = new HttpRequestMessage(HttpMethod.Head, Main.ServerDomain ?? "http://www.baidu.com");
                var resp = await httpClient.SendAsync(req, HttpCompletionOption.ResponseHeadersRead);
                RemoteTime = resp.Headers.Date.Value.LocalDateTime;
            }
        }
    }
}
