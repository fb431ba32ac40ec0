using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using WelneVel.App.Modules.User;
using WelneVel.App.Tools.Controls.Resource.Model;
using Logger = WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// 我的资源、精品资源列表：one page per call, from the course resource service.
    /// </summary>
    public static class MyResourceManager
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        /// <summary>
        /// 获取我的资源列表
        /// </summary>
        public static IEnumerable<ResourceModel> GetMyResourceList(ResourceQuery query, out PageInfoAgent pageInfo)
        {
            return QueryList<ResourceModel>(Url("/res-course/cloud/cloudList", () => App.QueryMyResourceListUrl), query, out pageInfo);
        }

        /// <summary>
        /// 获取精品资源列表
        /// </summary>
        public static IEnumerable<ExcellentResModel> GetBoutiqueList(ResourceQuery query, out PageInfoAgent pageInfo)
        {
            return QueryList<ExcellentResModel>(Url("/res-course/cloud/courseBoutiqueList", () => App.QueryBoutiqueListUrl), query, out pageInfo);
        }

        /// <summary>
        /// HttpFunctions.ServerDomain, when code sets it, replaces the
        /// configured domain; the configured address is read through a delegate, so App is only
        /// touched without it.
        /// </summary>
        private static string Url(string path, Func<string> configured)
        {
            return HttpFunctions.ServerDomain == null ? configured() : HttpFunctions.ServerDomain.TrimEnd('/') + path;
        }

        /// <summary>
        /// Posts the query and reads {list, pageInfo} from the answer. Blocks until the server
        /// answers, so callers run it in the background; every failure becomes one
        /// ApplicationException, with the cause in the log.
        /// </summary>
        private static List<T> QueryList<T>(string url, ResourceQuery query, out PageInfoAgent pageInfo)
        {
            try
            {
                var requestPara = new JObject(
                    new JProperty("query", new JObject(new JProperty("chapterId", query.ChapterId),
                        new JProperty("classificationId", query.ClassificationId),
                        new JProperty("resType", query.ResType),
                        new JProperty("orderBy", query.OrderBy),
                        new JProperty("keyword", query.Keyword))),
                    new JProperty("page", new JObject(new JProperty("curPage", query.PageIndex), new JProperty("numPerPage", query.PageSize))),
                    new JProperty("src", query.Src),
                    new JProperty("version", query.Version),
                    new JProperty("userId", query.UserId),
                    new JProperty("userSessionId", query.SessionId),
                    new JProperty("platformCode", query.PlatformCode),
                    new JProperty("loginPlatformCode", query.LoginPlatformCode));

                var request = HttpFunctions.CreateSignRequest(HttpMethod.Post, url,
                    new StringContent(requestPara.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = client.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult();
                string result = response.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();

                var model = new { list = new List<T>(), pageInfo = (PageInfoAgent)null };
                model = HttpHelperEx.DeserializResultJson(result, model);
                pageInfo = model.pageInfo;
                return model.list ?? new List<T>();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
                throw new ApplicationException("获取资源数据失败！");
            }
        }
    }
}
