using IntelligentClass.CommonData.Common;
using IntelligentClass.CommonData.DigitalBrain;
using IntelligentClass.CommonData.Model;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentClass.CommonData
{
    /// <summary>
    /// All members are static, so one process holds one user and one environment, and a second
    /// LoadAsync call overwrites both for every caller.
    /// </summary>
    public class Main
    {
        #region 字段与属性
        internal static UserParam UserParam { get; private set; }

        /// <summary>
        /// A single client is shared by all requests, each limited to 20000 ms (20 s).
        /// </summary>
        internal static HttpClient HttpClient { get; } = new DigitalBrainClient(TimeSpan.FromMilliseconds(20000));

        /// <summary>
        /// Server that stands in for the built-in domains (time, config and the domain fallbacks),
        /// e.g. "http://127.0.0.1:8080" for a server on this machine. Null keeps the built-in
        /// domains; the domains of the fetched config apply either way.
        /// </summary>
        public static string ServerDomain { get; set; }

        #endregion

        #region 公开方法
        public static Task LoadAsync(UserParam userParam, EnvType envType, CancellationToken token = default)
        {
            // A failed time sync faults the returned task. A failed config step still completes it
            // without error, so completion alone does not mean books and classes were loaded.
            return Task.Run(async () =>
            {
                /*0-0 属性*/
                UserParam = userParam;
                Config.EnvType = envType;

                /*0-1 考虑到未来可能需要获取服务器时间的情况，先初始化时间*/
                try
                {
                    //获取服务器时间
                    await TimeTool.SetRemoteTimeAsync(token);
                }
                catch (Exception e)
                {
                    IntelligentClass.Logger.Log<IntelligentClass.Logger.Default>.Error("获取服务器时间失败，异常：" + e);
                    // Loading stops here and the caller gets the exception. Config, books and
                    // classes are then never requested.
                    throw;
                }

                /*0-1 获取配置、初始化域名、缓存用户信息*/
                //读取配置，目的是为了获取域名
                if (!await Config.SetConfigAsync())
                {
                    // Without the config the domains are unknown, so the book and class requests
                    // are skipped.
                    return;
                }

                /*0-3 并行获取电子教材、班级与学生*/
                await Task.WhenAll(
                        BookService.LoadBooksAndChaptersAsync(userParam, token),
                        ClassesService.LoadClassesAndStudentsAsync(userParam, token)
                    );

            });
        }

        public static string GetBooksJson()
        {
            return BookService.GetJson();
        }

        public static string GetClassesJson()
        {
            return ClassesService.GetJson();
        }

        #endregion

        #region 启课备课专用接口
        public static void HDKT_SetData(string booksJson, string classesJson)
        {
            // The method returns before the JSON is applied, and exceptions from SetJson are never
            // observed by the caller. Books are applied before classes.
            Task.Run(() =>
            {
                BookService.SetJson(booksJson);
                ClassesService.SetJson(classesJson);
            });
        }

        public static void HDKT_SetClasses(string classesJson)
        {
            Task.Run(() =>
            {
                ClassesService.SetJson(classesJson);
            });
        }
        #endregion

    }
}
