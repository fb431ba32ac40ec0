/*
 * Runs UserService logins against a loopback FakeServer, whose Routes map a path to the JSON body
 * it returns. Server() points HttpFunctions.ServerDomain at the server and installs default
 * replies for platform parameters, login, user details, access token and login token; each test
 * replaces the routes it needs. The tests cover the default login and a PlatformVersion "7" login,
 * server error codes, offline login from a stored account, an account stored without a password,
 * reading back an encrypted password, the error-count lock in LockController, and the shared login
 * in CommonLogin. The xunit collection keeps these tests from running in parallel with others that
 * share the same static state.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Data.Tests;
using Newtonsoft.Json;
using WelneVel.App;
using WelneVel.App.Common;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.Model.Platform;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Login through UserService and HttpFunctions against a loopback platform server
    /// (HttpFunctions.ServerDomain points every built-in domain at it).
    /// </summary>
    [Collection("app static state")]
    public class LoginTests
    {
        /// <summary>
        /// The code 330100 differs from the 330101 the login reply returns, so the tests can tell
        /// the user's PlatformCode comes from the server and not from this platform.
        /// </summary>
        private static LoginPlatform Platform(string url) => new LoginPlatform
        {
            LoginPlatformCode = "330100",
            PlatformName = "测试平台",
            Encryption = "MD5",
            PlatformUrl = url,
            LoginUrl = url + "/login?accessToken=",
        };

        /// <summary>
        /// Every default reply uses result "000000" as success. The platformParams reply sets
        /// aam_url to this server's "/aamif/rest", so the user-details and login-token requests
        /// come back to the same server.
        /// </summary>
        private static FakeServer Server()
        {
            var server = new FakeServer();
            HttpFunctions.ServerDomain = server.Url;
            server.Routes["/teacher-assistant/api/platformParams/get"] =
                "{\"result\":\"000000\",\"data\":{\"aam\":{\"aam_url\":\"" + server.Url + "/aamif/rest\"}}}";
            server.Routes["/login"] = "{\"result\":\"000000\",\"personid\":\"u1\",\"usessionid\":\"s1\",\"platformCode\":\"330101\",\"status\":\"1\"}";
            server.Routes["/aamif/rest/user/u1"] = "{\"result\":\"000000\",\"data\":{\"personid\":\"u1\",\"name\":\"张老师\",\"platformCode\":\"330101\"}}";
            server.Routes["/hdcourse/getHdktToken"] = "{\"result\":\"000000\",\"accessToken\":\"t1\"}";
            server.Routes["/aamif/rest/loginToken/create"] = "{\"result\":\"000000\",\"loginToken\":\"lt1\"}";
            return server;
        }

        [Fact]
        public async Task OnlineLoginFillsTheUserFromThePlatform()
        {
            using (var server = Server())
            {
                // Returns exactly one platform, which Assert.Single checks and which the login
                // then uses.
                server.Routes["/teacher-assistant/api/loginPlatform/query"] = "{\"result\":\"000000\",\"data\":[{\"platformCode\":\"330100\",\"platformName\":\"测试平台\",\"encryption\":\"MD5\",\"platformUrl\":\""
                    + server.Url + "\",\"loginUrl\":\"" + server.Url + "/login?accessToken=\"}]}";
                var platforms = await UserService.Instance.QueryPlatformAsync("teacher");
                Assert.Equal("测试平台", Assert.Single(platforms).PlatformName);

                // The expected values trace to the routes: u1 and s1 from "/login", the true name
                // from "/aamif/rest/user/u1", t1 from getHdktToken, lt1 from loginToken/create,
                // and 330101 from the login reply. UserName is the name typed in.
                var user = await UserService.Instance.LoginAsync("teacher", "secret", platforms[0]);

                Assert.Equal("u1", user.UserId);
                Assert.Equal("s1", user.SessionId);
                Assert.Equal("teacher", user.UserName);
                Assert.Equal("张老师", user.TrueName);
                Assert.Equal("t1", user.AccessToken);
                Assert.Equal("lt1", user.LoginToken);
                Assert.Equal("330101", user.PlatformCode);
            }
        }

        [Fact]
        public async Task WrongPasswordIsALoginErrorWithThePlatformsCode()
        {
            using (var server = Server())
            {
                // A result other than 000000 becomes a LoginException that carries the server's
                // code and message, as the next two assertions check.
                server.Routes["/login"] = "{\"result\":\"000002\",\"message\":\"密码错误\"}";

                var ex = await Assert.ThrowsAsync<LoginException>(() => UserService.Instance.LoginAsync("teacher", "bad", Platform(server.Url)));

                Assert.Equal("000002", ex.Code);
                Assert.Equal("密码错误", ex.Message);
            }
        }

        [Fact]
        public async Task A70LoginTakesTheTeachersSchoolAndRefusesANonTeacher()
        {
            using (var server = Server())
            {
                // For the version-7 login this reply gives a userDomain in place of aam_url. Its
                // replies use "code" for the status and put the data under "result".
                server.Routes["/teacher-assistant/api/platformParams/get"] =
                    "{\"result\":\"000000\",\"data\":{\"aam\":{\"userDomain\":\"" + server.Url + "\"}}}";
                // The user is in two top orgs: o1 with user_type "1" and o2 with user_type "3".
                // The assertions below expect o1, named 一中, to become the user's org.
                server.Routes["/login7"] = "{\"code\":\"000000\",\"result\":{\"usessionid\":\"s7\",\"user\":{\"user_id\":\"u7\",\"name\":\"李老师\","
                    + "\"user_top_org\":[{\"org_id\":\"o1\",\"org_name\":\"一中\",\"org_type\":\"2\",\"user_type\":\"1\"},{\"org_id\":\"o2\",\"org_name\":\"家长会\",\"org_type\":\"2\",\"user_type\":\"3\"}]}}}";
                server.Routes["/account/api/user/platform"] = "{\"code\":\"000000\",\"result\":{\"platform_code\":\"330107\"}}";
                server.Routes["/account/api/loginToken/create"] = "{\"code\":\"000000\",\"result\":{\"login_token\":\"lt7\"}}";
                var platform = Platform(server.Url);
                platform.PlatformVersion = "7";
                platform.LoginUrl = server.Url + "/login7?accessToken=";

                var user = await UserService.Instance.LoginAsync("teacher7", "secret", platform);

                Assert.Equal("u7", user.UserId);
                Assert.Equal("s7", user.SessionId);
                Assert.Equal("o1", user.Orgaid);
                Assert.Equal("一中", user.Organame);
                Assert.Equal("330107", user.PlatformCode);
                Assert.Equal("lt7", user.LoginToken);

                // Here the only org has user_type "2", and the expected refusal code is 000005.
                server.Routes["/login7"] = "{\"code\":\"000000\",\"result\":{\"usessionid\":\"s8\",\"user\":{\"user_id\":\"u8\","
                    + "\"user_top_org\":[{\"org_id\":\"o1\",\"org_type\":\"2\",\"user_type\":\"2\"}]}}}";
                var refused = await Assert.ThrowsAsync<LoginException>(() => UserService.Instance.LoginAsync("student", "secret", platform));
                Assert.Equal("000005", refused.Code);

                // Here the reply has no user_top_org at all, and the expected code is 000020.
                server.Routes["/login7"] = "{\"code\":\"000000\",\"result\":{\"usessionid\":\"s9\",\"user\":{\"user_id\":\"u9\"}}}";
                var noSchool = await Assert.ThrowsAsync<LoginException>(() => UserService.Instance.LoginAsync("noschool", "secret", platform));
                Assert.Equal("000020", noSchool.Code);
            }
        }

        [Fact]
        public async Task OfflineLoginUsesTheRememberedAccountWhenThePlatformIsUnreachable()
        {
            string url;
            // The server is disposed at once and only its URL is kept, so every request to that
            // URL then fails.
            using (var server = Server()) url = server.Url;
            // The server is gone: the online attempt fails with a network error, not a LoginException,
            // which is when the login window falls back to the offline login.
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => UserService.Instance.LoginAsync("offline", "pw", Platform(url)));

            // Stored with its password and IsRemember set, this is the kind of account the offline
            // login checks against.
            var remembered = new UserModel { UserId = "u9", UserName = "offline", LoginName = "offline", Password = "pw", IsRemember = true, LoginPlatform = Platform(url) };
            UserService.Instance.InsertUserAsync(remembered);
            // Clearing the list in memory leaves only the stored copy for the offline login to
            // find.
            UserService.Instance.LocalUsers.Clear();
            try
            {
                var user = await UserService.Instance.OfflineLoginAsync("offline", "pw");
                Assert.Equal("u9", user.UserId);

                // A known name with the wrong password gives 000002, and an unknown name gives
                // 999999.
                var wrong = await Assert.ThrowsAsync<LoginException>(() => UserService.Instance.OfflineLoginAsync("offline", "nope"));
                Assert.Equal("000002", wrong.Code);
                var unknown = await Assert.ThrowsAsync<LoginException>(() => UserService.Instance.OfflineLoginAsync("stranger", "pw"));
                Assert.Equal("999999", unknown.Code);
            }
            finally
            {
                // Deletes the stored account so later tests do not find it.
                UserService.Instance.DeletUserAsync(remembered);
            }
        }

        [Fact]
        public async Task AnAccountWithoutAKeptPasswordIsSavedAndSignsInAgain()
        {
            using (var server = Server())
            {
                server.Routes["/teacher-assistant/api/platformParams/get"] =
                    "{\"result\":\"000000\",\"data\":{\"aam\":{\"aam_url\":\"" + server.Url + "/aamif/rest\"},\"cms\":{},\"jxzs\":{}}}";
                // As the login window stores a sign-in with 记住密码 unchecked.
                var user = await UserService.Instance.LoginAsync("nokeep", "secret", Platform(server.Url));
                // Blanks the password and the remember flag before storing, so the stored account
                // keeps no password.
                user.Password = "";
                user.IsRemember = false;
                user.LoginName = "nokeep";
                UserService.Instance.InsertUserAsync(user);
                try
                {
                    // Clearing the list and reloading it shows what was actually stored: an empty
                    // password and IsRemember false.
                    UserService.Instance.LocalUsers.Clear();
                    await UserService.Instance.LoadLocalUsersAsync();
                    var saved = Assert.Single(UserService.Instance.LocalUsers, u => u.LoginName == "nokeep");
                    Assert.Equal("", saved.Password);
                    Assert.False(saved.IsRemember);

                    // The stored LoginPlatform alone is enough to sign in again, as long as the
                    // password is typed.
                    var again = await UserService.Instance.LoginAsync(saved.LoginName, "secret", saved.LoginPlatform);
                    again.Password = "";
                    again.LoginName = saved.LoginName;
                    UserService.Instance.InsertUserAsync(again);
                    Assert.Equal("u1", again.UserId);
                }
                finally
                {
                    UserService.Instance.DeletUserAsync(user);
                }
            }
        }

        [Fact]
        public void APasswordSavedOnlyEncryptedIsReadBack()
        {
            // Reads the encrypted form from a model whose plain password is "secret".
            var encrypted = new UserModel { Password = "secret" }.Base64EncryptPassword;
            // The JSON holds only the encrypted field, so getting "secret" back shows that
            // deserializing it restores Password.
            var json = "{\"loginName\":\"teacher\",\"Base64EncryptPassword\":\"" + encrypted + "\",\"isRemember\":true}";

            Assert.Equal("secret", JsonConvert.DeserializeObject<UserModel>(json).Password);
        }

        [Fact]
        public async Task SixWrongPasswordsLockTheLoginAndTheCountIsKeptInTheCache()
        {
            // Clears any count left in the cache by earlier runs, so the count starts at zero.
            LockController.ClearErrorCount();
            try
            {
                // LimitCount - 1 errors leave the login unlocked, and the count is kept in the
                // cache under "LockController-ErrorCount".
                for (var i = 1; i < LockController.Instance.LimitCount; i++)
                    LockController.AddErrorCount();
                Assert.False(LockController.Instance.IsLocked);
                Assert.Equal(LockController.Instance.LimitCount - 1, CacheHelper.Get<int>("LockController-ErrorCount"));

                // The LimitCount-th error locks the login. The test waits 50 ms before it checks
                // the lock.
                LockController.AddErrorCount();
                await Task.Delay(50);

                Assert.True(LockController.Instance.IsLocked);
                // Just after locking, DelayOver is expected to lie between 295 and 300.
                Assert.InRange(LockController.Instance.DelayOver, 295, 300);
                // Further errors during the lock do not push the lock end forward.
                var end = CacheHelper.Get<DateTime>("LockController-LastErrorTime");
                LockController.AddErrorCount();
                Assert.Equal(end, CacheHelper.Get<DateTime>("LockController-LastErrorTime"));
                // The stored count stays at LimitCount even after an error made during the lock.
                Assert.Equal(LockController.Instance.LimitCount, CacheHelper.Get<int>("LockController-ErrorCount"));
            }
            finally
            {
                // Stops the lock and waits 300 ms before clearing the count, so the unlocked check
                // below holds.
                LockController.Stop();
                await Task.Delay(300);
                LockController.ClearErrorCount();
            }
            Assert.False(LockController.Instance.IsLocked);
        }

        [Fact]
        public void TheSharedLoginIsReadBackAndCleared()
        {
            var user = new UserModel { UserId = "shared-1", UserName = "teacher", TrueName = "张老师" };
            // GetUser should give back the user saved here, and after DeleteUser it should give
            // null.
            CommonLogin.SaveUser(user);
            try
            {
                var shared = CommonLogin.GetUser();
                Assert.Equal("shared-1", shared.UserId);
                Assert.Equal("张老师", shared.TrueName);
            }
            finally
            {
                CommonLogin.DeleteUser();
            }
            Assert.Null(CommonLogin.GetUser());
        }
    }
}
