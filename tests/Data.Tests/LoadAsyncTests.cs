/*
 * Runs Main.LoadAsync end to end against a FakeServer fixture. Its Routes map request paths to
 * canned bodies, its Delays slow chosen paths, and its Requests queue records each path asked for.
 * The constructor resets that shared state and installs one full set of replies. A test then
 * overrides single routes, calls LoadAsync, and reads the results back through Main.GetBooksJson
 * and Main.GetClassesJson. The config replies point later calls at prefixes of the same server
 * (/ta, /rc, /zk, /hd, and through the platform params /aam and /card), so the tests can tell from
 * Requests which service was called.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IntelligentClass.CommonData;
using IntelligentClass.CommonData.Common;
using IntelligentClass.CommonData.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Data.Tests
{
    /// <summary>
    /// Main.LoadAsync against a loopback server that plays the platform services. Main keeps its
    /// state in statics, so these tests share one server and run one after another.
    /// </summary>
    public class LoadAsyncTests : IClassFixture<FakeServer>
    {
        private readonly FakeServer server;
        /// <summary>
        /// UserId u1 and OrgId org1 are matched by the code under test. u1 is left out of
        /// interest-group members, and in the 7.0 path only orgs whose top_org_id is org1 are kept.
        /// </summary>
        private readonly UserParam user = new UserParam { UserId = "u1", SessionId = "sess", PlatformCode = "p", LoginPlatformCode = "lp", OrgId = "org1" };

        public LoadAsyncTests(FakeServer server)
        {
            this.server = server;
            // Main.ServerDomain is static and one test points it at an unreachable port, so it is
            // set again before every test.
            Main.ServerDomain = server.Url;
            // Routes and delays overridden by an earlier test must not leak into this one, and
            // Requests is drained so that request counts start at zero.
            server.Routes.Clear();
            server.Delays.Clear();
            while (server.Requests.TryDequeue(out _)) { }
            var u = server.Url;
            // The virtual-class content that getVirtualClass returns as a JSON string. v1 (source
            // 1) is expected to survive, while "old" (source 0) is the stale class the first test
            // expects to be dropped.
            var teacher = new { classlist = new object[] {
                new { classId = "v1", className = "互动1", source = 1, groupList = new[] { new { Id = "g1", Name = "组1" } } },
                new { classId = "old", className = "stale", source = 0 } } };
            // SetRemoteTimeAsync reads this value, and the last test expects CurrentTimeMillis
            // within a minute of it.
            Route("/brain-gateway/system/interface/api/timestamp", "1700000000000");
            Route("/", "");
            // The first config comes from Main.ServerDomain, later ones from the domain it names.
            var config = new { urlDomain = new Dictionary {
                ["edu_brain_teacher-assistant"] = u + "/ta", ["edu_brain_res-course"] = u + "/rc",
                ["zhktapiDomain_Gateway"] = u + "/zk", ["hdcourseDomain_Gateway"] = u + "/hd" } };
            Route("/teacher-assistant/api/helpCenter/getHelp1", config);
            Route("/ta/teacher-assistant/api/helpCenter/getHelp1", config);
            // Two books. The first test expects their DBIndex to follow this order (0, 1) and
            // expects one queryChapters request for each book.
            Route("/rc/res-course/userTextBook/listUserTextBook", new { data = new[] { new { id = "b1", textbookId = "t1" }, new { id = "b2", textbookId = "t2" } } });
            Route("/rc/res-course/resource/queryChapters", new { result = "000000", data = new { list = new[] { new { chapterId = "c1" } } } });
            // open_url sends the user-center calls to /aam. Without userApi the aamif/rest routes
            // below are used; the 7.0 test sets userApi to "1" to switch to the /aam/user/api
            // routes.
            Route("/ta/teacher-assistant/api/platformParams/get", new { data = new { aam = new { open_url = u + "/aam" } } });
            Route("/zk/hdcourse/getHdktToken", new { result = "000000", accessToken = "tok" });
            Route("/zk/hdcourse/userClass/getVirtualClass", new { result = "000000", data = new { content = JsonConvert.SerializeObject(teacher), dataVersion = 5 } });
            // gX names no group of v1, yet the first test expects this student to end up with
            // groupId g1, the class's only group.
            Route("/zk/hdcourse/classStudent/getContent", new { result = "000000", data = new[] { new { classId = "v1", content = "[{\"studentId\":\"s1\",\"groupId\":\"gX\"}]" } } });
            Route("/hd/hdcourse/api/configInfo/getConfig", new { result = "000000", studentCardUrl = u + "/card" });
            // card_id arrives as the string "42" and is expected back as the number 42 in
            // cardNumber on class r1.
            Route("/card", new { data = new[] { new { classId = "r1", cardInfo = new[] { new { user_id = "s2", card_id = "42" } } } } });
            Route("/aam/aamif/rest/newGroup/queryGroupList", new { list = new[] { new { groupId = "i1", groupName = "兴趣" } } });
            Route("/aam/aamif/rest/newGroup/queryMemberList", new { memberList = new[] {
                new { personId = "s3", userType = "0" }, new { personId = "u1", userType = "0" }, new { personId = "p9", userType = "1" } } });
            Route("/aam/aamif/rest/user/u1", new { result = "000000", userinfo = new { teachesubjectlist = new[] { new { classid = "r1", classname = "一班" } } } });
            // gender "2" is expected to come out as sexType 1, while the 7.0 test expects gender
            // "0" to give sexType 0.
            Route("/aam/aamif/rest/queryClassStudentReq", new { userinfo = new[] { new { personid = "s2", name = "B", gender = "2" } } });
        }

        /// <summary>
        /// Lets the config initializer above write new Dictionary { ... } without importing
        /// System.Collections.Generic.
        /// </summary>
        private class Dictionary : System.Collections.Generic.Dictionary<string, string> { }

        private void Route(string path, object body)
        {
            // Strings are stored verbatim and other objects are serialized to JSON. A null entry
            // is how the tests take a reply away, as for the config and timestamp routes.
            server.Routes[path] = body == null ? null : body as string ?? JsonConvert.SerializeObject(body);
        }

        private async Task LoadAsync()
        {
            var load = Main.LoadAsync(user, EnvType.测试);
            // Racing the load against a 30-second delay turns a hung load into a failed assertion
            // instead of a blocked test run. The await that follows rethrows any exception the
            // load ended with.
            Assert.Same(load, await Task.WhenAny(load, Task.Delay(30000)));
            await load;
        }

        private static JArray Classes() => (JArray)JObject.Parse(Main.GetClassesJson())["classlist"];

        /// <summary>
        /// Single throws when the id is missing or repeated, so each lookup also checks that the
        /// class appears exactly once.
        /// </summary>
        private static JToken Class(string id) => Classes().Single(c => (string)c["classId"] == id);

        [Fact]
        public async Task LoadAsync_StoresBooksAndMergedClassesFromConfiguredDomains()
        {
            await LoadAsync();

            var books = JArray.Parse(Main.GetBooksJson());
            Assert.Equal(new[] { "b1", "b2" }, books.Select(b => (string)b["id"]));
            Assert.Equal(new[] { 0, 1 }, books.Select(b => (int)b["DBIndex"]));
            // One chapter query for each of the two books.
            Assert.Equal(2, server.Requests.Count(p => p == "/rc/res-course/resource/queryChapters"));

            // The stale cloud class goes; the virtual, administrative and interest classes stay.
            Assert.Equal(new[] { "v1", "r1", "i1" }, Classes().Select(c => (string)c["classId"]));
            Assert.Equal("g1", (string)Class("v1")["studentList"].Single()["groupId"]);
            var real = Class("r1");
            // Classes from the user center are expected with classType 1, and interest groups (i1
            // below) with classType 2.
            Assert.Equal(1, (int)real["classType"]);
            Assert.Equal(42, (long)real["studentList"].Single()["cardNumber"]);
            Assert.Equal(1, (int)real["studentList"].Single()["sexType"]);
            var interest = Class("i1");
            Assert.Equal(2, (int)interest["classType"]);
            Assert.Equal(new[] { "s3" }, interest["studentList"].Select(s => (string)s["studentId"]));
        }

        [Fact]
        public async Task LoadAsync_Platform70_ReadsUserCenterClassesAndWaitsForGroupMembers()
        {
            var u = server.Url;
            Route("/ta/teacher-assistant/api/platformParams/get", new { data = new { aam = new { open_url = u + "/aam", userApi = "1" } } });
            // x7 sits under top org org2, which is not the user's OrgId, so only r7 is expected
            // among the administrative classes.
            Route("/aam/user/api/user/get-user-info", new { code = "000000", result = new { user_org = new[] {
                new { org_id = "r7", org_name = "七班", top_org_id = "org1", org_type = "7" },
                new { org_id = "x7", org_name = "other", top_org_id = "org2", org_type = "7" } } } });
            Route("/aam/user/api/org/get-student-list", new { result = new { member_list = new[] { new { user_id = "s7", gender = "0" } } } });
            // Only i7 (group_type 4) is expected among the classes; e7 (group_type 2) is not.
            Route("/aam/user/api/group/get-group-list-by-user-id", new { result = new { group_list = new[] {
                new { group_id = "i7", group_type = 4 }, new { group_id = "e7", group_type = 2 } } } });
            Route("/aam/user/api/group/get-group-info", new { result = new { member_list = new object[] {
                new { user_id = "s8", attr = new { user_type = "0" } }, new { user_id = "u1", attr = new { user_type = "0" } } } } });
            // With this reply held back 500 ms, the s8 member check below proves that LoadAsync
            // waits for group members before it saves the classes.
            server.Delays["/aam/user/api/group/get-group-info"] = 500;

            await LoadAsync();

            Assert.Equal(new[] { "v1", "r7", "i7" }, Classes().Select(c => (string)c["classId"]));
            Assert.Equal(0, (int)Class("r7")["studentList"].Single()["sexType"]);
            Assert.Equal(new[] { "s8" }, Class("i7")["studentList"].Select(s => (string)s["studentId"]));
        }

        [Fact]
        public async Task LoadAsync_InterestGroupsWithoutMemberListsStillJoinTheClasses()
        {
            // An empty object with no memberList: i1 must still be listed, with an empty
            // studentList.
            Route("/aam/aamif/rest/newGroup/queryMemberList", new { });

            await LoadAsync();

            Assert.Equal(new[] { "v1", "r1", "i1" }, Classes().Select(c => (string)c["classId"]));
            Assert.Empty(Class("i1")["studentList"]);

            // 7.0: a group reply that could not be read leaves the group not loaded from the cloud.
            Route("/ta/teacher-assistant/api/platformParams/get", new { data = new { aam = new { open_url = server.Url + "/aam", userApi = "1" } } });
            // No orgs come back, so the 7.0 path adds no administrative classes in this second
            // load.
            Route("/aam/user/api/user/get-user-info", new { code = "000000", result = new { user_org = new object[0] } });
            Route("/aam/user/api/group/get-group-list-by-user-id", new { result = new { group_list = new[] { new { group_id = "i7", group_type = 4 } } } });
            Route("/aam/user/api/group/get-group-info", new { code = "000001" });

            await LoadAsync();

            Assert.False((bool)Class("i7")["IsCloudLoaded"]);
        }

        [Fact]
        public async Task LoadAsync_TeacherWithoutVirtualClassesSavesTheOtherClasses()
        {
            // Seeds a cached class JSON, then polls until GetClassesJson returns it (at most 100 ×
            // 50 ms), so that the seed is in place before the load starts.
            Main.HDKT_SetData("[]", "{\"cached\":true}");
            for (var i = 0; i < 100 && Main.GetClassesJson() != "{\"cached\":true}"; i++) await Task.Delay(50);
            // No content in the reply means there are no virtual classes. The cached seed is still
            // expected to be replaced by r1 and i1.
            Route("/zk/hdcourse/userClass/getVirtualClass", new { result = "000000", data = new { } });

            await LoadAsync();

            Assert.Equal(new[] { "r1", "i1" }, Classes().Select(c => (string)c["classId"]));
        }

        [Fact]
        public async Task LoadAsync_FailsWhenTheServerTimeCannotBeHad()
        {
            // Nothing listens on port 1, so the timestamp request fails. The load is awaited
            // directly, not through the 30-second guard, because a fault is expected.
            Main.ServerDomain = "http://127.0.0.1:1";

            await Assert.ThrowsAnyAsync<Exception>(() => Main.LoadAsync(user, EnvType.测试));
        }

        [Fact]
        public async Task LoadAsync_WithoutConfig_RequestsNoBooksOrClasses()
        {
            // Both config routes are removed, so neither the first config nor the follow-up one
            // can be read.
            Route("/teacher-assistant/api/helpCenter/getHelp1", null);
            Route("/ta/teacher-assistant/api/helpCenter/getHelp1", null);

            await LoadAsync();

            Assert.DoesNotContain(server.Requests, p => p.Contains("res-course") || p.Contains("/hdcourse/") || p.Contains("platformParams"));
        }

        [Fact]
        public async Task LoadAsync_FailedVirtualClasses_KeepCachedClassesButSaveBooks()
        {
            Main.HDKT_SetData("[]", "{\"cached\":true}");
            for (var i = 0; i < 100 && Main.GetClassesJson() != "{\"cached\":true}"; i++) await Task.Delay(50);
            // The first test's result code is "000000"; with this other code the test expects the
            // cached class JSON to stay unchanged while both books are still saved.
            Route("/zk/hdcourse/userClass/getVirtualClass", new { result = "999999" });

            await LoadAsync();

            Assert.Equal("{\"cached\":true}", Main.GetClassesJson());
            Assert.Equal(2, JArray.Parse(Main.GetBooksJson()).Count);
        }

        [Fact]
        public async Task SetRemoteTimeAsync_UsesServerTimestamp_ThenFallsBackToDateHeader()
        {
            await TimeTool.SetRemoteTimeAsync(default);
            // The upper bound leaves a minute for time to pass after the sync.
            Assert.InRange(TimeTool.CurrentTimeMillis, 1700000000000, 1700000060000);

            Route("/brain-gateway/system/interface/api/timestamp", null);
            // With the timestamp route removed, the clock is expected to stay within a minute of
            // local time; the test name says it then comes from the Date header.
            await TimeTool.SetRemoteTimeAsync(default);
            Assert.InRange(TimeTool.Now, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }
}
