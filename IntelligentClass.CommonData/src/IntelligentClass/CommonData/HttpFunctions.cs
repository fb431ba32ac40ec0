/*
 * Fetches the signed-in teacher's access token, platform parameters, classes, students,
 * answer-card settings, textbooks and chapters from several cloud back ends, and maps the JSON
 * replies onto the app's class and student models. Most calls go through Main.HttpClient with JSON
 * bodies or query strings. The virtual-class and virtual-student calls instead use the private
 * gzip client built in the static constructor, with request bodies made by _CreateGzipRequest.
 * Loaders that fill many classes start one task per class and await them together with
 * Task.WhenAll; those per-class loaders catch and log errors from their own request and parsing.
 * IsCloudLoaded is set on a class or teacher only after its cloud reply has been handled without
 * an exception.
 */
using IntelligentClass.CommonData.Model;
using IntelligentClass.Model.Base.Platform;
using IntelligentClass.CommonData.Model.StudentManage;
using IntelligentClass.Logger;
using IntelligentClass.Model.User70;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntelligentClass.CommonData.DigitalBrain;
using System.IO.Compression;

namespace IntelligentClass.CommonData
{
    internal class HttpFunctions
    {
        /// <summary>
        /// 数据后端中后台版本
        /// </summary>
        private const string SRC_LEE = "2";

        /// <summary>
        /// One entry of the userinfo array read by Load3AStudentsAsync. Gender defaults to "-1", so
        /// a reply with no gender field still parses, to -1.
        /// </summary>
        private class Student
        {
            [JsonProperty("personid")]
            public string Personid { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("gender")]
            public string Gender { get; set; } = "-1";
        }

        /// <summary>
        /// One entry of the 7.0 member_list reply read by LoadUser7StudentsAsync. Only UserId, Name
        /// and Gender are copied into SStudentModel.
        /// </summary>
        private class Student7
        {
            [JsonProperty("org_id")]
            public string OrgId { get; set; }
            [JsonProperty("user_id")]
            public string UserId { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("card_code")]
            public string CardCode { get; set; }
            [JsonProperty("gender")]
            public string Gender { get; set; }
            [JsonProperty("student_number")]
            public string StudentNumber { get; set; }
            [JsonProperty("mather_name")]
            public string MatherName { get; set; }
            [JsonProperty("mather_id")]
            public string MatherId { get; set; }
            [JsonProperty("father_name")]
            public string FatherName { get; set; }
            [JsonProperty("father_id")]
            public string FatherId { get; set; }
            [JsonProperty("account")]
            public string Account { get; set; }
            [JsonProperty("phone")]
            public string Phone { get; set; }
            [JsonProperty("login_num")]
            public int LoginNum { get; set; }
        }

        /// <summary>
        /// 6.0平台教师任教班级信息
        /// </summary>
        [Serializable]
        public sealed class TeachingInfo
        {
            /// <summary>
            /// Filled from the teachesubjectlist array in GetRealClass6Async. Within this class
            /// only ClassId and ClassName are read, by GetAll3AClassAndStudentsAsync. The
            /// JsonProperty names must match the reply keys exactly, including the camel-case
            /// classNum.
            /// </summary>
            [JsonProperty("classid")]
            public string ClassId { get; set; }
            [JsonProperty("classname")]
            public string ClassName { get; set; }
            [JsonProperty("grade")]
            public string GradeNum { get; set; }
            [JsonProperty("classidentity")]
            public string[] ClassIdentity { get; set; }
            [JsonProperty("foundtime")]
            public string FoundTime { get; set; }
            [JsonProperty("classNum")]
            public int ClassNum { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// Shared client for the gzip-bodied virtual class and student endpoints. It is created
        /// once in the static constructor and reused for every such request.
        /// </summary>
        private static HttpClient _httpClient;

        static HttpFunctions()
        {
            // AutomaticDecompression unpacks gzip or deflate replies before they are read as text.
            // This pairs with the Accept-Encoding: gzip header that _CreateGzipRequest adds.
            _httpClient = new HttpClient(new DigitalBrainClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            });
            // 20 000 ms: a virtual class or student request running longer than 20 seconds is
            // aborted by HttpClient and lands in the caller's catch block.
            _httpClient.Timeout = TimeSpan.FromMilliseconds(20000);
        }

