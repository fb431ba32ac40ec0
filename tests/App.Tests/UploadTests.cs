/*
 * Tests Upload.UploadAsync end to end against a FakeServer that stands in for both the platform
 * API and the object store. Run places a UserModel in UserService's private field by reflection,
 * runs the upload, and clears the field afterwards even if the upload fails. The main test records
 * each request's method, path, security-token header and body, and answers the three API paths
 * with canned JSON. It then checks four steps in order: credentials, a PUT of the file, finish,
 * and registration. Values from earlier replies must appear in later requests. The second test
 * shows that the free-space check happens before any request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Data.Tests;
using Newtonsoft.Json.Linq;
using WelneVel.App.Common;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.Model.Platform;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The editor's upload of an exported video (Upload.UploadAsync) against a loopback server that
    /// stands in for the platform services and the object store.
    /// </summary>
    [Collection("app static state")]
    public class UploadTests
    {
        /// <summary>
        /// Book and Unit ids reappear in the registration request as textbookId and
        /// courseChapterId.
        /// </summary>
        private static readonly TextBook Book = new TextBook { Id = "b1", TextbookId = "tb1", TextbookName = "数学七上", SubjectId = "s02", SubjectName = "数学" };
        private static readonly Chapter Unit = new Chapter { ChapterId = "c7", ChapterTitle = "第一章" };

        /// <summary>
        /// Capacity and used feed the free-space check. Here 1e9 − 5e8 leaves ample room, while
        /// 10000 − 9000 = 1000 falls short of the 2048-byte file.
        /// </summary>
        private static UserModel User(double capacity, double used) => new UserModel
        {
            UserId = "u1", SessionId = "s1", PlatformCode = "330101", UserName = "teacher", TrueName = "张老师",
            LoginPlatform = new LoginPlatform { LoginPlatformCode = "330100", PlatformParams = new PlatformParams { Cms = new Cms { PersonDiskOpen = "1" } } },
            CloudDiskCapacity = capacity,
            CloudDiskUsedAmount = used,
        };

        /// <summary>
        /// Signs the user in as the login window leaves it; the CurrentUser setter also shows the
        /// main window (WPF, not under Mono), so its field is set.
        /// </summary>
        private static async Task Run(UserModel user, string file, Action<double> progress)
        {
            // The field is looked up by name. If it is not found, GetField returns null and
            // SetValue throws.
            var current = typeof(UserService).GetField("_currentUser", BindingFlags.NonPublic | BindingFlags.Instance);
            current.SetValue(UserService.Instance, user);
            // The finally block resets the field to null, so later tests do not run with a
            // signed-in user.
            try { await Upload.UploadAsync(Book, Unit, file, progress, CancellationToken.None); }
            finally { current.SetValue(UserService.Instance, null); }
        }

        [Fact]
        public async Task The_video_goes_to_the_store_and_is_registered_under_the_chapter()
        {
            // The 300000 bytes are random with seed 7, so the body and MD5 comparisons are
            // meaningful and repeatable.
            var bytes = new byte[300000];
            new Random(7).NextBytes(bytes);
            var file = Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid().ToString("N") + ".mp4");
            File.WriteAllBytes(file, bytes);
            var got = new List<(string method, string path, string token, byte[] body)>();
            // Replies are keyed by path. Any other path, such as the PUT, gets an empty body.
            var replies = new Dictionary<string, string>
            {
                ["/teacher-assistant/api/cos/getSts"] = "{\"result\":\"000000\",\"data\":{\"tmpSecretId\":\"id\",\"tmpSecretKey\":\"key\",\"sessionToken\":\"tok\"}}",
                ["/teacher-assistant/api/cos/finishUpload"] = "{\"result\":\"000000\",\"data\":{\"fid\":\"f9\",\"downloadUrl\":\"/nd/f9.mp4\",\"previewUrl\":\"viewPage?f9\",\"fileLength\":1}}",
                ["/res-course/cloud/cosUpload"] = "{\"result\":\"000000\"}",
            };
            var progress = new List<double>();
            using (var server = new FakeServer(async c =>
            {
                var body = new MemoryStream();
                await c.Request.InputStream.CopyToAsync(body);
                // The token header is null on requests that do not send it.
                lock (got) got.Add((c.Request.HttpMethod, c.Request.Url.AbsolutePath, c.Request.Headers["x-cos-security-token"], body.ToArray()));
                var answer = System.Text.Encoding.UTF8.GetBytes(replies.TryGetValue(c.Request.Url.AbsolutePath, out var r) ? r : "");
                await c.Response.OutputStream.WriteAsync(answer, 0, answer.Length);
            }))
            {
                HttpFunctions.ServerDomain = server.Url;
                // Progress values are collected under a lock, and the last one must be exactly 1.
                try { await Run(User(1e9, 5e8), file, p => { lock (progress) progress.Add(p); }); }
                finally { File.Delete(file); }

                Assert.Equal(new[] { "POST", "PUT", "POST", "POST" }, got.Select(g => g.method));
                Assert.Equal("/teacher-assistant/api/cos/getSts", got[0].path);
                Assert.Equal("u1", (string)Json(got[0])["userId"]);
                var put = got[1];
                // The PUT goes under /resource-tmp/u1/ and carries the getSts sessionToken "tok"
                // in its x-cos-security-token header.
                Assert.StartsWith("/resource-tmp/u1/", put.path);
                Assert.Equal("tok", put.token);
                Assert.Equal(bytes, put.body);
                Assert.Equal(1, progress.Last());

                Assert.Equal("/teacher-assistant/api/cos/finishUpload", got[2].path);
                var finish = Json(got[2]);
                // BitConverter.ToString gives uppercase "AB-CD-…", so removing the dashes gives
                // uppercase hex.
                var md5 = BitConverter.ToString(MD5.Create().ComputeHash(bytes)).Replace("-", "");
                // filePath is expected to be the PUT path without its leading slash.
                Assert.Equal(put.path.TrimStart('/'), (string)finish["filePath"]);
                Assert.Equal(md5, (string)finish["fileMd5"]);
                Assert.Equal(bytes.Length, (int)finish["fileLength"]);
                Assert.Equal(Path.GetFileName(file), (string)finish["fileName"]);

                Assert.Equal("/res-course/cloud/cosUpload", got[3].path);
                var register = Json(got[3]);
                Assert.Equal("f9", (string)register["fId"]);
                Assert.Equal("/nd/f9.mp4", (string)register["downloadUrl"]);
                // The finish reply gives a relative "viewPage?f9", which is joined to the server
                // URL with "/". resDownloadUrl is the server URL plus the PUT path.
                Assert.Equal(server.Url + "/viewPage?f9", (string)register["previewUrl"]);
                Assert.Equal(server.Url + put.path, (string)register["resDownloadUrl"]);
                Assert.Equal(md5, (string)register["md5"]);
                // 300000 / 1048576 ≈ 0.286, which shows as "0.29MB". Dividing by 1,000,000 would
                // give 0.30 instead.
                Assert.Equal("0.29MB", (string)register["fileSize"]);
                Assert.Equal("c7", (string)register["courseChapterId"]);
                Assert.Equal("tb1", (string)register["textbookId"]);
                Assert.Equal("s1", (string)register["userSessionId"]);
                // The extension is taken from the file name without its dot.
                Assert.Equal("mp4", (string)register["fileExt"]);
            }
        }

        [Fact]
        public async Task A_file_larger_than_the_free_space_is_refused_and_nothing_is_sent()
        {
            // GetTempFileName creates the file, and 2048 zero bytes are then written into it.
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[2048]);
            using (var server = new FakeServer())
            {
                HttpFunctions.ServerDomain = server.Url;
                try
                {
                    // Progress is null here, and the refusal's message is the name of the
                    // UploadErrorType member.
                    var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => Run(User(10000, 9000), file, null));
                    Assert.Equal(UploadErrorType.云盘剩余空间不足.ToString(), ex.Message);
                }
                finally { File.Delete(file); }
                // No request reached the server, so the free-space check runs before getSts.
                Assert.Empty(server.Requests);
            }
        }

        /// <summary>
        /// This parses a recorded body as UTF-8 JSON, so it only works for the JSON-bodied API
        /// requests, not the PUT.
        /// </summary>
        private static JObject Json((string method, string path, string token, byte[] body) request)
        {
            return JObject.Parse(System.Text.Encoding.UTF8.GetString(request.body));
        }
    }
}
