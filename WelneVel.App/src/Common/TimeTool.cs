/*
 * Keeps an app clock whose base starts as local time and is replaced by an HTTP response's Date
 * header once CheckAndSetRemoteTime succeeds. Now adds the stopwatch time elapsed since the last
 * base was set, so the clock keeps advancing without further network calls.
 */
using System;
using System.Threading.Tasks;

namespace WelneVel.App.Common
{
    public class TimeTool
    {
        private static System.Diagnostics.Stopwatch _Stopwatch = new System.Diagnostics.Stopwatch();
        private static DateTime _remoteTime = DateTime.Now;
        public static Task InitTask { get; private set; }

        public static DateTime RemoteTime
        {
            get
            {
                return _remoteTime;
            }
            set
            {
                _remoteTime = value;
                // Restarting the stopwatch together with the new base keeps Now from adding time
                // that passed before the base was set.
                _Stopwatch.Restart();
            }
        }

        static TimeTool()
        {
            _remoteTime = DateTime.Now;
            _Stopwatch.Start();
        }


        public static DateTime Now
        {
            get { return _remoteTime + _Stopwatch.Elapsed; }
        }

        public static bool IsRemoteTime { get; set; }

        public static void CheckAndSetRemoteTime()
        {
            InitTask = Task.Run(async () =>
              {
                  var httpClient = new System.Net.Http.HttpClient();
                  // Retries once a second until a HEAD request succeeds, with no limit on
                  // attempts.
                  while (!IsRemoteTime)
                  {
                      try
                      {
                          var header = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Head, "http://www.baidu.com");
                          var res = await httpClient.SendAsync(header, System.Net.Http.HttpCompletionOption.ResponseHeadersRead);
                          res.EnsureSuccessStatusCode();
                          // The header value is converted to local time, so Now is the same kind
                          // of value as DateTime.Now.
                          RemoteTime = res.Headers.Date.Value.LocalDateTime;
                          IsRemoteTime = true;
                      }
                      catch
                      {
                          await Task.Delay(1000);
                      }
                  }
              });
        }
    }
}