        /// <summary>
        /// Exchanges a login platform code for an access token at the gateway's getHdktToken
        /// endpoint. A token is returned only on result "000000" with a non-empty accessToken.
        /// </summary>
        public static async Task<string> GetAccessTokenAsync(string loginPlatformCode, CancellationToken token = default(CancellationToken))
        {
            JObject param = new JObject()
            {
                new JProperty("loginPlatformCode", loginPlatformCode),
            };

            string url = Config.ZhktapiDomainGateway.UrlCombine("/hdcourse/getHdktToken");

            try
            {
                var result = await Main.HttpClient.PostAsync<string>(url, param.ToString());
                var retObj = JObject.Parse(result);
                // 判断是否成功
                if (retObj.Value<string>("result") != "000000")
                {
                    // Any result code other than "000000" is a failure. The full reply text is put
                    // into the message so that it reaches the log below.
                    throw new Exception("获取accessToken失败，平台码:" + loginPlatformCode + ",返回结果:" + result);
                }
                else
                {
                    var accessToken = retObj.Value<string>("accessToken");
                    if (string.IsNullOrEmpty(accessToken))
                    {
                        // A success code with an empty or missing accessToken is treated as a
                        // failure too.
                        throw new Exception("获取accessToken为空，平台码:" + loginPlatformCode + ",返回结果:" + result);
                    }
                    return accessToken;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the two thrown above, is logged in full here. It is
                // then replaced by one exception that names only the URL, so callers see none of
                // the reply text; the detail is only in the log.
                Log<Default>.Error(ex.ToString());
                throw new Exception("获取accessToken失败，请求异常，地址：" + url);
            }
        }

        /// <summary>
        /// Posts the user and login platform codes, with the fixed src and version, and maps the
        /// reply's data object onto PlatformParams. Exceptions are not caught here and reach the
        /// caller.
        /// </summary>
        public static async Task<PlatformParams> GetLoginPlatformParamsAsync(string userPlatformCode, string loginPlatformCode, CancellationToken token = default(CancellationToken))
        {
            JObject param = new JObject()
            {
                new JProperty("userPlatformCode", userPlatformCode),
                new JProperty("loginPlatformCode", loginPlatformCode),
                new JProperty("src", SRC_LEE),
                new JProperty("version", "2.7.9")
            };

            string url = Config.EduBrainTeacherAssistant.UrlCombine("/teacher-assistant/api/platformParams/get");
            var result = await Main.HttpClient.PostAsync<string>(url, param.ToString(), token);
            JToken res = JObject.Parse(result);
            var resLogin = res.Value<JObject>("data");
            return resLogin.ToObject<PlatformParams>();
        }

        /// <summary>
        /// 创建gzip压缩的POST请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postStr"></param>
        /// <returns></returns>
        private static HttpRequestMessage _CreateGzipRequest(string url, string postStr)
        {
            // Builds a POST whose body is the text key= followed by the JSON, UTF-8 encoded and
            // gzipped.
            StreamContent content = null;
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer;
                // leaveOpen is true. Disposing the GZipStream at the end of this block writes the
                // remaining compressed data and the gzip footer into ms, and ms must stay open so
                // it can be read afterwards.
                using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes("key=" + postStr);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // Rewinds after compression. Without this, Read would start at the end of the
                // stream and copy nothing.
                ms.Position = 0;
                buffer = new byte[ms.Length];
                ms.Read(buffer, 0, buffer.Length);
                // The bytes are copied into a fresh MemoryStream because ms is disposed when this
                // using block ends, while the content is only read later, when the request is
                // sent.
                content = new StreamContent(new MemoryStream(buffer));
            }
            // Marks the request body as gzip-compressed.
            content.Headers.Add("Content-Encoding", "gzip");
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = content
            };
            // Asks for a gzip reply, which the handler's AutomaticDecompression unpacks.
            request.Headers.Add("Accept-Encoding", "gzip");
            return request;
        }

