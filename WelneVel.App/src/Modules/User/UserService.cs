/*
 * Manages the signed-in user for the app: logging in online or offline, decrypting protected
 * profile fields, and keeping a local list of remembered accounts on disk. LoginAsync encrypts the
 * password, resolves the platform's access token and URLs, logs in through either the version-7
 * path or the older one, decrypts secured fields, and registers the session token before returning
 * the user. Setting CurrentUser raises change notifications, saves or clears the user through
 * CommonLogin, and brings the main window forward. LocalUsers is loaded from and written back to a
 * file in the app directory, newest login first. When a teacher belongs to several schools, login
 * pauses on SchoolReset until other code signals it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WelneVel.App.Common;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.Model.Config;
using WelneVel.App.Modules.User.Model.Platform;
using WelneVel.App.Modules.User.Model.User70;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using WelneVel.CommonUtils.Security;
using Nito.AsyncEx;

namespace WelneVel.App.Modules.User
{
    public class UserService : INotifyPropertyChanged
    {
        /// <summary>
        /// Creating Instance runs the private constructor, which assigns the static AesKey, so the
        /// key exists once the type is initialized.
        /// </summary>
        public static UserService Instance = new UserService();
        /// <summary>
        /// Blocks LoginAsync after the multiple-schools event until some other code sets it.
        /// </summary>
        public static AsyncManualResetEvent SchoolReset = new AsyncManualResetEvent();

        private UserService()
        {
            AesKey = GenerateAesKey();
        }

        private UserModel _currentUser;

        [NonSerialized]
        private PropertyChangedEventHandler _propertyChanged;

        /// <summary>
        /// 当前登录用户
        /// </summary>
        public UserModel CurrentUser
        {
            get => _currentUser;
            set
            {
                // Assigning the same user again returns early, so it does not save the user again,
                // re-show the window or raise notifications.
                if (Equals(_currentUser, value))
                    return;

                _currentUser = value;
                // IsLogin is raised before the save and window steps, and CurrentUser only after
                // them.
                OnPropertyChanged(nameof(IsLogin));
                OnCurrentUserChanged();
                OnPropertyChanged(nameof(CurrentUser));
            }
        }

        /// <summary>
        /// 是否登录
        /// </summary>
        public bool IsLogin => CurrentUser != null;

        /// <summary>
        /// 当前用户修改事件
        /// 需切换账号重新加载
        /// </summary>
        private void OnCurrentUserChanged()
        {
            // Null means logout: the stored user is cleared and the window is left untouched.
            if (CurrentUser == null)
            {
                CommonLogin.ClearUser();
                return;
            }

            CommonLogin.SaveUser(CurrentUser);

            // The window is brought forward only if it already exists; this never creates one.
            if (Singleton<MainWindow>.HasInstance)
            {
                TrayIt.Show();
                var window = Singleton<MainWindow>.Instance;
                window.Show();

                if (window.WindowState != System.Windows.WindowState.Normal)
                    window.WindowState = System.Windows.WindowState.Normal;

                window.Activate();
            }
        }

        /// <summary>
        /// 账号本地持久化
        /// </summary>
        private readonly string _localUsersPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.b");

        /// <summary>
        /// 本地登录过账号
        /// </summary>
        public ObservableCollection<UserModel> LocalUsers = new ObservableCollection<UserModel>();

        /// <summary>
        /// 本地存储密钥
        /// </summary>
        public static byte[] AesKey { get; private set; }

        /// <summary>
        /// 本地存储密钥生成
        /// </summary>
        public static byte[] GenerateAesKey()
        {
            // No random input is used, so every run derives the same key bytes.
            const string str = "00000000-0000-0000-0000-000000000000";
            var data = new Guid(str).ToByteArray();
            for (var i = 1; i < data.Length; i++)
            {
                // Each byte is mixed with the byte before it, which has already been mixed, so the
                // bytes are processed strictly left to right.
                data[i] = (byte) (data[i - 1] | ((data[i] >> 1) ^ data[i]));
                if (i % 2 == 0)
                {
                    data[i] = (byte) ((data[i] >> 1) ^ (data[i] << 1));
                }
            }

            return data.ToSHA256Bytes();
        }

        /// <summary>
        /// 授权登录 app端需传参 登录平台
        /// </summary>
        /// <param name="userName">账号</param>
        /// <param name="token"></param>
        public async Task<List<LoginPlatform>> QueryPlatformAsync(string userName, CancellationToken token = new CancellationToken())
        {
            return await HttpFunctions.QueryPlatformAsync(userName, token);
        }

        /// <summary>
        /// 获取对应加密密码
        /// </summary>
        /// <returns>加密密码</returns>
        private static async Task<string> _EncryptPwdByType(string password, LoginPlatform platform, CancellationToken token = new CancellationToken())
        {
            //通过区分密文接口是否为空 确定使用密文加密方式（taPhone）
            if (!string.IsNullOrEmpty(platform.BaseUrl))
            {
                return await HttpFunctions.GetEncryptPasswordAsync(platform, password, token);
            }

            var encryPassword = "";
            // An empty Encryption value becomes "normal", which matches no case and falls to the
            // default RC4-over-MD5 branch; matching is case-insensitive through ToUpper.
            switch ((string.IsNullOrEmpty(platform.Encryption) ? "normal" : platform.Encryption).ToUpper())
            {
                case "MD5":
                    encryPassword = password.ToMD5Bytes().ToUHexString();
                    break;
                case "BAOAN":
                case "SHA1":
                {
                    // The format pads to at least nine digits: a hash of 12345 gives "000012345",
                    // while 2147483647 has ten digits and is cut to "214748364".
                    var salt = Math.Abs(Guid.NewGuid().GetHashCode()).ToString("000000000");
                    if (salt.Length > 9)
                        salt = salt.Substring(0, 9);
                    encryPassword = (password + salt).ToUTF8Bytes().ToBase64String();
                }
                    break;
                default:
                    encryPassword = RC4Crypto.Instance.encodenew(password.ToMD5Bytes().ToUHexString());
                    break;
            }

            return encryPassword;
        }

        /// <summary>
        /// 授权登录 app端需传参 登录平台
        /// </summary>
        /// <param name="userName">账号</param>
        /// <param name="password">密码</param>
        /// <param name="platform">登录平台</param>
        /// <param name="token"></param>
        public async Task<UserModel> LoginAsync(string userName, string password, LoginPlatform platform, CancellationToken token = new CancellationToken())
        {
            var encryPassword = await _EncryptPwdByType(password, platform, token);

            // These details come from LoginPlatformCode; they choose the token source and URLs
            // here and are copied into the final PlatformParams near the end.
            var platformParams = await HttpFunctions.GetLoginPlatformDetailAsync(platform.LoginPlatformCode, platform.LoginPlatformCode, token);
            var tokenAccess = string.Empty;

            // IsYun takes priority over the open-API branch; if neither applies, tokenAccess stays
            // empty and the platform's own URLs are used.
            if (platform.IsYun)
            {
                tokenAccess = await HttpFunctions.GetAccessTokenAsync(platform.AuthPlatformCode, token);
                platform.LoginUrl = platform.AuthApiUrl.UrlCombine(platformParams.IsUse70 ? "/account/api/account/login?accessToken=" : "/aamif/rest/commonAccount/login?accessToken=");
                platform.PlatformUrl = platform.AuthApiUrl;
            }
            else if (platformParams.Aam.IsOpenApi)
            {
                tokenAccess = await HttpFunctions.GetAccessTokenAsync(platform.LoginPlatformCode, token);
                platform.LoginUrl = platformParams.IsUse70 ? platformParams.Aam.OpenLogin7Url : platformParams.Aam.OpenLoginUrl;
                platform.PlatformUrl = platformParams.Aam.OpenUrl;
            }

            UserModel user = null;

            if (platform.IsUse70)
            {
                user = platform.IsEncrypt
                    ? await HttpFunctions.EncryptLogin7Async(userName, encryPassword, platform, tokenAccess, token)
                    : await HttpFunctions.GetUser7Async(userName, encryPassword, platform, tokenAccess, token);

                // The user needs at least one top-level organization of type "1" or "2"; a null
                // list counts as none.
                if ((user.User7.UserTopOrgList?.Count(o => o.OrgType == "2" || o.OrgType == "1") ?? 0) == 0)
                    throw new LoginException("000020", "您尚未加入学校（或机构），非认证用户禁止登录。");

                // Within those organizations, only entries with UserType "1" are counted as
                // teacher memberships.
                var orgs = user.User7.UserTopOrgList.FindAll(o => (o.OrgType == "2" || o.OrgType == "1") && o.UserType == "1");
                switch (orgs?.Count)
                {
                    case 0:
                        throw new LoginException("000005", "该账号非教师类型，请使用教师账号登录");
                    case 1:
                        user.Orgaid = orgs.First().OrgId;
                        user.Organame = orgs.First().OrgName;
                        break;
                    default:
                        // Several schools: a handler is expected to let the user pick one, set
                        // Orgaid and Organame, and then set SchoolReset.
                        GlobalEvent.FireEvent("存在多个学校", user);
                        // The reset comes before the wait, so a signal left set by an earlier
                        // login cannot let this one pass through immediately.
                        SchoolReset.Reset();
                        await SchoolReset.WaitAsync();
                        break;
                }

                user.PlatformCode = await HttpFunctions.GetUser7UserPlatformCodeAsync(user, platform.PlatformUrl, tokenAccess, token);
                // PlatformParams is fetched again by the user's own platform code, so it may
                // differ from the platformParams fetched above.
                platform.PlatformParams = await HttpFunctions.GetLoginPlatformDetailAsync(user.PlatformCode, platform.LoginPlatformCode, token);
            }
            else
            {
                var simpleUser = platform.IsEncrypt
                    ? await HttpFunctions.EncryptLogin6Async(userName, encryPassword, platform, tokenAccess, token)
                    : await HttpFunctions.GetSimpleUserAsync(userName, encryPassword, platform, tokenAccess, token);

                // The platform-detail request is started here without awaiting, so it runs while
                // the detailed user is fetched, and is awaited only after the session fields have
                // been copied.
                var platformDetailTask = HttpFunctions.GetLoginPlatformDetailAsync(simpleUser.PlatformCode, platform.LoginPlatformCode, token);
                user = await HttpFunctions.GetDetailUserAsync(platform.PlatformUrl, simpleUser.UserId, tokenAccess, token);

                user.SessionId = simpleUser.SessionId;
                user.Status = simpleUser.Status;
                user.UserName = userName;

                platform.PlatformParams = await platformDetailTask;
            }

            // The open-platform values come from the first lookup, because PlatformParams has just
            // been replaced by the user-specific one.
            if (platformParams.Aam.IsOpenApi)
            {
                //记录开放平台信息
                platform.PlatformParams.Aam.OpenPlatform = platformParams.Aam.OpenPlatform;
                platform.PlatformParams.Aam.OpenUrl = platformParams.Aam.OpenUrl;
            }

            // This runs after the open-API copy, so for cloud platforms AuthApiUrl wins as
            // OpenUrl.
            if (platform.IsYun)
            {
                //记录开放平台信息
                platform.PlatformParams.Aam.OpenUrl = platform.AuthApiUrl;
            }

            user.LoginPlatform = platform;
            user.AccessToken = tokenAccess;

            // Decryption is chosen by the user's IsUse70 flag, not the platform's; decryption
            // errors are logged and swallowed, so login still succeeds.
            if (user.IsSecurity)
                await (user.IsUse70 ? DecryptUser7Async(user, token) : DecryptUserInfoAsync(user, token));

            // Only platform code "210100" has its payment status queried.
            if (user.LoginPlatform.LoginPlatformCode == "210100")
            {
                user.HasPay = await HttpFunctions.GetIfPayAsync(user.UserId, token);
            }

            //采用统一登录方式 token鉴权
            await SetLoginTokenAsync(user, token);

            return user;
        }

        /// <summary>
        ///     设置登录令牌
        /// </summary>
        private static async Task SetLoginTokenAsync(UserModel user, CancellationToken token = new CancellationToken())
        {
            // The token is refreshed first, then SessionTicks is stamped with local time, and only
            // then is the session registered with the server.
            await user.UpdateAccessTokenAsync(token);

            user.SessionTicks = DateTime.Now.Ticks;

            if (user.IsUse70)
                await HttpFunctions.SetLoginToken7Async(user, token);
            else
                await HttpFunctions.SetLoginToken6Async(user, token);
        }

        /// <summary>
        /// 离线登录
        /// </summary>
        public async Task<UserModel> OfflineLoginAsync(string userName, string password, CancellationToken token = new CancellationToken())
        {
            // Local users are reloaded from disk first, so accounts remembered in another session
            // are included.
            await LoadLocalUsersAsync();
            // Only remembered accounts count; the first one with a matching LoginName is used.
            var offline = LocalUsers.FirstOrDefault(u => u.LoginName == userName && u.IsRemember);

            // A missing account and one without a saved platform both give the same generic
            // network error, code 999999.
            if (offline == null || offline.LoginPlatform == null)
                throw new LoginException("999999", "网络错误，请重试");

            // An ordinal, case-sensitive match against the stored Password is required.
            if (!string.Equals(password, offline.Password))
                throw new LoginException("000002", "密码错误，请重新输入");

            return offline;
        }

        public async static Task DecryptUserInfoAsync(UserModel user, CancellationToken token = new CancellationToken())
        {
            try
            {
                // The key and the encrypted payload are fetched one after the other; if either is
                // empty, the user is left unchanged.
                var key = await HttpFunctions.GetDecryptKeyAsync(user.LoginPlatform.LoginPlatformCode, token);
                var userInfo = await HttpFunctions.GetEncryptAsync(user, token);
                if (!string.IsNullOrEmpty(key) && userInfo != null)
                {
                    var detail = userInfo.Value<JObject>("userinfo");
                    if (detail != null)
                    {
                        // Each field is hex-decoded, AES-decrypted (ECB, PKCS7) with the UTF-8
                        // bytes of the key, and read as UTF-8; a missing field sets the property
                        // to null.
                        user.UserName = detail.Value<string>("account")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                        user.MobileNumber = detail.Value<string>("pnum")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                        user.Email = detail.Value<string>("enum")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                        user.IdCardno = detail.Value<string>("inum")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }
        public async static Task DecryptUser7Async(UserModel user, CancellationToken token = new CancellationToken())
        {
            try
            {
                var key = await HttpFunctions.GetDecryptKeyAsync(user.LoginPlatform.LoginPlatformCode, token);
                var userInfo = await HttpFunctions.GetEncrypt7Async(user, token);
                if (!string.IsNullOrEmpty(key) && userInfo != null)
                {
                    // Version-7 payloads nest the fields under "result" and then under the user's
                    // id; any exception here is caught below and only logged.
                    var detail = userInfo.Value<JObject>("result").Value<JObject>(user.UserId);
                    if (detail != null)
                    {
                        user.UserName = detail.Value<string>("0_num")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                        user.MobileNumber = detail.Value<string>("1_num")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                        user.Email = detail.Value<string>("2_num")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                        user.IdCardno = detail.Value<string>("3_num")?.HexStringToBytes()?.ToAESDecryptECB_PKCS7(key.ToUTF8Bytes()).ToUTF8String();
                        // The decrypted values are mirrored into User7 so both views of the user
                        // agree.
                        if (user.User7 != null)
                        {
                            user.User7.Account = user.UserName;
                            user.User7.Phone = user.MobileNumber;
                            user.User7.Email = user.Email;
                            user.User7.CardCode = user.IdCardno;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// 轮询更新服务器是否强制登录
        /// </summary>
        public async static Task UpdateIsForceLoginAsync()
        {
            var config = await HttpFunctions.GetWktConfigAsync();
            // If no config comes back, the current force-login setting is kept.
            if (config == null)
            {
                return;
            }

            // Writes happen only on change; the stored "1"/"0" value is used at the next start.
            if (config.Wktlogin != App.IsForceLogin)
            {
                App.IsForceLogin = config.Wktlogin;
                //更新本地数据库，供下次启动使用。
                LiteDBW.SaveConfig("IsForceLogin", config.Wktlogin ? "1" : "0");
            }
        }

        public async Task LoadLocalUsersAsync()
        {
            // If there is no file, LocalUsers is left as it is rather than cleared.
            if (!File.Exists(_localUsersPath))
                return;

            var enBytes = File.ReadAllBytes(_localUsersPath);
            // Decoding runs on the thread pool; the collection is changed only after the await.
            var users = await Task.Run(() => enBytes.DeserializeObjectAsync<List<UserModel>>());

            LocalUsers.Clear();
            users.ForEach(item =>
                {
                    // Entries saved without a LoginName fall back to UserName, so offline login
                    // can match them.
                    if (string.IsNullOrEmpty(item.LoginName))
                        item.LoginName = item.UserName;
                    LocalUsers.Add(item);
                }
            );
        }

        /// <summary>
        /// An existing entry is matched by UserName; when none matches, Remove receives null and
        /// removes nothing.
        /// </summary>
        public void InsertUserAsync(UserModel user)
        {
            //先从本地获取账号重新插入首位，并重新保存
            var userOffline = LocalUsers.FirstOrDefault(l => string.Equals(l.UserName, user.UserName));
            LocalUsers.Remove(userOffline);

            user.LocalLoginTime = DateTime.Now;
            // Inserting at index 0 keeps the most recent login first; the file is then rewritten
            // synchronously.
            LocalUsers.Insert(0, user);
            _SyncLocalUsersAsync();
        }

        public void DeletUserAsync(UserModel user)
        {
            // Matches by UserId, whereas InsertUserAsync matches by UserName.
            var userOffline = LocalUsers.FirstOrDefault(l => string.Equals(l.UserId, user.UserId));
            LocalUsers.Remove(userOffline);
            _SyncLocalUsersAsync();
        }

        private void _SyncLocalUsersAsync()
        {
            // The lock on this instance keeps two saves from writing the file at the same time;
            // each save overwrites the file with the whole collection.
            lock (this)
            {
                var enBytes = LocalUsers.SerializeObjectAsync(null);
                File.WriteAllBytes(_localUsersPath, enBytes);
            }
        }

        /// <summary>
        /// 教材书架章节大纲获取
        /// </summary>
        public async Task<List<Chapter>> GetChaptersByBookAsync(TextBook book, CancellationToken token = new CancellationToken())
        {
            // Uses whatever CurrentUser holds at the time of the call.
            return await HttpFunctions.GetChapterByBookAsync(CurrentUser, book, token);
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Compare-and-swap loop: if another thread changed the handler between the read and
            // the exchange, it retries against the new value, so no subscription is lost.
            add
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler newValue = (PropertyChangedEventHandler) Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newValue, assumed);
                } while (handler != assumed);
            }

            remove
            {
                PropertyChangedEventHandler handler = _propertyChanged;
                PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler newValue = (PropertyChangedEventHandler) Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, newValue, assumed);
                } while (handler != assumed);
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>  
        /// 获取章节树结构集合
        /// </summary>  
        public async Task<List<Chapter>> GenTreeForChaptersAsync(List<Chapter> chapterList)
        {
            // Null or empty input gives a new empty list, never null.
            if (chapterList == null || chapterList.Count == 0)
                return new List<Chapter>();

            return await Task.Run(() =>
            {
                // Every chapter is linked to its children in place; the input list keeps all
                // items, and only the roots are returned.
                foreach (var item in chapterList)
                {
                    item.IsLoaded = true;

                    var children = chapterList.FindAll(c => string.Equals(c.ChapterPid, item.ChapterId));
                    // Leaves are marked expanded, and any chapter with children gets a new
                    // Children collection.
                    if (children != null && children.Count > 0)
                        item.Children = new ObservableCollection<Chapter>(children);
                    else
                        item.IsExpanded = true;
                }

                // Example: A(id "1", pid "0") and B(id "2", pid "1") gives A.Children = [B], B
                // expanded, and [A] returned; a chapter whose pid equals its TextbookId is also a
                // root.
                return chapterList.FindAll(c => string.Equals(c.ChapterPid, "0") || string.Equals(c.ChapterPid, c.TextbookId));
            });
        }
    }
}
