/*
 * Wraps the server calls for a textbook hierarchy: subjects by period, editions by subject,
 * volumes by edition, then textbooks and a textbook's chapter catalog, which GenTreeForChapters
 * turns into a tree. Each query method builds a JSON body from its selection ids and the session
 * fields of a UserQuery. It passes the body to HttpFunctions.CreateSignRequest, sends it through
 * the shared App.HttpClient and blocks on every asynchronous step with GetAwaiter().GetResult(),
 * so each call holds its calling thread until the reply is read. The subject, edition and volume
 * queries log a failure and throw ApplicationException, while the textbook and catalog queries log
 * and return null. One shared instance is reached through Instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Services
{
    /// <summary>
    /// 关联资源管理类
    /// </summary>
    public class AssociateBookManager
    {
        /// <summary>
        /// Eagerly created shared instance; the Instance setter can replace it, and assigning the
        /// same reference does nothing.
        /// </summary>
        private static AssociateBookManager _instance = new AssociateBookManager();
        public static AssociateBookManager Instance
        {
            get
            {
                return _instance;
            }
            set
            {
                if (value != _instance)
                {
                    _instance = value;
                }
            }
        }

        /// <summary>
        /// Links a flat chapter list into a tree in place: every chapter gets as Children all
        /// chapters whose ChapterPid equals its ChapterId, and only the top-level chapters are
        /// returned.
        /// </summary>
        public List<Chapter> GenTreeForChapters(List<Chapter> chapterList)
        {
            foreach (var item in chapterList)
            {
                // A full scan per item makes the build quadratic in the number of chapters; static
                // string.Equals compares ordinally and treats two null ids as equal.
                var children = chapterList.FindAll(c => string.Equals(c.ChapterPid, item.ChapterId));
                // Children is only assigned when matches exist, so a leaf chapter keeps whatever
                // Children value it already had.
                if (children.Count > 0)
                {
                    item.Children = new System.Collections.ObjectModel.ObservableCollection<Chapter>(children);
                }
            }

            // Roots are the chapters whose parent id is "0". Example: A(id 1, pid 0), B(id 2, pid
            // 1), C(id 3, pid 2) returns [A], with A.Children=[B] and B.Children=[C]. A chapter
            // whose parent id matches no chapter and is not "0" is reachable from no root.
            return chapterList.FindAll(c => string.Equals(c.ChapterPid, "0"));
        }

        #region 接口部分
        /// <summary>
        /// 获取学科
        /// </summary>
        public List<Subject> GetSubject(string periodId, UserQuery query)
        {
            try
            {
                // The body pairs the selection id with the session fields carried by query, so
                // query must be non-null.
                JObject jparms = new JObject(new JProperty("periodId", periodId)
                    , new JProperty("src", query.Src)
                    , new JProperty("version", query.Version)
                    , new JProperty("userSessionId", query.SessionId)
                    , new JProperty("platformCode", query.PlatformCode)
                      , new JProperty("loginPlatformCode", query.LoginPlatformCode));

                // ConfigureAwait(false) followed by GetAwaiter().GetResult() turns each awaitable
                // into a blocking call.
                var request = HttpFunctions.CreateSignRequest(HttpMethod.Post, App.QuerySubjectsUrl,
                    new System.Net.Http.StringContent(jparms.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                // SendAsync starts here, and its result is taken when the content is read on the
                // next line.
                var response = App.HttpClient.SendAsync(request).ConfigureAwait(false);
                string responseContent = HttpClientExtensions.ReadAsStringAsync(response.GetAwaiter().GetResult()).ConfigureAwait(false).GetAwaiter().GetResult();

                // The subject array is read from the top-level "data" key; a non-JSON body or a
                // missing key throws and lands in the catch.
                JObject respJson = JObject.Parse(responseContent);
                return respJson.GetValue("data").ToObject<List<Subject>>();

            }
            catch (Exception ex)
            {
                // The underlying exception is only logged; callers see a generic
                // ApplicationException with a fixed message.
                Logger.Log.Error(ex);
                throw new ApplicationException("获取学科数据失败！");
            }
        }

        /// <summary>
        /// 获取所有版本
        /// </summary>
        public List<Edition> GetEdition(string subjectId, string periodId, UserQuery query)
        {
            try
            {
                // Same request shape as GetSubject with subjectId added; the reply's "data" is
                // read as a list of Edition.
                JObject jparms = new JObject(new JProperty("subjectId", subjectId)
                    , new JProperty("periodId", periodId)
                    , new JProperty("src", query.Src)
                    , new JProperty("version", query.Version)
                    , new JProperty("userSessionId", query.SessionId)
                    , new JProperty("platformCode", query.PlatformCode)
                      , new JProperty("loginPlatformCode", query.LoginPlatformCode));

                var request = HttpFunctions.CreateSignRequest(HttpMethod.Post, App.QueryEditionsUrl,
                    new System.Net.Http.StringContent(jparms.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = App.HttpClient.SendAsync(request).ConfigureAwait(false);
                string responseContent = HttpClientExtensions.ReadAsStringAsync(response.GetAwaiter().GetResult()).ConfigureAwait(false).GetAwaiter().GetResult();

                JObject respJson = JObject.Parse(responseContent);
                return respJson.GetValue("data").ToObject<List<Edition>>();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
                throw new ApplicationException("获取版本数据失败！");
            }
        }

        /// <summary>
        /// 获取所有册别
        /// </summary>
        public List<Volume> GetVolume(string subjectId, string periodId, string editionId, UserQuery query)
        {
            try
            {
                // Adds editionId to the edition request, and the reply's "data" becomes a list of
                // Volume.
                JObject jparms = new JObject(new JProperty("subjectId", subjectId)
                    , new JProperty("periodId", periodId)
                    , new JProperty("editionId", editionId)
                    , new JProperty("src", query.Src)
                    , new JProperty("version", query.Version)
                    , new JProperty("userSessionId", query.SessionId)
                    , new JProperty("platformCode", query.PlatformCode)
                      , new JProperty("loginPlatformCode", query.LoginPlatformCode));

                var request = HttpFunctions.CreateSignRequest(HttpMethod.Post, App.QueryVolumesUrl,
                    new System.Net.Http.StringContent(jparms.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = App.HttpClient.SendAsync(request).ConfigureAwait(false);
                string responseContent = HttpClientExtensions.ReadAsStringAsync(response.GetAwaiter().GetResult()).ConfigureAwait(false).GetAwaiter().GetResult();

                JObject respJson = JObject.Parse(responseContent);
                return respJson.GetValue("data").ToObject<List<Volume>>();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
                throw new ApplicationException("获取册别数据失败！");
            }
        }

        /// <summary>
        /// 获取教材
        /// </summary>
        public IList<TextBook> GetTextBook(string subjectId, string periodId, string editionId, string volumeId, UserQuery query)
        {
            try
            {
                // Unlike the earlier queries, this body also carries the user id from query.
                JObject jparms = new JObject(new JProperty("subjectId", subjectId)
                    , new JProperty("periodId", periodId)
                    , new JProperty("editionId", editionId)
                    , new JProperty("volumeId", volumeId)
                    , new JProperty("userId", query.UserId)
                    , new JProperty("src", query.Src)
                    , new JProperty("version", query.Version)
                    , new JProperty("userSessionId", query.SessionId)
                      , new JProperty("loginPlatformCode", query.LoginPlatformCode)
                    , new JProperty("platformCode", query.PlatformCode));

                var request = HttpFunctions.CreateSignRequest(HttpMethod.Post, App.QueryBookUrl,
                    new System.Net.Http.StringContent(jparms.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = App.HttpClient.SendAsync(request).ConfigureAwait(false);
                string responseContent = HttpClientExtensions.ReadAsStringAsync(response.GetAwaiter().GetResult()).ConfigureAwait(false).GetAwaiter().GetResult();

                JObject respJson = JObject.Parse(responseContent);
                return respJson.GetValue("data").ToObject<List<TextBook>>();
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so callers receive null instead of an
                // exception and must check for it.
                Logger.Log.Error("获取教材异常！", ex);
            }

            return null;
        }

        /// <summary>
        /// 获取目录
        /// </summary>
        public List<Chapter> GetChapers(TextBook book, UserQuery query)
        {
            try
            {
                // The book is identified by TextbookId as parentId and by Id; parentType, isOwner
                // and retType go as fixed string values.
                JObject jparms = new JObject(
                    new JProperty("parentType", "0")
                    , new JProperty("userSessionId", query.SessionId)
                        , new JProperty("platformCode", query.PlatformCode)
                          , new JProperty("loginPlatformCode", query.LoginPlatformCode)
                    , new JProperty("parentId", book.TextbookId)
                    , new JProperty("id", book.Id)
                    , new JProperty("isOwner", "0")
                    , new JProperty("retType", "0"));

                var request = HttpFunctions.CreateSignRequest(HttpMethod.Post, App.QueryCatalogUrl,
                    new System.Net.Http.StringContent(jparms.ToString(), Encoding.UTF8, "application/json")).ConfigureAwait(false).GetAwaiter().GetResult();
                var response = App.HttpClient.SendAsync(request).ConfigureAwait(false);
                string responseContent = HttpClientExtensions.ReadAsStringAsync(response.GetAwaiter().GetResult()).ConfigureAwait(false).GetAwaiter().GetResult();
                // The chapter array sits one level deeper than in the other replies, under
                // data.list, and comes back flat, the form GenTreeForChapters takes.
                return JsonConvert.DeserializeObject<List<Chapter>>(JObject.Parse(responseContent).Value<JObject>("data").GetValue("list").ToString());
            }
            catch (Exception ex)
            {
                // Same null-on-failure contract as GetTextBook.
                Logger.Log.Error("获取章节目录内容异常！", ex);
            }

            return null;
        }
        #endregion
    }
}
