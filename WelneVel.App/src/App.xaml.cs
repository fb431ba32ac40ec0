/*
 * Holds the process-wide settings and service addresses as statics, and runs application startup
 * and shutdown. The constructor first hooks the three unhandled-exception sources and the
 * inter-process login events. OnStartup then stops on systems older than major version 6, starts
 * background work (security info, URL config, update check, mobile terminal), asks for login when
 * required and opens the main window. The domain prefix getters read AppUrls, which
 * SetBaseUrlsAsync fills in the background, so they return built-in defaults until that request
 * succeeds. OnExit stops, in sequence, the subsystems OnStartup started, then ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Net;
using CommandLine;
using System.Collections.Generic;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.View;
using IntelligentDesktop.Ipc;
using WelneVel.CommonUtils.Logger;
using WelneVel.CommonUtils;
using WelneVel.App.Controls;
using WelneVel.App.Controls.Drawing;
using WelneVel.App.Common;
using System.Net.Http;
using WelneVel.App.Modules.Main;
using System.Reflection;
using System.Threading;
using WelneVel.App.Modules.PPT;
using TELNERIO.Device.Pen;
using Unosquare.FFME.Shared;
using WelneVel.App.MobileTerminal;
using System.Runtime;
using System.Configuration;
using WelneVel.CommonUtils.Security;

namespace WelneVel.App
{
    public partial class App : System.Windows.Application
    {
        // FFmpeg录制画质
        public static float RecordQuality = 0f;
        // 录制帧率
        public static int FPS = 25;

        // 命令行参数
        public class Options
        {
            /// <summary>
            /// Filled from the optional --ID command-line option by the CommandLine parser; stays
            /// null when the option is absent.
            /// </summary>
            [Option("ID", Required = false)]
            public string StartMsg { get; set; }
        }

        #region 教育云平台带来的改变
        public const string QrCodeDownloadMobUrl = "http://jxb.eduplatform.example/jiaxiaobang.jsp";
        public const string BuyPenUrl = "http://mall.eduplatform.example/index.php?app=goods&id=116";
        public const string BuyPadUrl = "http://mall.eduplatform.example/index.php?app=goods&id=119";

        /// <summary>
        /// Both this list and ResourceTypeID hold seven entries separated by the full-width comma
        /// '，' rather than the ASCII comma, so any split must use that character.
        /// </summary>
        public const string ResourceTypeName = "教案，学案，课件，习题，微课，素材，拓展";
        public const string ResourceTypeID = "jl01，jl23，jl02，jl04，jl25，jl06，jl13";

        public const string XueyouCourseApiUrl = "http://203.0.113.15:8089/service/v3/api.do";

        public static string AuthorityCodes;
        public static bool HasAuthorityWithXuekewang;
        public static bool HasAuthorityWithXueyouwang;

        // 智库DB前缀  D08.1.2 新增
        public static string PREFIX_VIKE
        {
            get
            {
                // The null-conditional chain falls back to the built-in default while AppUrls is
                // still null (before SetBaseUrlsAsync finishes, or after it fails) or when the
                // config lacks this domain; it is evaluated on every read, so callers see the
                // configured value as soon as it arrives.
                return AppUrls?.UrlDomain?.WktDigitDomain ?? @"http://vike.gateway.eduplatform.example";
            }
        }

        public static string PREFIX_HDKT
        {
            get
            {
                return AppUrls?.UrlDomain?.HdcourseDomain ?? @"https://hdcourse.eduplatform.example";
            }
        }

        /// <summary>
        /// Unlike the getter-based prefixes, this initializer runs once when the type is
        /// initialized, so it keeps whatever AppUrls held at that moment and changes later only by
        /// assignment; every Query*Url getter below builds on it.
        /// </summary>
        public static string PREFIX_KC { get; set; } = AppUrls?.UrlDomain?.EduBrainResCourse ?? @"https://course.gateway.eduplatform.example";

        // 备课数据库
        public static string PREFIX_ZHKT
        {
            get
            {
                return AppUrls?.UrlDomain?.ZhktapiDomainGateway ?? @"http://zhkt.gateway.eduplatform.example";
            }
        }

        // 教学助手数据库
        public static string PREFIX_JXZS
        {
            get
            {
                return AppUrls?.UrlDomain?.EduBrainTeacherAssistant ?? @"https://assistant.gateway.eduplatform.example";
            }
        }

        // 天翼云数据库前缀
        public static string PREFIX_FILECENTER
        {
            get
            {
                return AppUrls?.UrlDomain?.Filecenter ?? @"http://filecenter.eduplatform.example";
            }
        }

        // 资源文件代理服务器域名  D08.1.2 新增
        public static string OPENAPIGATEWAY
        {
            get
            {
                return AppUrls?.UrlDomain?.Openapigateway ?? @"https://openapigateway.eduplatform.example";
            }
        }

        public static string QuerySubjectsUrl
        {
            get
            {
                // Each Query*Url getter appends a fixed path to PREFIX_KC at read time, e.g. a
                // prefix of P gives P + "/res-course/resource/querySubjects", so changing
                // PREFIX_KC changes all of them.
                return PREFIX_KC + @"/res-course/resource/querySubjects";
            }
        }

        public static string QueryEditionsUrl
        {
            get
            {
                return PREFIX_KC + @"/res-course/resource/queryEditions";
            }
        }

        public static string QueryVolumesUrl
        {
            get
            {
                return PREFIX_KC + @"/res-course/resource/queryVolumes";
            }
        }

        //教材列表
        public static string QueryBookUrl
        {
            get
            {
                return PREFIX_KC + @"/res-course/resource/queryTextbooks";
            }
        }

        //章节查询
        public static string QueryCatalogUrl
        {
            get
            {
                return PREFIX_KC + @"/res-course/resource/queryChapters";
            }
        }

        //我的资源
        public static string QueryMyResourceListUrl
        {
            get
            {
                return PREFIX_KC + @"/res-course/cloud/cloudList";
            }
        }

        //精品资源
        public static string QueryBoutiqueListUrl
        {
            get
            {
                return PREFIX_KC + @"/res-course/cloud/courseBoutiqueList";
            }
        }

        //教育大脑
        public static string QueryEduResourceListUrl
        {
            get
            {
                return PREFIX_KC + @"/res-course/cloud/eduResList";
            }
        }

        public static string AnyParamNoEmpty = "educloud";
        public static string DefaultPlatform = "888888";

        public static bool ExistEduCloundRes = true;
        public static bool IsFirstTimeOpenResource = true;
        #endregion
        public static string VersionStr
        {
            get
            {
                // 注意：使用自排序版本号
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Currently built the same way as VersionStr; this is the value shown to users in the
        /// unsupported-system message.
        /// </summary>
        public static string DisplayVersionStr
        {
            get
            {
                // 注意：使用自排序版本号
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        // 音视频缓存目录
        public static string CacheFolder { get => AppDomain.CurrentDomain.BaseDirectory.PathCombine(@"CacheData").CreateFolderIfNotExist(); }
        // 各软件隔离，否则容易启动更新时导致崩溃
        public static string SoftType { get => "8"; }

        /// <summary>
        /// Unlike CacheFolder, this getter only composes the path; CheckUpdate creates the folder
        /// before copying the updater into it.
        /// </summary>
        public static string UpdateFolder { get => AppDomain.CurrentDomain.BaseDirectory.PathCombine("update"); }

        //科目信息
        public static List<WelneVel.App.Modules.User.Model.Period> PeriodList;
        /// <summary>
        /// Replaces the list rather than appending, so repeated calls never duplicate entries;
        /// OnStartup calls it near its end, so PeriodList is null before then.
        /// </summary>
        internal static void InitPeriodList()
        {
            PeriodList = new List<WelneVel.App.Modules.User.Model.Period>()
            {
                new WelneVel.App.Modules.User.Model.Period {PeriodId="xx",PeriodName="小学" },
                new WelneVel.App.Modules.User.Model.Period {PeriodId="cz",PeriodName="初中" },
                new WelneVel.App.Modules.User.Model.Period {PeriodId="pg",PeriodName="高中" },
                new WelneVel.App.Modules.User.Model.Period {PeriodId="xq",PeriodName="幼教" },
                new WelneVel.App.Modules.User.Model.Period {PeriodId="zz",PeriodName="中职" },
                new WelneVel.App.Modules.User.Model.Period {PeriodId="gz",PeriodName="高职" },
            };
        }

        /// <summary>
        /// One shared client with a 20-second timeout for the whole process; HttpClient refuses
        /// changes to Timeout after its first request, so the value must be set here.
        /// </summary>
        public static HttpClient HttpClient { get; } = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(20),
        };

        public static string BaseEditFolder { get; set; }
        public static string BaseExportFolder { get; set; }

        public static string AppCenter_APP_ID { get => "<app-center-app-id>"; }

        /// <summary>
        /// Assigned in OnStartup before the main window opens; null before that.
        /// </summary>
        public static Task<SecurityInfo> GetSecurityTask { get; set; }

        /// <summary>
        /// Only SetBaseUrlsAsync assigns this, and it stays null if that request fails.
        /// </summary>
        public static JxzsConfig AppUrls { get; private set; }

        public static bool IsForceLogin { get; set; }

        /// <summary>
        /// The exception handlers are attached before anything else so that failures in the rest of
        /// construction and in OnStartup are reported.
        /// </summary>
        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            try
            {
                // Standard settings-migration pattern: after a version change UpgradeRequired
                // reads true, Upgrade copies the previous version's user settings, and saving the
                // flag as false keeps this from repeating on later starts; any failure is ignored.
                if (global::WelneVel.App.Properties.Settings.Default.UpgradeRequired)
                {
                    global::WelneVel.App.Properties.Settings.Default.Upgrade();
                    global::WelneVel.App.Properties.Settings.Default.UpgradeRequired = false;
                    global::WelneVel.App.Properties.Settings.Default.Save();
                }
            }
            catch { }

            #region 开启接收进程间消息
            // 监听公共登录更新事件
            IpcMemory.On("CommonLogin/Update/All", CommonLoginLaunch.Update);
            // Subscribed in the constructor so updates and deletions of the shared login published
            // by other processes are received from the earliest point of the app's life.
            IpcMemory.On("CommonLogin/Update/WelneVel", CommonLoginLaunch.UpdateMine);
            IpcMemory.On("CommonLogin/Delete/All", CommonLoginLaunch.Delete);
            #endregion
        }

        private void ShowGuidIfNeed()
        {
            try
            {
                var setting = global::WelneVel.App.Properties.Settings.Default;
                // The flag is cleared and saved only after the modal guide closes; if showing it
                // throws, the flag stays set and the guide appears again next start.
                if (setting.ShowGuid_41)
                {
                    Singleton<GuidWindow>.ShowDialog();
                    setting.ShowGuid_41 = false;
                    setting.Save();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// 异步检测更新
        /// </summary>
        private void CheckUpdate()
        {
            // 启动软件升级工具
            string softwareSourceFile = AppDomain.CurrentDomain.BaseDirectory.PathCombine(@"TY.Update.exe");
            //更新程序目录
            UpdateFolder.CreateFolderIfNotExist();
            // The updater is run from a copy in the update folder, not from the base directory;
            // the copy is made when missing and replaced when its MD5 differs from the source, so
            // a newer shipped updater always takes effect.
            string upgradeSoftwareCacheFile = UpdateFolder.PathCombine(@"TY.Update.exe");
            if (!File.Exists(upgradeSoftwareCacheFile))
            {
                //文件不存在
                File.Copy(softwareSourceFile, upgradeSoftwareCacheFile, true);
            }
            else
            {
                var md5Source = MD5Tool.EncryptFile(softwareSourceFile);
                var md5Target = MD5Tool.EncryptFile(upgradeSoftwareCacheFile);
                if (!string.Equals(md5Source, md5Target))
                {
                    File.Copy(softwareSourceFile, upgradeSoftwareCacheFile, true);
                }
            }

            // Launching is skipped when any updater instance is already running, so repeated
            // starts never spawn a second one.
            if (!IsUpdateProcessExist())
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = upgradeSoftwareCacheFile;
                    process.StartInfo.Arguments = VersionStr + " " + SoftType + " " + "0";
                    process.Start();
                }
            }
        }

        /// <summary>
        /// Case-sensitive substring match on every running process name, so any process whose name
        /// contains "TY.Update" counts.
        /// </summary>
        public static bool IsUpdateProcessExist()
        {
            foreach (var process in Process.GetProcesses())
            {
                if (process.ProcessName.Contains("TY.Update"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 初始化接口Url配置
        /// </summary>
        private void SetBaseUrlsAsync()
        {
            // Fire-and-forget: the method returns at once, and a failed request is only logged,
            // leaving AppUrls null so the prefix getters keep their defaults.
            Task.Run(async () =>
            {
                #region V1版本
                try
                {
                    AppUrls = await HttpFunctions.GetConfigAsync();
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                #endregion
            });
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Log.Info($"程序启动，版本：{VersionStr}");

            AppCenter.Register(AppCenter_APP_ID);
            // Multicore JIT: the first run records "ProfileFile" in the base directory, and later
            // starts use it to compile methods on background threads.
            ProfileOptimization.SetProfileRoot(AppDomain.CurrentDomain.BaseDirectory);
            ProfileOptimization.StartProfile("ProfileFile");

            // Removes the per-host connection cap and enables TLS 1.0, 1.1 and 1.2 for connections
            // made through ServicePointManager.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            TimeTool.CheckAndSetRemoteTime();

            // 恢复鼠标光标
            SystemUtils.ResetSystemMouseStyle();
            // 初始化唯一绘图引擎的Measure属性设置
            GlobalConstantCU.InvalidateMeasure();

            //操作系统版本不对不允许启动
            if (Environment.OSVersion.Version.Major < 6)//6.0及以上均可
            {
                // Major versions below 6 are refused; the notice is modal, so the process exits
                // only after the user dismisses it.
                var infoWindow = Singleton<InfoWindow>.Instance;
                infoWindow.InfoText = $"微课通V{DisplayVersionStr}适用于win7及以上系统。";
                infoWindow.OKText = "确定";
                infoWindow.ShowDialog();

                Environment.Exit(0);
            }
            else
            {
                // 异步运行，用于释放主线程，减少阻塞
                GetSecurityTask = Task.Run(async () => await HttpFunctions.GetSecurityInfoAsync());

                // FFmpeg libraries are loaded from the application directory; multithreaded video
                // rendering is turned off while a debugger is attached.
                Unosquare.FFME.MediaElement.FFmpegDirectory = AppDomain.CurrentDomain.BaseDirectory;
                Unosquare.FFME.MediaElement.FFmpegLoadModeFlags = FFmpegLoadMode.FullFeatures;
                Unosquare.FFME.MediaElement.EnableWpfMultiThreadedVideo = !Unosquare.FFME.Platform.GuiContext.Current.IsInDebugMode;

                // 读取配置的录制帧率
                if (int.TryParse(ConfigurationManager.AppSettings["FPS"], out var fps)) FPS = fps;

                // The guide is shown before login, so on first run it is the first window the user
                // sees.
                ShowGuidIfNeed();
                AppDomain.CurrentDomain.BaseDirectory.PathCombine(@"temp").CreateFolderIfNotExist();

                LiteDBW.InitAsync();
                FixPopupBug();
                SetBaseUrlsAsync();

                // 是否强制登录（需要配置文件更新）
                IsForceLogin = string.Equals(LiteDBW.GetConfig("IsForceLogin") ?? "1", "1");
                UserService.UpdateIsForceLoginAsync();

                // IsForceLogin, computed just above, treats a missing config value as "1", so
                // login is forced unless a different value has been stored.
                var user = CommonLogin.GetUser();
                // With no stored user and forced login, a modal login dialog opens; if it closes
                // without setting a current user (window closed or cancelled), the process ends.
                if (user is null && IsForceLogin)
                {
                    //若无密码进入知课时且未进行过登录操作(忘记密码)
                    Current.Properties["CommonLogin"] = true;
                    // 使用通用登录作为登录界面 2020-2-26
                    Singleton<LoginWindow>.ShowDialog();
                    if (UserService.Instance.CurrentUser == null)
                    {
                        //1.在输入框点击右上角X关闭软件 
                        //2.在输入框点击取消按钮关闭软件
                        Environment.Exit(0);
                    }
                }

                // When login is not forced and no user is stored, startup continues with no
                // current user; the mirror handler then shows "匿名用户".
                if (user != null)
                {
                    UserService.Instance.CurrentUser = user;
                }

                // WPF makes the first window created the MainWindow, which here could be the guide
                // or login dialog, so it is set explicitly before showing.
                Current.MainWindow = Singleton<MainWindow>.Instance;
                Singleton<MainWindow>.Show();
                TrayIt.Show();

                Task.Run(() =>
                {
                    // FFmpeg initialization runs off the UI thread so the main window can appear
                    // without waiting for it.
                    FFmpegTool.Init();
                });

                // 初始化笔
                PenManager.Instance.Init(false, true, true);

                // 启动行为管理器
                BehaviorManager.StartAsync();

                // 启动PPT监听器
                PPTMonitor.Start();

                // 检查检测更新
                Task.Run(() => { CheckUpdate(); });

                #region 移动互动 init
                // Exposed so other code can await mobile setup; MobileTerminalManager stays null
                // until this task has run.
                MobileInitTask = Task.Run(() =>
                {
                    MobileTerminalManager = new MobileTerminalManager();
                    // Removing before adding keeps the handler attached exactly once.
                    MobileTerminalManager.IosScreenMirrorStarting -= MobileTerminalManager_IosScreenMirrorStarting;
                    MobileTerminalManager.IosScreenMirrorStarting += MobileTerminalManager_IosScreenMirrorStarting;
                    MobileTerminalManager.RemoteControllStarted += (b) =>
                    {
                        // Dispatcher.Invoke runs the notification on the UI thread whatever thread
                        // raises the event.
                        this.Dispatcher.Invoke(() =>
                        {
                            MessageNotifier.Info("连接移动讲台！");
                        });
                    };
                    MobileTerminalManager.RemoteControllStopped += () =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            MessageNotifier.Info("断开移动讲台！");
                        });
                    };
                    MobileTerminalManager.Start();
                });
                #endregion

                InitPeriodList();
                ShapeRecognizer.Instance.Init();
            }
        }

        public static void FixPopupBug()
        {
            // MenuDropAlignment is true when the system opens menus to the left (right-handed
            // tablet setting); clearing the private static field makes menus and popups open to
            // the right. This depends on WPF's internal field name, since GetField finds it by
            // that name.
            if (SystemParameters.MenuDropAlignment)
            {
                var bindingFlags = BindingFlags.NonPublic | BindingFlags.Static;
                typeof(SystemParameters).GetField("_menuDropAlignment", bindingFlags)
                .SetValue(null, false);
            }
        }

        public static MobileTerminalManager MobileTerminalManager { get; private set; }

        private string MobileTerminalManager_IosScreenMirrorStarting()
        {
            string userName = string.Empty;
            // Invoke is synchronous, so userName is set before the return; e.g. a user named 张三
            // yields "微课通-张三".
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (UserService.Instance.CurrentUser != null)
                {
                    userName = UserService.Instance.CurrentUser.TrueName;
                }
                else
                {
                    userName = "匿名用户";
                }
            });
            return $"微课通-{userName}";
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);

            Log.Info("程序开始退出");

            // Subsystems stop in the listed sequence; if any step throws, the remaining steps and
            // Environment.Exit are skipped and only a warning is logged.
            try
            {
                LockController.Stop();
                SystemSleep.RestoreForCurrentThread();
                TrayIt.Hide();

                FFmpegTool.Vike_Exit();

                BehaviorManager.StopSync();

                // 退出笔
                PenManager.Instance.Close();

                // 关闭PPT监听器
                PPTMonitor.Stop();

                // 恢复系统默认鼠标样式
                SystemUtils.ResetSystemMouseStyle();

                ShapeRecognizer.Instance.Dispose();
                MobileTerminalManager?.Dispose();
                // Ends the process explicitly with code 0, including any foreground threads still
                // running.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.ToString());
            }
            finally
            {
                Log.Info("程序结束退出");
            }
        }

        /// <summary>
        ///应用程序域未处理异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // This handler cannot stop the runtime from terminating the process; it only logs and
            // tries to show the notice.
            try
            {
                SystemUtils.ResetSystemMouseStyle();

                // Win32Exceptions are only logged; every other exception is logged and also brings
                // up the restart notice.
                if (e.ExceptionObject is System.ComponentModel.Win32Exception)//屏蔽键盘钩子死锁异常(猜测)
                {
                    Log.Error("应用程序域发生错误，异常信息：" + e.ExceptionObject.ToString());
                }
                else
                {
                    Log.Error("应用程序域发生错误，异常信息：" + e.ExceptionObject.ToString());
                    // 跨线程调用
                    this.Dispatcher.Invoke(() =>
                    {
                        // 如果再次弹窗，则会阻断主线程，导致所有进程都没法响应。
                        if (Singleton<InfoWindow>.HasInstance == false)
                        {
                            var infoWindow = Singleton<InfoWindow>.Instance;
                            infoWindow.InfoText = "程序遇到异常，请重新启动应用程序！";
                            infoWindow.OKText = "确定";
                            infoWindow.Show();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// WPF主程序中发生的异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running after an exception on
            // the UI thread instead of shutting down.
            e.Handled = true;
            try
            {
                SystemUtils.ResetSystemMouseStyle();

                if (e.Exception is System.ComponentModel.Win32Exception)//屏蔽键盘钩子死锁异常(猜测)
                {
                    Log.Error("应用程序域发生错误，异常信息：" + e.Exception.ToString());
                }
                else
                {
                    Log.Error("应用程序域发生错误，异常信息：" + e.Exception.ToString());
                    // 跨线程调用
                    this.Dispatcher.Invoke(() =>
                    {
                        // 如果再次弹窗，则会阻断主线程，导致所有进程都没法响应。
                        if (Singleton<InfoWindow>.HasInstance == false)
                        {
                            var infoWindow = Singleton<InfoWindow>.Instance;
                            infoWindow.InfoText = "程序遇到异常，请重新启动应用程序！";
                            infoWindow.OKText = "确定";
                            infoWindow.Show();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// 线程调度器中发生的异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.Error("任务调度器中发生未处理的异常:" + e.Exception.ToString());
            // Marking it observed stops the runtime's unobserved-task policy from escalating the
            // exception; such exceptions include those thrown by the fire-and-forget tasks started
            // in OnStartup.
            if (!e.Observed)
            {
                e.SetObserved();
            }
        }

        /// <summary>
        /// Assigned in OnStartup; null before then.
        /// </summary>
        public static Task MobileInitTask { get; private set; }

        public static void SetHwnd(int hwnd)
        {
            // When the camera window exists, the handle is kept on that window and 0 is passed to
            // the recorder, which the log line describes as screen recording; otherwise the given
            // window is recorded directly.
            if (Singleton<Modules.Camera.CameraWindow>.HasInstance)
            {
                Singleton<Modules.Camera.CameraWindow>.Instance.KeepHwnd = hwnd;
                FFmpegTool.Record_setHwnd(0);
                Log.Info("摄像头窗口存在，将录制屏幕");
            }
            else
            {
                FFmpegTool.Record_setHwnd(hwnd);
            }
        }
    }
}