        /// <summary>
        /// 获取虚拟班级/虚拟学生信息，该方法会判断是否下载成功（而非数据量是否全）
        /// </summary>
        /// <param name="user"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async static Task<(bool isSuccess, STeacherModel teacher)> GetHDClassesAndStudentsAsync(UserParam user, CancellationToken token = default(CancellationToken))
        {
            // Stays null on failure. It is also null on success when the server reports no
            // classes, so callers must check isSuccess and teacher separately.
            STeacherModel teacher = null;
            bool isSuccess = false;
            //POST
            JObject param = new JObject()
            {
                new JProperty("userId", user.UserId),
                new JProperty("usessionId", user.SessionId),
                new JProperty("platformCode", user.PlatformCode),
                new JProperty("loginPlatformCode", user.LoginPlatformCode),
                new JProperty("version", "1")        //分页查询版本号，可传空值，由接口返回最新版本号
            };
            if (user.IsUse70)
            {
                param.Add("schoolId", user.OrgId);      //虚拟班级查询时需传入学校ID
            }
            // The access token travels in the query string, while the parameters go gzipped in the
            // body.
            string url = Config.Class_ListClassUrl + "?accessToken=" + user.AccessToken;
            try
            {
                var httpResult = await _httpClient.RequestAsync<string>(_CreateGzipRequest(url, param.ToString()), token);
                // A cancellation here throws OperationCanceledException, which the catch below
                // logs like any other failure. Cancellation is therefore reported as isSuccess
                // false rather than thrown.
                token.ThrowIfCancellationRequested();

                JObject json = JObject.Parse(httpResult);
                if (string.Equals(json.Value<string>("result"), "000000"))
                {
                    // data.content is itself a JSON string holding the teacher and class list. A
                    // missing data or content falls back to an empty string, which deserializes to
                    // null and is treated below as a successful empty result.
                    teacher = JsonConvert.DeserializeObject<STeacherModel>(json.Value<JObject>("data")?.Value<string>("content") ?? string.Empty);
                    if (teacher == null)
                    {
                        // 这种情况是，接口返回了null，表示无班级，是成功的
                        isSuccess = true;
                        return (isSuccess: isSuccess, teacher: teacher);
                    }
                    // dataVersion falls back to 0 when data is missing. Negative values are
                    // clamped to 0 further down.
                    teacher.DataVersion = json.Value<JObject>("data")?.Value<long>("dataVersion") ?? 0;            //版本号
                    teacher.ModifyDateTime = json.Value<JObject>("data")?.Value<string>("modifyDateTime");          //修改日期
                    // The platform codes and user ID are copied from the user because
                    // _LoadStudentsAsync builds each class request from the teacher object.
                    teacher.PlatformCode = user.PlatformCode;
                    teacher.LoginPlatformCode = user.LoginPlatformCode;
                    teacher.UserId = user.UserId;
                    // 加载学生数据
                    if (teacher.ClassList != null && teacher.ClassList.Count > 0)
                    {
                        // When classes are present, overall success depends on the batched student
                        // request. When there are none, there is nothing more to fetch.
                        isSuccess = await _LoadStudentsAsync(user, teacher, token);
                    }
                    else
                    {
                        isSuccess = true;
                    }

                    // Example: a dataVersion of -1 is stored as 0.
                    if (teacher.DataVersion < 0)
                    {
                        teacher.DataVersion = 0;
                    }
                    // The teacher is marked loaded even when the student request failed; isSuccess
                    // carries that outcome.
                    teacher.IsCloudLoaded = true;
                }
                else
                {
                    isSuccess = false;
                    // Non-success result code: teacher stays null, and the request and raw reply
                    // are logged.
                    Log<Default>.Error("获取虚拟班级接口失败!\r\n" + Config.Class_ListClassUrl + "\r\n" + param.ToString() + "\r\n返回数据：" + httpResult?.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception, including parse errors and cancellation, leaves isSuccess false.
                // teacher may already be partly filled if the failure comes after deserializing.
                Log<Default>.Error("获取虚拟班级接口失败!\r\n" + Config.Class_ListClassUrl + "\r\n" + param.ToString() + "\r\n" + ex.ToString());
            }
            return (isSuccess: isSuccess, teacher: teacher);
        }

        /// <summary>
        /// 给多个虚拟班级加载学生
        /// </summary>
        /// <param name="user"></param>
        /// <param name="teacher"></param>
        /// <returns></returns>
        private async static Task<bool> _LoadStudentsAsync(UserParam user, STeacherModel teacher, CancellationToken token = default(CancellationToken))
        {
            // Becomes true only after the whole reply has been applied to the classes.
            bool isSuccess = false; ;
            var list = teacher.ClassList;
            //POST
            var reqObj = new JObject();
            reqObj.Add("version", "1");

            // All classes go into one request as a list of per-class query objects, each repeating
            // the teacher's codes and user ID.
            var arr = new JArray();
            foreach (var item in list)
            {
                // Classes without an Id are left out of the request, so no reply entry can ever
                // match them.
                if (!string.IsNullOrEmpty(item.Id))
                {
                    var obj = new JObject();
                    obj.Add("classId", item.Id);
                    obj.Add("loginPlatformCode", teacher.LoginPlatformCode);
                    obj.Add("platformCode", teacher.PlatformCode);
                    obj.Add("userId", teacher.UserId);
                    if (user.IsUse70)
                    {
                        obj.Add("schoolId", user.OrgId);
                    }

                    arr.Add(obj);
                }
            }
            reqObj.Add("list", arr);

            string url = Config.Class_ListStudentUrl;
            try
            {
                var httpResult = await _httpClient.RequestAsync<string>(_CreateGzipRequest(url, reqObj.ToString()), token);
                token.ThrowIfCancellationRequested();

                JObject json = JObject.Parse(httpResult);
                if (string.Equals(json.Value<string>("result"), "000000"))
                {
                    // Each data entry carries a classId and a content string holding that class's
                    // student array.
                    var dataArray = json.Value<JArray>("data");
                    for (int i = 0; i < dataArray.Count; i++)
                    {
                        // Each reply entry is matched to a class by Id; if two classes share an
                        // Id, the first one wins. Unknown class IDs are logged and skipped without
                        // failing the call.
                        var realClass = list.FirstOrDefault(c => string.Equals(c.Id, dataArray[i].Value<string>("classId")));
                        if (realClass == null)
                        {
                            Log<Default>.Warn("班级Id" + dataArray[i].Value<string>("classId") + "未在班级列表中找到对应班级");
                            continue;
                        }

                        var memberStr = dataArray[i].Value<string>("content");
                        // Every backslash is removed from the content before it is parsed as a
                        // JSON array of students.
                        memberStr = memberStr?.Replace("\\", "");
                        if (!string.IsNullOrEmpty(memberStr))
                        {
                            ObservableCollection<SGroupModel> groups = realClass.Groups;
                            var students = JsonConvert.DeserializeObject<List<SStudentModel>>(memberStr);

                            // Students are added only when the class already has at least one
                            // group and the reply holds at least one student. Otherwise the class
                            // gets no students but is still marked loaded below.
                            if (groups.Count > 0 && students.Count > 0)
                            {
                                /// 虚拟学生对象中的GroupId有诡异的时候（分组有20人，但学生只有1人的）
                                /// 但从其他对象中提取GroupId看起来合理的情况
                                /// 为了防止这种情况，不能考虑GroupId是否被包含在分组的集合中
                                SGroupModel groupTemp = groups.First();
                                // Both branches add the student; the only difference is that a
                                // student whose GroupId matches no group is moved to the first
                                // group. Example: with groups A and B, a student carrying GroupId
                                // X is added with GroupId set to A's Id.
                                foreach (var student in students)
                                {
                                    if (groups.FirstOrDefault(g => string.Equals(g.Id, student.GroupId)) != null)
                                    {
                                        // Students are appended to the existing collection, which
                                        // is not cleared first.
                                        realClass.Students.Add(student);
                                    }
                                    else
                                    {
                                        realClass.Students.Add(student);
                                        /// 为即将被放于左侧待分组栏的学生赋值GroupId
                                        student.GroupId = groupTemp.Id;
                                    }
                                }
                            }
                        }

                        realClass.IsCloudLoaded = true;
                    }

                    // Unmatched reply entries do not make the call fail.
                    isSuccess = true;
                }
                else
                {
                    // A failure code is logged unless cancellation has been requested; either way
                    // isSuccess stays false.
                    if (!token.IsCancellationRequested)
                    {
                        Log<Default>.Error("获取虚拟学生接口失败!\r\n" + url + "\r\n" + reqObj.ToString() + "\r\n返回数据：" + httpResult?.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Log<Default>.Error("获取虚拟学生接口失败!\r\n" + url + "\r\n" + reqObj.ToString() + "\r\n" + ex.ToString());
            }

            return isSuccess;
        }

        /// <summary>
        /// 为班级对象查询学生并赋值（3A网关加密）
        /// </summary>
        /// <param name="realClass"></param>
        /// <returns></returns>
        public static async Task Load3AStudentsAsync(UserParam user, SClassModel realClass, CancellationToken token = default)
        {
            // Without a user or a class ID, nothing is requested and the class is left as it is.
            if (user == null || string.IsNullOrEmpty(realClass?.Id))
            {
                return;
            }
            // The class is emptied before the request, so on failure it stays empty and
            // IsCloudLoaded is not set.
            realClass.Students.Clear();

            string realStuQueryUrl = Config.Class_3AStudentUrl(user) + "?accessToken=" + user.AccessToken;
            // Asks for entries 0 through 1000 in one call; no further pages are requested.
            var json = new JObject(
                new JProperty("classid", realClass.Id),
                new JProperty("start", 0),
                new JProperty("end", 1000));
            try
            {
                var resultStr = await Main.HttpClient.PostAsync<string>(realStuQueryUrl, json.ToString(), token);
                var result = JObject.Parse(resultStr);
                // The userinfo array is mapped through the private Student type. A reply without
                // userinfo makes GetValue return null, and the call then fails into the catch.
                var resUserInfo = result.GetValue("userinfo").ToObject<List<Student>>();
                foreach (var item in resUserInfo)
                {
                    var gender = -1;
                    int.TryParse(item.Gender, out gender);
                    // Gender values above 1 are clamped to 1 before the cast to SexType. For
                    // example, "2" becomes 1, while the default "-1" stays -1.
                    if (gender > 1)
                    {
                        gender = 1;
                    }

                    realClass.Students.Add(new SStudentModel()
                    {
                        Id = item.Personid,
                        Name = item.Name,
                        Source = StoreSource.云端平台,
                        SexType = (SexType)gender,
                    });
                }
                // Reached only after every student has been added.
                realClass.IsCloudLoaded = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so concurrent callers awaiting this task are
                // not faulted by a request or parse error.
                Log<Default>.Error("获取3A学生接口失败!\r\n" + Config.Class_3AStudentUrl(user) + "\r\n" + json.ToString() + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 查询、加载 3A教师的全部班级和学生信息，请自行捕获异常
        /// </summary>
        /// <returns></returns>
        public static async Task<List<SClassModel>> GetAll3AClassAndStudentsAsync(UserParam user, CancellationToken token = default)
        {
            // Returns null for no user, and also when there are no teaching classes.
            if (user == null)
            {
                return null;
            }
            // Reads the teacher's teaching classes from the 6.0 user service at the platform's Aam
            // open URL. Errors from this call are not caught here and reach the caller.
            var teachingInfoList = await GetRealClass6Async(user.PlatformParams.Aam.OpenUrl, user.UserId, user.AccessToken, token);
            if (user == null || teachingInfoList == null || teachingInfoList.Count == 0)
            {
                return null;
            }
            List<SClassModel> result = new List<SClassModel>();
            /// 成平行世界的班级模型。
            /// 对于6.0平台，只返回班级信息，不包括年级班级。
            foreach (var classInfo in teachingInfoList)
            {
                // Each teaching class becomes a class model carrying only Id, Name and source;
                // grade and other teaching data are dropped.
                result.Add(new SClassModel()
                {
                    Id = classInfo.ClassId,
                    Name = classInfo.ClassName,
                    Source = StoreSource.云端平台
                });
            }

            /// 多线程获取每个班的学生列表
            List<Task> taskList = new List<Task>();
            foreach (var group in result)
            {
                // One student load per class runs concurrently. Each load catches its own request
                // errors, so a failed class just stays empty and unloaded.
                taskList.Add(Load3AStudentsAsync(user, group, token));
            }
            await Task.WhenAll(taskList);

            // Returned after all loads finish. Each class's IsCloudLoaded shows whether it
            // received its students.
            return result;
        }

        public static async Task<List<TeachingInfo>> GetRealClass6Async(string platformUrl, string userId, string accessToken, CancellationToken token = default)
        {
            // The accessToken query part is added only when a token is given; otherwise the URL
            // ends at the user ID.
            string accessTokenHelp = string.IsNullOrEmpty(accessToken) ? "" : "?accessToken=" + accessToken;

            var realGrpQueryUrl = platformUrl + "/aamif/rest/user/" + userId + accessTokenHelp;
            var reqStr = await Main.HttpClient.GetAsync<string>(realGrpQueryUrl, token);

            var json = JObject.Parse(reqStr);
            // Only result "000000" is accepted.
            if (json.Value<string>("result") == "000000")
            {
                var userinfo = json.Value<JObject>("userinfo");
                // Returns null when the reply has no teachesubjectlist.
                return userinfo.Value<JArray>("teachesubjectlist")?.ToObject<List<TeachingInfo>>();
            }
            else
            {
                // Any other result code throws with the raw reply text.
                throw new Exception("获取6.0用户信息出错，返回码不正确：" + reqStr);
            }
        }

        /// <summary>
        /// 获取三体课后作业答题卡配置
        /// </summary>
        /// <returns></returns>
        public static async Task<List<CardClassModel>> GetCardClassAsync(UserParam user, CancellationToken token = default)
        {
            if (user == null)
            {
                return null;
            }

            // Stays null unless both requests succeed. The method returns null on every failure
            // path and never throws after the user check.
            List<CardClassModel> cardClasses = null;
            var param = new JObject()
            {
                new JProperty("orgId", user.OrgId),
                new JProperty("platformCode", user.PlatformCode),
            };
            try
            {
                // The first request reads the organization's configuration, which supplies the URL
                // of the student card service.
                var httpResult = await Main.HttpClient.PostAsync<string>(Config.Class_CardConfigUrl, param.ToString(), token);
                var resObj = JObject.Parse(httpResult);
                if (resObj.Value<string>("result") == "000000")
                {
                    var cardUrl = resObj.Value<string>("studentCardUrl");
                    // Without a card URL, no second request is made and null is returned.
                    if (!string.IsNullOrEmpty(cardUrl))
                    {
                        // The second request goes to the URL returned above, with the org and user
                        // IDs. Its data array is deserialized into card classes.
                        param = new JObject()
                        {
                            new JProperty("orgId", user.OrgId),
                            new JProperty("userId", user.UserId),
                        };
                        httpResult = await Main.HttpClient.PostAsync<string>(cardUrl, param.ToString(), token);
                        cardClasses = JsonConvert.DeserializeObject<List<CardClassModel>>(JObject.Parse(httpResult).GetValue("data").ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from either request or from parsing is logged, and the method
                // returns null.
                Log<Default>.Error("获取后台答题卡配置异常：" + ex.ToString());
            }

            return cardClasses;
        }

        #region 3.0

        /// <summary>
        /// 查询三体平台的班级(以课后作业为基础)
        /// </summary>
        /// <returns></returns>
        public static async Task<(bool isSuccess, List<InterestClass> classList)> GetInterestClassAsync(UserParam user, CancellationToken token = default)
        {
            if (user == null)
            {
                return (isSuccess: false, classList: null);
            }
            bool isSuccess = true;
            List<InterestClass> interestClass = null;
            try
            {
                JObject param = new JObject()
                {
                    new JProperty("groupTypes",2),      //groupTypes 分组类型(1行政班2教学班3走班) 不穿返回所有类型的班级
                    new JProperty("personId",user.UserId)  
                };


                // The access token is appended to the query string, while the filter goes in the
                // JSON body.
                string url = Config.Class_InterestListClassUrl(user) + "?accessToken=" + user.AccessToken;
                var httpResult = await Main.HttpClient.PostAsync<string>(url, param.ToString(), token);

                JObject json = JObject.Parse(httpResult);
                // A reply without a list means no classes: this counts as success with a null
                // list.
                if (json.GetValue("list") == null)
                {
                    return (isSuccess: true, classList: null);
                }
                interestClass = json.GetValue("list").ToObject<List<InterestClass>>();
                List<Task> taskList = new List<Task>();
                foreach (var item in interestClass)
                {
                    // All per-class student loads start at once. Each catches its own errors, and
                    // a class whose load failed keeps IsCloudLoaded false.
                    taskList.Add(_LoadInterestStudentsAsync(user, item, token));
                }
                await Task.WhenAll(taskList);

            }
            catch (Exception ex)
            {
                // The class list may already be set when a later step fails, so it is returned
                // together with isSuccess false.
                isSuccess = false;
                // Errors that occur after cancellation has been requested are not logged.
                if (!token.IsCancellationRequested)
                {
                    Log<Default>.Error("GetInterestClass执行错误：" + ex.ToString());
                }
            }
            return (isSuccess, interestClass);
        }

        private async static Task _LoadInterestStudentsAsync(UserParam user, InterestClass item, CancellationToken token)
        {
            try
            {
                JObject param = new JObject();
                // Reads group members 0 to 1000 in one request.
                param.Add("groupId", item.Id);
                param.Add("start", 0);
                param.Add("end", 1000);
                string url = Config.Class_InterestListStudentUrl(user) + "?accessToken=" + user.AccessToken;
                var httpResult = await Main.HttpClient.PostAsync<string>(url, param.ToString(), token);
                JObject json = JObject.Parse(httpResult);
                // With no memberList, the class still counts as loaded, and Students keeps
                // whatever it held before.
                if (json.GetValue("memberList") == null)
                {
                    item.IsCloudLoaded = true;
                    return;
                }
                // Only members whose UserType is "0" are kept.
                item.Students = json.GetValue("memberList").ToObject<List<InterestStudent>>()?
                    .Where(s => s.UserType == "0").ToList();

                // Removes the requesting user by ID if they appear among the members.
                item.Students.RemoveAll(s => string.Equals(s.Id, user.UserId));
                item.IsCloudLoaded = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that Task.WhenAll in GetInterestClassAsync is
                // not faulted by one class.
                Log<Default>.Error("_LoadInterestStudentsAsync错误：" + ex.ToString());
            }
        }
        #endregion


        #region 7.0

        private static async Task<List<User7Org>> GetRealClass7Async(UserParam user, CancellationToken token = default)
        {
            var reqStr = await Main.HttpClient.GetAsync<string>(
                Config.Class_ReadClass7Url(user) + "?user_id=" + user.UserId + "&accessToken=" + user.AccessToken, token);
            var json = JObject.Parse(reqStr);
            // The 7.0 service reports success in a code field rather than result, and nests the
            // organizations under result.user_org.
            if (json.Value<string>("code") == "000000")
            {
                return json.Value<JObject>("result").Value<JArray>("user_org").ToObject<List<User7Org>>();
            }
            else
            {
                // Any other code throws with the raw reply text; GetUser7ClassAndStudentsAsync
                // lets this reach its caller.
                throw new Exception("获取7.0用户信息出错，返回码不正确：" + reqStr);
            }
        }

        /// <summary>
        /// 获取7.0教师的全部班级和学生信息
        /// </summary>
        /// <returns></returns>
        public static async Task<List<SClassModel>> GetUser7ClassAndStudentsAsync(UserParam user, CancellationToken token = default)
        {
            // Errors from the organization request propagate to the caller. An empty result gives
            // null.
            var user7Org = await GetRealClass7Async(user, token);
            if (user7Org == null || user7Org.Count == 0)
            {
                return null;
            }

            /// 顶级机构列表
            var schoolList = user7Org.FindAll(o => o.TopOrgId == user.OrgId && o.OrgType == "7");
            List<SClassModel> result = new List<SClassModel>();
            /// 成平行世界的班级模型
            foreach (var classInfo in schoolList)
            {
                result.Add(new SClassModel()
                {
                    Id = classInfo.OrgId,
                    Name = classInfo.OrgName,
                    Source = StoreSource.云端平台
                });
            }

            /// 多线程获取每个班的学生列表
            List<Task> taskList = new List<Task>();
            foreach (var group in result)
            {
                // Loads students for all classes concurrently; each loader logs its own errors.
                taskList.Add(LoadUser7StudentsAsync(user, group, token));
            }
            await Task.WhenAll(taskList);

            return result;
        }

        /// <summary>
        /// 为班级对象查询学生并赋值(7.0,明文)
        /// </summary>
        /// <param name="realClass"></param>
        /// <returns></returns>
        public static async Task LoadUser7StudentsAsync(UserParam user, SClassModel realClass, CancellationToken token = default)
        {
            if (user == null || string.IsNullOrEmpty(realClass?.Id))
            {
                return;
            }

            // The class is cleared first, so a failed request leaves it empty and not marked
            // loaded.
            realClass.Students.Clear();

            string realStuQueryUrl = Config.Class_User7StudentUrl(user);
            // Only page 1 with a page size of 100 is requested, so at most 100 students are loaded
            // per class.
            Dictionary<string, string> formDataDic = new Dictionary<string, string>();
            formDataDic.Add("top_org_id", user.OrgId);
            formDataDic.Add("org_id", realClass.Id);
            formDataDic.Add("page", "1");
            formDataDic.Add("page_size", "100");
            formDataDic.Add("accessToken", user.AccessToken);
            // FormUrlEncodedContent is used only to URL-encode these pairs into the query string
            // for the GET below.
            FormUrlEncodedContent formContent = new FormUrlEncodedContent(formDataDic);
            string reqParams = await formContent.ReadAsStringAsync();
            try
            {
                var resultStr = await Main.HttpClient.GetAsync<string>(realStuQueryUrl + "?" + reqParams, token);
                JObject json = JObject.Parse(resultStr);
                // member_list is read from result. A missing result or list throws, and the error
                // is logged below.
                var student7s = JObject.Parse(resultStr).Value<JObject>("result").GetValue("member_list").ToObject<List<Student7>>();
                foreach (var item in student7s)
                {
                    var gender = -1;
                    int.TryParse(item.Gender, out gender);
                    // Here values above 1 become -1, unlike the 3A loader; for example, "2" is
                    // stored as -1.
                    if (gender > 1)
                    {
                        gender = -1;
                    }

                    realClass.Students.Add(new SStudentModel()
                    {
                        Id = item.UserId,
                        Name = item.Name,
                        Source = StoreSource.云端平台,
                        SexType = (SexType)gender
                    });
                }
                realClass.IsCloudLoaded = true;
            }
            catch (Exception ex)
            {
                Log<Default>.Error("获取用户中心7.0学生接口失败!\r\n" + realStuQueryUrl + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取7.0云端兴趣分组班级列表（明文）
        /// </summary>
        /// <returns></returns>
        public static async Task<(bool isSuccess, List<InterestClass> classList)> GetInterestClass7Aync(UserParam user, CancellationToken token = default)
        {
            if (user == null)
            {
                return (isSuccess: false, classList: null);
            }
            bool isSuccess = true;
            List<InterestClass> interestClass = null;
            try
            {
                Dictionary<string, string> formDataDic = new Dictionary<string, string>();
                formDataDic.Add("user_id", user.UserId);
                formDataDic.Add("page", "1");
                // Only the first page of 50 groups is requested.
                formDataDic.Add("page_size", "50");
                formDataDic.Add("accessToken", user.AccessToken);
                FormUrlEncodedContent formContent = new FormUrlEncodedContent(formDataDic);
                string reqParams = await formContent.ReadAsStringAsync();


                string url = Config.Class_InterestListClass7Url(user) + "?" + reqParams;
                var httpResult = await Main.HttpClient.GetAsync<string>(url, token);

                var json = JObject.Parse(httpResult);
                // If result has no group_list, the ?. operator skips both conversions and the list
                // is null, which is reported below as success.
                interestClass = json.Value<JObject>("result").GetValue("group_list")?.
                    ToObject<List<InterestClass7>>().ToInterestClassList();
                if (interestClass == null)
                {
                    return (isSuccess: true, classList: null);
                }
                List<Task> taskList = new List<Task>();
                foreach (var item in interestClass)
                {
                    // Each load starts on the thread pool with its class passed as state. Unwrap
                    // returns the inner load task, so WhenAll waits for the request itself and not
                    // just its start. If the token is already cancelled, StartNew yields cancelled
                    // tasks and WhenAll throws into the catch.
                    taskList.Add(Task.Factory.StartNew(id => _LoadInterestStudents7Async(user, (InterestClass)id, token), item,
                        token, TaskCreationOptions.None, TaskScheduler.Default).Unwrap());
                }
                await Task.WhenAll(taskList);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                // Here errors are logged even after cancellation.
                Log<Default>.Error("GetInterestClass执行错误：" + ex.ToString());
            }
            return (isSuccess, interestClass);
        }
        private async static Task _LoadInterestStudents7Async(UserParam user, InterestClass item, CancellationToken token)
        {
            try
            {
                string url = Config.Class_InterestListStudent7Url(user) + "?group_id=" + item.Id + "&accessToken=" + user.AccessToken;
                // The GET is not tied to the caller's token, so once started it runs to completion
                // or to the client timeout.
                var httpResult = await Main.HttpClient.GetAsync<string>(url, CancellationToken.None);
                var json = JObject.Parse(httpResult);
                // With no member_list, Students becomes null and the class is still marked loaded.
                // No UserType filter is applied here.
                item.Students = json.Value<JObject>("result").GetValue("member_list")?.
                    ToObject<List<InterestStudent7>>().ToInterestStudentList();
                item.Students?.RemoveAll(s => string.Equals(s.Id, user.UserId));
                item.IsCloudLoaded = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that the batch in GetInterestClass7Aync is
                // not faulted by one group.
                Log<Default>.Error("_LoadInterestStudents7Async错误：" + ex.ToString());
            }
        }



        #endregion







        #region 资源相关

        /// <summary>
        /// 获取教师教材
        /// </summary>
        /// <param name="user"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async static Task<List<Book>> GetBooksAsync(UserParam user, CancellationToken token = default(CancellationToken))
        {
            //POST
            var param = new JObject()
            {
                new JProperty("userId", user.UserId),
                new JProperty("userSessionId", user.SessionId),
                new JProperty("loginPlatformCode", user.LoginPlatformCode),
                new JProperty("src", SRC_LEE),
                new JProperty("version", "2.7.9"),
                new JProperty("platformCode", user.PlatformCode)
            };

            // Posts the user's session and platform codes with the fixed src and version, and maps
            // the data array to books. Errors are not caught and reach the caller.
            string url = Config.EduBrainResCourse.UrlCombine("/res-course/userTextBook/listUserTextBook");
            var result = await Main.HttpClient.PostAsync<string>(url, param.ToString(), token);
            JToken res = JObject.Parse(result);
            return (res.Value<JArray>("data")).ToObject<List<Book>>();
        }

        /// <summary>
        /// 获取指定书本中的章节（单层结构）
        /// </summary>
        public static async Task<List<Chapter>> GetChapterByBookAsync(UserParam user, Book book, CancellationToken token = default)
        {
            JObject param = new JObject()
            {
                new JProperty("parentType","0"),    //0:教材,1:章节
                new JProperty("userSessionId",user.SessionId),//用户临时会话id
                new JProperty("platformCode",user.PlatformCode),//用户平台编码
                new JProperty("loginPlatformCode",user.LoginPlatformCode),//登录平台码
                new JProperty("parentId",book.TextbookId),
                new JProperty("id",book.Id),
                new JProperty("isOwner", "0"),
                new JProperty("orgId", user.OrgId),

                new JProperty("retType","0")        //返回一级
            };

            string url = Config.EduBrainResCourse.UrlCombine("/res-course/resource/queryChapters");
            // ConfigureAwait(false) means the rest of the method may run off the caller's context,
            // so nothing after it should touch UI-bound objects.
            var result = await Main.HttpClient.PostAsync<string>(url, param.ToString(), token).ConfigureAwait(false);
            var resObj = JObject.Parse(result);
            var resultCode = resObj.Value<string>("result");
            if (string.Equals(resultCode, "000000"))
            {
                // Only the list under data is returned: one level of chapters directly below the
                // textbook.
                return resObj.Value<JObject>("data").Value<JArray>("list").ToObject<List<Chapter>>();
            }
            else
            {
                // Any other result code is logged and gives null. Request and parse errors still
                // throw to the caller.
                Log<Default>.Error("GetChapterByBookAsync返回码错误：" + resultCode);
                return null;
            }
        }

        #endregion
    }
}
