/*
 * Tests MyResourceManager's paged resource lists against a FakeServer that builds each page over
 * 45 numbered resources from the paging fields of the posted JSON. Serve records every parsed
 * request body and points HttpFunctions.ServerDomain at the fake server, which routes the
 * manager's calls there. The tests then check the returned items, the page info, the request paths
 * in order, and the query fields that were sent. Query builds the same request every time,
 * changing only the page number, with 20 items per page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data.Tests;
using Newtonsoft.Json.Linq;
using WelneVel.App.Modules.User;
using WelneVel.App.Tools.Controls.Resource;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The resource lists against a loopback service that pages 45 resources. In the app static
    /// state collection, since HttpFunctions.ServerDomain is shared with the login tests.
    /// </summary>
    [Collection("app static state")]
    public class MyResourceManagerTests
    {
        /// <summary>
        /// This is the record count the fake server reports and pages over.
        /// </summary>
        private const int Total = 45;

        private static FakeServer Serve(List<JObject> requests)
        {
            var server = new FakeServer(async c =>
            {
                string body;
                using (var reader = new StreamReader(c.Request.InputStream))
                    body = await reader.ReadToEndAsync();
                // The request body must be JSON containing page.curPage and page.numPerPage, or
                // the handler fails while reading them.
                var request = JObject.Parse(body);
                // Requests are added under a lock on the list, and the test thread reads that list
                // later.
                lock (requests)
                    requests.Add(request);
                int page = (int)request["page"]["curPage"], size = (int)request["page"]["numPerPage"];
                // Each page starts at (page−1)·size+1 and holds min(size, Total−(page−1)·size)
                // items, with a floor of 0. For page 3 at size 20, it starts at 41 and holds
                // min(20, 5) = 5 items, r41 to r45. For page 4 the count is max(0, −15) = 0, which
                // gives an empty list.
                var list = Enumerable.Range((page - 1) * size + 1, Math.Max(0, Math.Min(size, Total - (page - 1) * size)))
                    .Select(i => new JObject(new JProperty("resId", "r" + i), new JProperty("productCode", "p" + i), new JProperty("title", "课件" + i), new JProperty("fileExt", "ppt")));
                // The reply uses result "000000" and gives totalPage by ceiling division. With a
                // size of 20, (45+19)/20 = 3.
                var answer = new JObject(new JProperty("result", "000000"), new JProperty("data", new JObject(
                    new JProperty("list", new JArray(list)),
                    new JProperty("pageInfo", new JObject(new JProperty("totalPage", (Total + size - 1) / size), new JProperty("recordCount", Total))))));
                var bytes = System.Text.Encoding.UTF8.GetBytes(answer.ToString());
                c.Response.ContentType = "application/json";
                await c.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
            });
            // The domain is assigned before the server is returned, so every manager call made
            // inside the using block reaches this server.
            HttpFunctions.ServerDomain = server.Url;
            return server;
        }

        private static ResourceQuery Query(int page)
        {
            // Only `page` varies between calls, with 20 per page. The asserts below show that
            // "c7", "2", "1" and "3" become chapterId, classificationId, resType and orderBy, and
            // that "u1" and "s1" become userId and userSessionId.
            return ResourceQuery.CreateMyResourceQuery("u1", "s1", "888888", "888888", "c7", "2", "1", "", "3", page, 20);
        }

        [Fact]
        public void My_resources_come_a_page_at_a_time_with_the_page_counts()
        {
            var requests = new List<JObject>();
            using (var server = Serve(requests))
            {
                var first = MyResourceManager.GetMyResourceList(Query(1), out var firstInfo).ToList();
                var last = MyResourceManager.GetMyResourceList(Query(3), out var lastInfo).ToList();

                Assert.Equal(Enumerable.Range(1, 20).Select(i => "r" + i), first.Select(r => r.Id));
                Assert.Equal(new[] { "r41", "r42", "r43", "r44", "r45" }, last.Select(r => r.Id));
                // FileName is expected to be title, a dot, then fileExt, as in "课件41" plus "ppt".
                Assert.Equal("课件41.ppt", last[0].FileName);
                Assert.Equal(3, lastInfo.TotalPage);
                Assert.Equal(Total, lastInfo.RecordCount);
                // server.Requests holds request paths in call order, so both pages must hit
                // cloudList.
                Assert.Equal(new[] { "/res-course/cloud/cloudList", "/res-course/cloud/cloudList" }, server.Requests);
                // requests[1] is the page-3 request, because the calls run in sequence.
                var sent = requests[1];
                Assert.Equal("c7", (string)sent["query"]["chapterId"]);
                Assert.Equal("2", (string)sent["query"]["classificationId"]);
                Assert.Equal("1", (string)sent["query"]["resType"]);
                Assert.Equal("3", (string)sent["query"]["orderBy"]);
                Assert.Equal("u1", (string)sent["userId"]);
                Assert.Equal("s1", (string)sent["userSessionId"]);
            }
        }

        [Fact]
        public void Boutique_resources_come_from_their_own_list()
        {
            using (var server = Serve(new List<JObject>()))
            {
                var page = MyResourceManager.GetBoutiqueList(Query(2), out var info).ToList();

                Assert.Equal("/res-course/cloud/courseBoutiqueList", server.Requests.Single());
                // Page 2 covers items 21 to 40, and this test checks it through ProductCode
                // instead of Id.
                Assert.Equal(Enumerable.Range(21, 20).Select(i => "p" + i), page.Select(r => r.ProductCode));
                Assert.Equal(3, info.TotalPage);
            }
        }

        [Fact]
        public void A_failed_request_becomes_one_application_exception()
        {
            using (var server = new FakeServer())
            {
                // A null handler is registered for the cloudList path. The test expects the
                // resulting failed request to surface as an ApplicationException.
                server.Routes["/res-course/cloud/cloudList"] = null;
                HttpFunctions.ServerDomain = server.Url;
                PageInfoAgent info = null;
                Assert.Throws<ApplicationException>(() => MyResourceManager.GetMyResourceList(Query(1), out info));
            }
        }
    }
}
