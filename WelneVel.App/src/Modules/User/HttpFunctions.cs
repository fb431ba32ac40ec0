/*
 * Wraps the education platform's HTTP endpoints as static async calls that post or get JSON, sign
 * each request with gateway headers and map the reply onto models. Every call goes through
 * CreateSignRequest and SendAsync on one shared client. Most calls then pass the parsed reply
 * through Check6 or Check7, depending on the service generation, and these throw LoginException on
 * a non-success code; a few read the code themselves and return null or false instead. The user
 * calls read UserId, SessionId, AccessToken and AAMUrl from a UserModel, so those must be filled
 * before the calls are made, and the login-token calls write LoginToken back into the same model.
 * Uploads take their own route: GetCosStsAsync supplies the session token that PutCosFileAsync
 * sends through an unsigned client, and FinishUploadCosAsync and AddCosResourceAsync then register
 * the stored object.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntelligentClass.CommonData.DigitalBrain;
using IntelligentClass.CommonUtils.Authorization;
using Newtonsoft.Json.Linq;
using WelneVel.App.Modules.Main;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.Model.Config;
using WelneVel.App.Modules.User.Model.Cos;
using WelneVel.App.Modules.User.Model.Platform;
using WelneVel.App.Modules.User.Model.User70;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.User
{
    /// <summary>
    /// Requests to the education platform. 6.0 services answer with "result" (and "data"), 7.0
    /// services with "code" (and "result"); "000000" is success. Gateway hosts are signed like
    /// 004's DigitalBrainClient (its handler and headers are reused).
    /// </summary>
    public static class HttpFunctions
    {
        /// <summary>
        /// When set by code, every built-in domain below is replaced by it (a test or a library
        /// caller points the client at its own server); no setting sets it.
        /// </summary>
        public static string ServerDomain { get; set; }

        /// <summary>
        /// These are properties, not fields, so each request reads ServerDomain afresh, and setting
        /// it at run time redirects every later call.
        /// </summary>
        private static string Jxzs => ServerDomain ?? "https://assistant.gateway.eduplatform.example";
        private static string Zhkt => ServerDomain ?? "http://zhkt.gateway.eduplatform.example";
        private static string Kc => ServerDomain ?? "https://course.gateway.eduplatform.example";
        private static string Hdkt => ServerDomain ?? "https://hdcourse.eduplatform.example";

        /// <summary>
        /// Domains of the fetched configuration (App.AppUrls), replaced by ServerDomain when set;
        /// read through a delegate, so App (WPF) is only touched without ServerDomain.
        /// </summary>
        private static string Configured(Func<string> configured) => ServerDomain ?? configured();

        /// <summary>
        /// Without a fetched configuration this host falls back to App.PREFIX_JXZS, while the
        /// download and preview prefixes below have no fallback and stay null.
        /// </summary>
        private static string JxzsCos => Configured(() => App.AppUrls?.UrlDomain?.JxzsCosDomain ?? App.PREFIX_JXZS);
        private static string CosDownload => Configured(() => App.AppUrls?.UrlDomain?.CosDownloadUrl);
        private static string CosPreview => Configured(() => App.AppUrls?.UrlDomain?.CosPreviewUrl);

        /// <summary>
        /// One client is shared by every signed call; a request running longer than 20 seconds is
        /// cancelled by HttpClient with a TaskCanceledException.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient(new DigitalBrainClientHandler()) { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// File uploads to the object store: no gateway signature, no time limit (the caller cancels).
        /// </summary>
        private static readonly HttpClient uploadClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        #region 请求

        /// <summary>
        /// Builds a request carrying the gateway signature headers.
        /// </summary>
        public static async Task<HttpRequestMessage> CreateSignRequest(HttpMethod method, string url, HttpContent content)
        {
            // Content is attached before the headers are computed, but the signature headers are
            // derived only from the URL and the HTTP method name.
            var request = new HttpRequestMessage(method, url) { Content = content };
            // TryAddWithoutValidation keeps the header values exactly as given; a name that
            // HttpClient reserves for content headers returns false and is silently skipped.
            foreach (var (name, value) in await DigitalBrainClient.GetHeadersAsync(url, method.Method))
                request.Headers.TryAddWithoutValidation(name, value);
            return request;
        }

        private static async Task<JObject> SendAsync(HttpMethod method, string url, JObject body, CancellationToken token)
        {
            // A null body means no content at all, which is how GetAsync sends a GET; any other
            // body is serialized as UTF-8 JSON.
            var request = await CreateSignRequest(method, url, body == null ? null : new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
            // The HTTP status is not checked here: the body is parsed whatever the status code,
            // and a body that is not JSON makes JObject.Parse throw.
            var response = await httpClient.SendAsync(request, token);
            return JObject.Parse(await response.ReadAsStringAsync());
        }

        /// <summary>
        /// PostAsync and GetAsync only fix the method; the cancellation token defaults to none.
        /// </summary>
        private static Task<JObject> PostAsync(string url, JObject body, CancellationToken token = default) => SendAsync(HttpMethod.Post, url, body, token);

        private static Task<JObject> GetAsync(string url, CancellationToken token = default) => SendAsync(HttpMethod.Get, url, null, token);

        /// <summary>
        /// 6.0 style reply: "result" must be "000000"; otherwise the reply's code and message go
        /// into a LoginException.
        /// </summary>
        private static JObject Check6(JObject reply)
        {
            // A reply with no "result" at all yields null here, so it fails as well and is
            // reported with the code "999999".
            var code = reply.Value<string>("result");
            if (code != "000000")
                throw new LoginException(code ?? "999999", reply.Value<string>("message") ?? reply.Value<string>("msg") ?? "请求失败");
            return reply;
        }

        /// <summary>
        /// 7.0 style reply: "code" must be "000000"; the payload is "result".
        /// </summary>
        private static JToken Check7(JObject reply)
        {
            var code = reply.Value<string>("code");
            if (code != "000000")
                throw new LoginException(code ?? "999999", reply.Value<string>("message") ?? reply.Value<string>("msg") ?? "请求失败");
            // The payload is returned without checking it, so a success reply that lacks "result"
            // gives null to the caller.
            return reply["result"];
        }

        #endregion

        #region 配置

        /// <summary>
        /// 接口地址配置
        /// </summary>
        public static async Task<JxzsConfig> GetConfigAsync()
        {
            // No Check6 is applied: the whole reply, including its code fields, is deserialized
            // into the configuration.
            return (await PostAsync(Jxzs.UrlCombine("/teacher-assistant/api/helpCenter/getHelp1"), new JObject())).ToObject<JxzsConfig>();
        }

        /// <summary>
        /// 微课通配置（是否强制登录），失败时为 null
        /// </summary>
        public static async Task<WktConfig> GetWktConfigAsync()
        {
            // Every failure here, including a timeout or an error code, is logged and turned into
            // null, so callers must treat null as "no configuration".
            try
            {
                return Check6(await PostAsync(Jxzs.UrlCombine("/teacher-assistant/api/wkt/getConfig"), new JObject()))["data"]?.ToObject<WktConfig>();
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Signing settings: a random value is posted and the reply's "data" is decrypted with it
        /// into appKey/appCode/appSecret.
        /// </summary>
        public static async Task<SecurityInfo> GetSecurityInfoAsync()
        {
            // GenRandom returns the value that is posted and, through bytes, the key that
            // DES3DecryptEx later uses to decrypt the reply.
            var random = EncryptUtils.GenRandom(out var bytes);
            var reply = Check6(await PostAsync(Hdkt.UrlCombine("/hdcourse/api/digitalBrain/getConfig"), new JObject(new JProperty("random", random))));
            // A missing or non-Base64 "data" makes Convert.FromBase64String throw before the field
            // count is checked.
            var fields = EncryptUtils.DES3DecryptEx(bytes, Convert.FromBase64String(reply.Value<string>("data"))).Split('/');
            if (fields.Length < 4)
                throw new InvalidOperationException("无效数据：" + reply);
            // Field 0 is skipped and the rest are passed in the order 1, 3, 2; for example
            // "a/b/c/d" gives SecurityInfo("b", "d", "c").
            return new SecurityInfo(fields[1], fields[3], fields[2]);
        }

        #endregion

        #region 登录

        /// <summary>
        /// 账号可登录的平台
        /// </summary>
        public static async Task<List<LoginPlatform>> QueryPlatformAsync(string userName, CancellationToken token = default)
        {
            // An absent "data" gives an empty list rather than null, so callers can iterate
            // without a check.
            var reply = Check6(await PostAsync(Jxzs.UrlCombine("/teacher-assistant/api/loginPlatform/query"), new JObject(new JProperty("account", userName)), token));
            return reply["data"]?.ToObject<List<LoginPlatform>>() ?? new List<LoginPlatform>();
        }

        /// <summary>
        /// 平台提供的密码加密
        /// </summary>
        public static async Task<string> GetEncryptPasswordAsync(LoginPlatform platform, string password, CancellationToken token = default)
        {
            // The platform's BaseUrl is posted to exactly as stored, without any path joined onto
            // it.
            return Check6(await PostAsync(platform.BaseUrl, new JObject(new JProperty("password", password)), token)).Value<string>("data");
        }

        /// <summary>
        /// 平台参数
        /// </summary>
        public static async Task<PlatformParams> GetLoginPlatformDetailAsync(string userPlatformCode, string loginPlatformCode, CancellationToken token = default)
        {
            var reply = await PostAsync(Jxzs.UrlCombine("/teacher-assistant/api/platformParams/get"), new JObject(
                new JProperty("userPlatformCode", userPlatformCode),
                new JProperty("loginPlatformCode", loginPlatformCode)), token);
            return Check6(reply)["data"].ToObject<PlatformParams>();
        }

        /// <summary>
        /// 开放平台令牌；失败或为空时抛出
        /// </summary>
        public static async Task<string> GetAccessTokenAsync(string loginPlatformCode, CancellationToken token = default)
        {
            // The token sits at the top level of the reply, not under "data", and an empty value
            // is turned into an exception instead of being returned.
            var accessToken = Check6(await PostAsync(Zhkt.UrlCombine("/hdcourse/getHdktToken"), new JObject(new JProperty("loginPlatformCode", loginPlatformCode)), token)).Value<string>("accessToken");
            if (string.IsNullOrEmpty(accessToken))
                throw new InvalidOperationException("获取accessToken为空，平台码:" + loginPlatformCode);
            return accessToken;
        }

        /// <summary>
        /// The same body is shared by all four login calls; only the target URL and the reply check
        /// differ between them.
        /// </summary>
        private static JObject LoginBody(string userName, string password, LoginPlatform platform) => new JObject(
            new JProperty("account", userName),
            new JProperty("password", password),
            new JProperty("platformCode", platform.LoginPlatformCode));

        /// <summary>
        /// 6.0 登录：返回 personid、usessionid、platformCode、status
        /// </summary>
        public static async Task<UserModel> GetSimpleUserAsync(string userName, string password, LoginPlatform platform, string accessToken, CancellationToken token = default)
        {
            // The access token is appended to LoginUrl by plain string concatenation, so the
            // stored URL must already end where the token belongs.
            return Check6(await PostAsync(platform.LoginUrl + accessToken, LoginBody(userName, password, platform), token)).ToObject<UserModel>();
        }

        /// <summary>
        /// 6.0 加密登录（平台的加密登录地址）
        /// </summary>
        public static async Task<UserModel> EncryptLogin6Async(string userName, string password, LoginPlatform platform, string accessToken, CancellationToken token = default)
        {
            return Check6(await PostAsync(platform.JmLoginUrl + accessToken, LoginBody(userName, password, platform), token)).ToObject<UserModel>();
        }

        /// <summary>
        /// 6.0 用户详情
        /// </summary>
        public static async Task<UserModel> GetDetailUserAsync(string platformUrl, string userId, string accessToken, CancellationToken token = default)
        {
            // The user ID and the token go into the path and the query unescaped.
            return Check6(await GetAsync(platformUrl.UrlCombine("/aamif/rest/user/" + userId + "?accessToken=" + accessToken), token))["data"].ToObject<UserModel>();
        }

        /// <summary>
        /// Builds the model from a 7.0 login result, whose user may be nested under "user" or be
        /// the result itself; the session ID is always read from the result's top level.
        /// </summary>
        private static UserModel FromUser7(JToken result, string userName)
        {
            var user7 = result["user"]?.ToObject<User7>() ?? result.ToObject<User7>();
            return new UserModel
            {
                User7 = user7,
                UserId = user7.UserId,
                TrueName = user7.Name,
                PlatformCode = user7.PlatformCode,
                SessionId = result.Value<string>("usessionid"),
                UserName = userName,
            };
        }

        /// <summary>
        /// 7.0 登录
        /// </summary>
        public static async Task<UserModel> GetUser7Async(string userName, string password, LoginPlatform platform, string accessToken, CancellationToken token = default)
        {
            // This differs from EncryptLogin7Async only in taking LoginUrl instead of JmLoginUrl.
            return FromUser7(Check7(await PostAsync(platform.LoginUrl + accessToken, LoginBody(userName, password, platform), token)), userName);
        }

        /// <summary>
        /// 7.0 加密登录
        /// </summary>
        public static async Task<UserModel> EncryptLogin7Async(string userName, string password, LoginPlatform platform, string accessToken, CancellationToken token = default)
        {
            return FromUser7(Check7(await PostAsync(platform.JmLoginUrl + accessToken, LoginBody(userName, password, platform), token)), userName);
        }

        /// <summary>
        /// 7.0 用户所在平台码
        /// </summary>
        public static async Task<string> GetUser7UserPlatformCodeAsync(UserModel user, string platformUrl, string accessToken, CancellationToken token = default)
        {
            // Needs UserId and Orgaid already set on the user; the code is read from
            // "platform_code" inside the 7.0 result.
            return Check7(await GetAsync(platformUrl.UrlCombine("/account/api/user/platform?user_id=" + user.UserId + "&org_id=" + user.Orgaid + "&accessToken=" + accessToken), token)).Value<string>("platform_code");
        }

        /// <summary>
        /// 智慧课堂平台是否已付费
        /// </summary>
        public static async Task<bool> GetIfPayAsync(string userId, CancellationToken token = default)
        {
            // Only the exact string "1" counts as paid; a missing "isPay" gives false.
            return string.Equals(Check6(await PostAsync(Zhkt.UrlCombine("/hdcourse/api/pay/isPay"), new JObject(new JProperty("userId", userId)), token)).Value<string>("isPay"), "1");
        }

        /// <summary>
        /// 统一登录令牌（6.0）
        /// </summary>
        public static async Task SetLoginToken6Async(UserModel user, CancellationToken token = default)
        {
            // The 6.0 service uses the camelCase names userId and loginToken, where the 7.0 call
            // below uses user_id and login_token.
            user.LoginToken = Check6(await PostAsync(user.AAMUrl.UrlCombine("/aamif/rest/loginToken/create?accessToken=" + user.AccessToken), new JObject(
                new JProperty("userId", user.UserId), new JProperty("usessionid", user.SessionId)), token)).Value<string>("loginToken");
        }

        /// <summary>
        /// 统一登录令牌（7.0）
        /// </summary>
        public static async Task SetLoginToken7Async(UserModel user, CancellationToken token = default)
        {
            user.LoginToken = Check7(await PostAsync(user.AAMUrl.UrlCombine("/account/api/loginToken/create?accessToken=" + user.AccessToken), new JObject(
                new JProperty("user_id", user.UserId), new JProperty("usessionid", user.SessionId)), token)).Value<string>("login_token");
        }

        /// <summary>
        /// 刷新 6.0 会话；platformUrl 为空时用用户的 AAM 地址
        /// </summary>
        public static async Task<bool> UpdateSession6Async(UserModel user, string platformUrl, CancellationToken token = default)
        {
            // Unlike most calls, an error code gives false instead of throwing, but network
            // failures and timeouts still throw; a null platformUrl falls back to the user's AAM
            // address.
            var reply = await PostAsync((platformUrl ?? user.AAMUrl).UrlCombine("/aamif/rest/session/update?accessToken=" + user.AccessToken), new JObject(new JProperty("usessionid", user.SessionId)), token);
            return reply.Value<string>("result") == "000000";
        }

        /// <summary>
        /// 刷新 7.0 会话
        /// </summary>
        public static async Task<bool> UpdateSession7Async(UserModel user, CancellationToken token = default)
        {
            // This is the 7.0 counterpart: it reads "code" instead of "result" and always uses the
            // AAM address.
            var reply = await PostAsync(user.AAMUrl.UrlCombine("/account/api/session/update?accessToken=" + user.AccessToken), new JObject(new JProperty("usessionid", user.SessionId)), token);
            return reply.Value<string>("code") == "000000";
        }

        /// <summary>
        /// 登录日志（不等待、不抛出）
        /// </summary>
        public static async void ReportUser(UserModel user, CancellationToken token = default)
        {
            // As an async void method, the caller cannot await it and an uncaught exception would
            // be raised on the synchronization context, so every failure is caught and logged
            // here.
            try
            {
                await PostAsync(Jxzs.UrlCombine("/teacher-assistant/api/loginLog/add"), new JObject(
                    new JProperty("userId", user.UserId),
                    new JProperty("platformCode", user.PlatformCode),
                    new JProperty("loginPlatformCode", user.LoginPlatform?.LoginPlatformCode),
                    new JProperty("softType", "8")), token);
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        #endregion

        #region 加密用户信息

        /// <summary>
        /// 平台的用户信息解密密钥
        /// </summary>
        public static async Task<string> GetDecryptKeyAsync(string loginPlatformCode, CancellationToken token = default)
        {
            // The key is read from "data" as a string and returned without further processing.
            return Check6(await PostAsync(Jxzs.UrlCombine("/teacher-assistant/api/platform/getDecryptKey"), new JObject(new JProperty("loginPlatformCode", loginPlatformCode)), token)).Value<string>("data");
        }

        /// <summary>
        /// 6.0 加密的用户信息（含 userinfo）
        /// </summary>
        public static async Task<JObject> GetEncryptAsync(UserModel user, CancellationToken token = default)
        {
            // The whole checked reply is returned, so the caller picks the encrypted "userinfo"
            // out of it.
            return Check6(await GetAsync(user.AAMUrl.UrlCombine("/aamif/rest/user/security/" + user.UserId + "?accessToken=" + user.AccessToken), token));
        }

        /// <summary>
        /// 7.0 加密的用户信息（result 下以用户 ID 为键）
        /// </summary>
        public static async Task<JObject> GetEncrypt7Async(UserModel user, CancellationToken token = default)
        {
            // The full reply is returned rather than the result Check7 gives, because the caller
            // looks up its entries by user ID under "result".
            var reply = await GetAsync(user.AAMUrl.UrlCombine("/account/api/user/security?user_ids=" + user.UserId + "&accessToken=" + user.AccessToken), token);
            // Called only for its throw on a non-success code; its return value is discarded.
            Check7(reply);
            return reply;
        }

        #endregion

        #region 资源

        /// <summary>
        /// These are the common user fields for the resource services; a user without a
        /// LoginPlatform sends a null loginPlatformCode.
        /// </summary>
        private static JObject UserBody(UserModel user) => new JObject(
            new JProperty("userId", user.UserId),
            new JProperty("userSessionId", user.SessionId),
            new JProperty("platformCode", user.PlatformCode),
            new JProperty("loginPlatformCode", user.LoginPlatform?.LoginPlatformCode));

        /// <summary>
        /// 教师教材
        /// </summary>
        public static async Task<List<TextBook>> GetBooksAsync(UserModel user, CancellationToken token = default)
        {
            // A success reply without "data" makes ToObject fail on null, so "data" is expected to
            // be present.
            return Check6(await PostAsync(Kc.UrlCombine("/res-course/userTextBook/listUserTextBook"), UserBody(user), token))["data"].ToObject<List<TextBook>>();
        }

        /// <summary>
        /// 教材章节（单层），失败时为 null
        /// </summary>
        public static async Task<List<Chapter>> GetChapterByBookAsync(UserModel user, TextBook book, CancellationToken token = default)
        {
            // The common user fields are extended with the chapter query, with the textbook ID as
            // parent and the record ID as id; the "0" values are sent as they stand.
            var body = UserBody(user);
            body.Add("parentType", "0");
            body.Add("parentId", book.TextbookId);
            body.Add("id", book.Id);
            body.Add("retType", "0");
            var reply = await PostAsync(Kc.UrlCombine("/res-course/resource/queryChapters"), body, token);
            // An error code is logged and gives null instead of an exception, but "data.list" must
            // be present on success.
            if (reply.Value<string>("result") != "000000")
            {
                Log.Error("GetChapterByBookAsync返回码错误：" + reply.Value<string>("result"));
                return null;
            }
            return reply["data"]["list"].ToObject<List<Chapter>>();
        }

        /// <summary>
        /// 云盘文件夹（folderId 下一层），失败时为 null
        /// </summary>
        public static async Task<List<Chapter>> GetCMSFolderAsync(UserModel user, string folderId)
        {
            try
            {
                // Only a 6.0 style success reply continues, and no cancellation token is passed,
                // so this call can be stopped only by the client timeout.
                var reply = Check6(await GetAsync(user.CmsGatewayDomain.UrlCombine("/cms-gateway/folder/list?userId=" + user.UserId + "&folderId=" + folderId + "&accessToken=" + user.AccessToken)));
                var list = new List<Chapter>();
                // A missing "data" gives an empty list; a "data" that is not an array throws, is
                // caught below and gives null.
                foreach (var item in reply.Value<JArray>("data") ?? new JArray())
                {
                    // Folders are mapped onto Chapter, with the requested folder as parent, so the
                    // same tree code can show them.
                    list.Add(new Chapter
                    {
                        ChapterId = item.Value<string>("id"),
                        ChapterTitle = item.Value<string>("name"),
                        ChapterPid = folderId,
                    });
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 网盘容量信息（原样返回）
        /// </summary>
        public static Task<JObject> GetDiskSpaceInfoAsync(string url, CancellationToken token = default) => GetAsync(url, token);

        /// <summary>
        /// 开通网盘
        /// </summary>
        public static async Task<bool> CreateNetDiskAsync(string userId, string url, CancellationToken token = default)
        {
            // The success test reads "result" directly, so an error code gives false rather than
            // throwing.
            return (await PostAsync(url, new JObject(new JProperty("userId", userId)), token)).Value<string>("result") == "000000";
        }

        #endregion

        #region 云盘上传（COS）

        /// <summary>
        /// 上传临时凭证
        /// </summary>
        public static async Task<STS> GetCosStsAsync(UserModel user, CancellationToken token = default)
        {
            // The credentials come from the configured object-store host, not from the fixed host.
            return Check6(await PostAsync(JxzsCos.UrlCombine("/teacher-assistant/api/cos/getSts"), UserBody(user), token))["data"].ToObject<STS>();
        }

        /// <summary>
        /// 对象地址：cosDownloadUrl 下的 filePath
        /// </summary>
        public static string CosFileUrl(string filePath) => CosDownload.UrlCombine(filePath);

        /// <summary>
        /// 视频在线预览地址：cosPreviewUrl 前缀加上返回的预览地址
        /// </summary>
        public static string CosPreviewUrl(string previewUrl) => CosPreview.UrlCombine(previewUrl);

        /// <summary>
        /// The file goes to the object store as a plain HTTP PUT carrying the temporary session
        /// token (the store's own request signing is not done here).
        /// </summary>
        public static async Task PutCosFileAsync(string filePath, HttpContent content, STS sts, CancellationToken token)
        {
            // The object address is the download prefix joined with filePath, so the same path
            // later serves as the download URL.
            var request = new HttpRequestMessage(HttpMethod.Put, CosFileUrl(filePath)) { Content = content };
            // The session token from the STS is the only credential sent with the upload.
            request.Headers.TryAddWithoutValidation("x-cos-security-token", sts.SessionToken);
            (await uploadClient.SendAsync(request, token)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// 上传完成：登记对象，返回门户的 fid、下载与预览地址
        /// </summary>
        public static async Task<FinishUploadCosResponse> FinishUploadCosAsync(FinishUploadCosRequest body, CancellationToken token = default)
        {
            // The request model is serialized with Json.NET's default settings, so its property
            // names become the JSON keys.
            return Check6(await PostAsync(JxzsCos.UrlCombine("/teacher-assistant/api/cos/finishUpload"), JObject.FromObject(body), token))["data"].ToObject<FinishUploadCosResponse>();
        }

        /// <summary>
        /// 资源登记到所选章节（课程资源库）；“我的云盘”的文件夹登记到平台的 netdiskRes 地址
        /// </summary>
        public static async Task AddCosResourceAsync(UserModel user, KCCosUploadRequest body, bool toNetDisk, CancellationToken token = default)
        {
            // The net-disk route needs LoginPlatform.PlatformParams.Cms to be set, and
            // "?accessToken=" is appended directly, so NetdiskRes is taken to carry no query of
            // its own.
            var url = toNetDisk
                ? user.LoginPlatform.PlatformParams.Cms.NetdiskRes + "?accessToken=" + user.AccessToken
                : Kc.UrlCombine("/res-course/cloud/cosUpload");
            // The reply is checked only so that an error code throws; nothing is returned.
            Check6(await PostAsync(url, JObject.FromObject(body), token));
        }

        #endregion
    }
}
