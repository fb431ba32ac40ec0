/*
 * Collects usage events and run time and posts them, with machine identifiers, to a fixed
 * reporting endpoint. Callers queue events through the static Track methods on the shared
 * Instance. After Start, a 3-second timer drains the queue and posts the batch from a timer
 * thread. A stopwatch runs from Start to Stop, and Stop adds its seconds to a count kept in
 * useTime.txt. The next Start posts that stored count in the background and deletes the file
 * unless the post fails. VideoReport sends a separate record to a second endpoint on the thread
 * pool.
 */
namespace WelneVel.App.Common
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using Newtonsoft.Json;
    using TELNERIO.Device.Pen;
    using WelneVel.App.Modules.User;
    using WelneVel.CommonUtils;
    using WelneVel.CommonUtils.Authorization;
    using WelneVel.CommonUtils.Logger;

    /// <summary>
    /// 用户行为收集
    /// </summary>
    public class BehaviorManager
    {
        /// <summary>
        /// 埋点事件队列
        /// </summary>
        public ConcurrentQueue<TrackModel> _queue;

        /// <summary>
        /// 定时器
        /// </summary>
        private System.Timers.Timer _timer;

        /// <summary>
        /// Measures application run time between Start and Stop; Stop converts its elapsed seconds
        /// into the stored total.
        /// </summary>
        private Stopwatch _sw;

        /// <summary>
        /// Report endpoint used by both the startup post of stored run time and the timer uploads;
        /// its prefix is read once, when the instance is built.
        /// </summary>
        private string _url;

        /// <summary>
        /// Text file in the application base directory holding the whole seconds of run time not
        /// yet reported, kept across restarts.
        /// </summary>
        string _useTimeFilePath;

        /// <summary>
        /// Shared by every post in the class, including the static VideoReport, which reaches it
        /// through Instance.
        /// </summary>
        public HttpClient _httpClient;


        /// <summary>
        /// Only sets things up; nothing runs until Start begins the timer and the stopwatch.
        /// </summary>
        public BehaviorManager()
        {
            _httpClient = new HttpClient();
            this._url = $"{App.PREFIX_VIKE}/welnevel/api/hardWare/reportMechineInfo";
            this._queue = new ConcurrentQueue<TrackModel>();
            // 3000 ms interval; every elapse calls Upload, and System.Timers.Timer raises Elapsed
            // on a thread-pool thread.
            this._timer = new System.Timers.Timer(1000 * 3);
            this._timer.Elapsed += _timer_ElapsedAsync;
            this._sw = new Stopwatch();
            _useTimeFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "useTime.txt");
        }

        /// <summary>
        /// Starts periodic uploads and run-time measurement, then reports, on a pool thread, the
        /// run time stored by an earlier session.
        /// </summary>
        public void Start()
        {
            this._timer.Start();
            this._sw.Start();
            // Runs off the calling thread because the HTTP calls below block on .Result.
            ThreadPool.QueueUserWorkItem((s) =>
            {
                Ctools.SetHardInfoAsync();
                // With no stored file there is nothing from an earlier session to report, and
                // nothing is deleted.
                if (File.Exists(_useTimeFilePath) == false) return;
                // Stays true unless the send throws, so a file that can't be parsed, or holds zero
                // or less, is still deleted in finally, while a failed send keeps the file for the
                // next Start.
                bool isSuccess = true;
                try
                {
                    int useTime = int.Parse(System.IO.File.ReadAllText(_useTimeFilePath));
                    if (useTime > 0)
                    {
                        // Unlike the timer uploads, this payload carries no events but adds the
                        // current user's ids and platform codes, each null when there is no
                        // current user.
                        PostModel postModel = new PostModel()
                        {
                            List = new List<TrackModel>(),
                            DigitalPenSn = PenManager.Instance.IsConnected ? PenManager.Instance.CurrentPenId : "",
                            UseTaking = useTime,
                            CpuInfo = HardWareTool.GetCPUId(),
                            HarddiskInfo = HardWareTool.GetDiskIds(),
                            Mac = HardWareTool.GetMacAddresses(),
                            SystemType = HardWareTool.GetOSType(),
                            CpuSn = Ctools.CpuSn,
                            DiskSn = Ctools.DiskSn,
                            MonthBoardSn = Ctools.MonthBoardSn,
                            BiosSn = Ctools.BiosSn,
                            UserId = UserService.Instance.CurrentUser?.UserId,
                            OrgId = UserService.Instance.CurrentUser?.Orgaid,
                            PlatformCode = UserService.Instance.CurrentUser?.PlatformCode,
                            LoginPlatformCode = UserService.Instance.CurrentUser?.LoginPlatform?.LoginPlatformCode,
                        };
                        try
                        {
                            // Builds the request through HttpFunctions.CreateSignRequest and
                            // blocks on it and on the send; a non-success status throws and counts
                            // as a failure.
                            var requestMessage = HttpFunctions.CreateSignRequest(HttpMethod.Post, _url, new StringContent(JsonConvert.SerializeObject(postModel), Encoding.UTF8, "application/json")).Result;
                            var responseMessage = _httpClient.SendAsync(requestMessage).Result;
                            responseMessage.EnsureSuccessStatusCode();


                        }
                        catch (Exception ex)
                        {
                            isSuccess = false;
                            Log.Error(ex.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                }
                finally
                {
                    // Deleting only after a successful post keeps the same seconds from being sent
                    // twice; on failure, Stop adds the new session's seconds to the kept total.
                    if (isSuccess == true)
                    {
                        try
                        {

                            File.Delete(_useTimeFilePath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex.ToString());
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Stops uploads and the stopwatch and adds this session's whole seconds to the stored
        /// total; any error is only logged.
        /// </summary>
        public void Stop()
        {
            this._timer.Stop();
            this._sw.Stop();
            try
            {
                // The cast truncates, e.g. 90.7 s gives 90.
                int useTime = (int)_sw.Elapsed.TotalSeconds;
                if (File.Exists(_useTimeFilePath))
                {
                    // Accumulates over sessions never reported: a file holding 300 plus a
                    // 120-second session writes 420.
                    useTime += int.Parse(System.IO.File.ReadAllText(_useTimeFilePath));
                }
                System.IO.File.WriteAllText(_useTimeFilePath, useTime.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }
        /// <summary>
        /// Single shared instance created when the type is initialized; all the static methods
        /// below act on it.
        /// </summary>
        public static BehaviorManager Instance = new BehaviorManager();

        /// <summary>
        /// 启动行为收集器
        /// </summary>
        public static void StartAsync()
        {
            Instance.Start();
        }

        /// <summary>
        /// 关闭行为收集器
        /// </summary>
        public static void StopSync()
        {
            Instance.Stop();
        }

        /// <summary>
        /// 应用打点
        /// </summary>
        /// <param name="model"></param>
        public static void Track(TrackModel model)
        {
            // ConcurrentQueue lets any thread enqueue while the timer thread drains it.
            Instance._queue.Enqueue(model);
        }

        /// <summary>
        /// 应用打点
        /// </summary>
        public static void Track(string eventName)
        {
            // Logs on a pool task, queues a single-count event for the next upload, and also
            // passes the name to AppCenter.TrackEvent.
            Task.Run(() => Log.Info(eventName));
            Track(new TrackModel() { Type = eventName, Count = 1 });
            AppCenter.TrackEvent(eventName);
        }

        /// <summary>
        /// 定时上传埋点事件
        /// </summary>
        private void _timer_ElapsedAsync(object sender, ElapsedEventArgs e)
        {
            // Only the first parameter is passed, so useTime stays 0 for timer uploads, and the
            // returned result is not used.
            Upload(1000 * 30); //上传事件打点
        }

        /// <summary>
        /// Drains every queued event into one payload with hardware identifiers and posts it
        /// synchronously; returns false only when building or sending the request throws or the
        /// status is not a success.
        /// </summary>
        private bool Upload(int timeOut = 1000 * 30, int useTime = 0)
        {
            // Skips the request when there are neither events nor run time to send.
            if (useTime == 0 && this._queue.Count == 0) { return true; }
            bool isSuccess = true;

            var list = new List<TrackModel>();
            // Count and TryDequeue are separate calls, so a null result is checked; events
            // enqueued during the drain can join this batch.
            while (this._queue.Count > 0)
            {
                TrackModel item = null;
                this._queue.TryDequeue(out item);
                if (item != null) list.Add(item);
            }

            // Carries no user fields, unlike the payload built in Start.
            PostModel postModel = new PostModel()
            {
                List = list,
                DigitalPenSn = PenManager.Instance.IsConnected ? PenManager.Instance.CurrentPenId : "",
                UseTaking = useTime,
                CpuInfo = HardWareTool.GetCPUId(),
                HarddiskInfo = HardWareTool.GetDiskIds(),
                Mac = HardWareTool.GetMacAddresses(),
                SystemType = HardWareTool.GetOSType(),
                CpuSn = Ctools.CpuSn,
                DiskSn = Ctools.DiskSn,
                MonthBoardSn = Ctools.MonthBoardSn,
                BiosSn = Ctools.BiosSn
            };
            try
            {
                // Same signed, blocking request as in Start; a non-success status throws into the
                // catch below.
                var requestMessage = HttpFunctions.CreateSignRequest(HttpMethod.Post, _url, new StringContent(JsonConvert.SerializeObject(postModel), Encoding.UTF8, "application/json")).Result;
                var responseMessage = _httpClient.SendAsync(requestMessage).Result;
                responseMessage.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                isSuccess = false;
                Log.Error(ex.ToString());
            }
            return isSuccess;
        }

        /// <summary>
        /// 视频上报 
        /// </summary>
        /// <param name="recordType"></param>

        public static void VideoReport(string recordType)
        {
            // Queues the post on the thread pool so the caller returns at once; failures are only
            // logged.
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    PostVideoModel postModel = new PostVideoModel()
                    {
                        CpuSn = Ctools.CpuSn,
                        DiskSn = Ctools.DiskSn,
                        MonthBoardSn = Ctools.MonthBoardSn,
                        BiosSn = Ctools.BiosSn,
                        Model = recordType
                    };
                    // This post is not built by CreateSignRequest, and StringContent given only an
                    // encoding sends the JSON as text/plain; the response is not inspected.
                    var responseMessage = Instance._httpClient.PostAsync($"{App.PREFIX_VIKE}/welnevel/api/video/logReport", new StringContent(JsonConvert.SerializeObject(postModel), Encoding.UTF8)).Result;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.ToString());
                }
            });
        }
    }

    /// <summary>
    /// 收集模型
    /// </summary>
    [Serializable]
    public class TrackModel
    {
        /// <summary>
        /// 埋点类型
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// 当前访问量
        /// </summary>
        [JsonProperty("count")]
        public int Count { get; set; }
    }


    /// <summary>
    /// 收集模型
    /// </summary>
    [Serializable]
    public class PostModel
    {
        /// <summary>
        /// 埋点类型
        /// </summary>
        [JsonProperty("list")]
        public List<TrackModel> List { get; set; }

        /// <summary>
        /// 数位板sn
        /// </summary>
        [JsonProperty("digitalPenSn")]
        public string DigitalPenSn { get; set; }

        /// <summary>
        /// 应用使用时长
        /// </summary>
        [JsonProperty("useTaking")]
        public int UseTaking { get; set; }


        /// <summary>
        /// 主板sn===biosSN
        /// </summary>
        [JsonProperty("monthBoardSn")]
        public string MonthBoardSn { get; set; }

        /// <summary>
        /// CPUsn
        /// </summary>
        [JsonProperty("cpuSn")]
        public string CpuSn { get; set; }

        /// <summary>
        /// BIOSsn
        /// </summary>
        [JsonProperty("biosSn")]
        public string BiosSn { get; set; }

        /// <summary>
        /// 硬盘sn
        /// </summary>
        [JsonProperty("diskSn")]
        public string DiskSn { get; set; }

        /// <summary>
        /// Mac地址
        /// </summary>
        [JsonProperty("mac")]
        public string Mac { get; set; }

        /// <summary>
        /// CPU信息
        /// </summary>
        [JsonProperty("cpuInfo")]
        public string CpuInfo { get; set; }

        /// <summary>
        /// 系统类型
        /// </summary>
        [JsonProperty("systemType")]
        public string SystemType { get; set; }

        /// <summary>
        /// 硬盘信息
        /// </summary>
        [JsonProperty("harddiskInfo")]
        public string HarddiskInfo { get; set; }

        /// <summary>
        /// 备课授课云平台---用户Id
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }
        /// <summary>
        /// 备课授课云平台--组织id
        /// </summary>
        [JsonProperty("orgId")]
        public string OrgId { get; set; }

        /// <summary>
        /// 备课授课云平台---当前平台编码
        /// </summary>
        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }
        /// <summary>
        /// 备课授课云平台---登录平台编码
        /// </summary>
        [JsonProperty("loginPlatformCode")]
        public string LoginPlatformCode { get; set; }
    }
    /// <summary>
    /// 视频日志
    /// </summary>
    [Serializable]
    public class PostVideoModel
    {
        /// <summary>
        /// 主板sn===biosSN
        /// </summary>
        [JsonProperty("mainBoardSn")]
        public string MonthBoardSn { get; set; }

        /// <summary>
        /// CPUsn
        /// </summary>
        [JsonProperty("cpuSn")]
        public string CpuSn { get; set; }

        /// <summary>
        /// BIOSsn
        /// </summary>
        [JsonProperty("biosSn")]
        public string BiosSn { get; set; }

        /// <summary>
        /// 硬盘sn
        /// </summary>
        [JsonProperty("diskSn")]
        public string DiskSn { get; set; }

        /// <summary>
        /// 任务类型
        /// </summary>
        [JsonProperty("model")]
        public string Model { get; set; }
    }
}
