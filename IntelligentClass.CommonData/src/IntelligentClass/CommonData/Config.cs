/*
 * Holds the environment type, a configuration fetched from the server, and builders for request
 * URLs. Each gateway domain is taken from the fetched configuration when present, else
 * Main.ServerDomain, else a built-in default. The fixed-path URL properties are expression-bodied,
 * so they are recomputed on every access and pick up a configuration loaded later. The
 * user-dependent URLs join a path onto the user's AAM OpenUrl and return null when that base is
 * null.
 */
using IntelligentClass.CommonData.Model;
using IntelligentClass.Logger;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentClass.CommonData
{
    class Config
    {
        internal static EnvType EnvType { get; set; }

        /// <summary>
        /// Null until SetConfigAsync succeeds. Only that method assigns it.
        /// </summary>
        internal static JxzsConfig JxzsConfig { get; private set; }

        /// <summary>
        /// Each address falls back to Main.ServerDomain, then to its built-in domain, when the
        /// configuration, its UrlDomain, or the field itself is null.
        /// </summary>
        internal static string EduBrainTeacherAssistant => JxzsConfig?.UrlDomain?.EduBrainTeacherAssistant ?? Main.ServerDomain ?? "https://assistant.gateway.example";
        internal static string EduBrainResCourse => JxzsConfig?.UrlDomain?.EduBrainResCourse ?? Main.ServerDomain ?? "https://rescourse.gateway.example";
        internal static string HdcourseDomainGateway => JxzsConfig?.UrlDomain?.HdcourseDomainGateway ?? Main.ServerDomain ?? "http://hdcourse.gateway.example";
        internal static string ZhktapiDomainGateway => JxzsConfig?.UrlDomain?.ZhktapiDomainGateway ?? Main.ServerDomain ?? "http://zhktapi.gateway.example";

        /// <summary>
        /// Posts an empty JSON object to the help endpoint on EduBrainTeacherAssistant, which
        /// resolves through its fallbacks before any configuration exists. The response becomes
        /// JxzsConfig; a literal "null" body would reset it to null yet still return true. On any
        /// exception the error is logged, false is returned and the previous configuration stays.
        /// </summary>
        internal static async Task<bool> SetConfigAsync(CancellationToken token = default)
        {
            try
            {
                string res = await Main.HttpClient.PostAsync<string>(EduBrainTeacherAssistant.UrlCombine("/teacher-assistant/api/helpCenter/getHelp1"), "{}", default(CancellationToken));
                JxzsConfig = JsonConvert.DeserializeObject<JxzsConfig>(res);
                return true;
            }
            catch (Exception ex)
            {
                Log<Default>.Error(ex.ToString());
                return false;
            }
        }


        /// <summary>
        /// Both branches read user.PlatformParams.Aam.OpenUrl. PlatformParams and Aam must be
        /// non-null, or this throws NullReferenceException; LoadClassesAndStudentsAsync assigns
        /// PlatformParams before its class requests.
        /// </summary>
        public static string AAMUrl(UserParam user)
        {
            return user.IsUse70 ? user.PlatformParams.Aam.OpenUrl : user.PlatformParams.Aam.OpenUrl;
        }

        public static string Class_InterestListClassUrl(UserParam user)
        {
            // A null base URL is passed on as null rather than combined.
            var aamUrl = AAMUrl(user);
            if (aamUrl == null) return null;
            return aamUrl.UrlCombine("/aamif/rest/newGroup/queryGroupList");
        }

        public static string Class_InterestListStudentUrl(UserParam user)
        {
            var aamUrl = AAMUrl(user);
            if (aamUrl == null) return null;
            return aamUrl.UrlCombine("/aamif/rest/newGroup/queryMemberList");
        }

        public static string Class_3AStudentUrl(UserParam user)
        {
            var aamUrl = AAMUrl(user);
            if (aamUrl == null) return null;
            return aamUrl.UrlCombine("/aamif/rest/queryClassStudentReq");
        }

        /// <summary>
        /// These four ignore the user and depend only on the resolved gateway domains.
        /// </summary>
        public static string Class_ListClassUrl => ZhktapiDomainGateway.UrlCombine("/hdcourse/userClass/getVirtualClass");
        public static string Class_ListStudentUrl => ZhktapiDomainGateway.UrlCombine("/hdcourse/classStudent/getContent");
        public static string Class_UpdateUrl => ZhktapiDomainGateway.UrlCombine("/hdcourse/classStudent/updateGroup");
        public static string Class_CardConfigUrl => HdcourseDomainGateway.UrlCombine("/hdcourse/api/configInfo/getConfig");
        /// <summary>
        /// Shares the AAM base URL and null handling with the builders above; only the path
        /// differs.
        /// </summary>
        public static string Class_User7StudentUrl(UserParam user)
        {
            var aamUrl = AAMUrl(user);
            if (aamUrl == null) return null;
            return aamUrl.UrlCombine("/user/api/org/get-student-list");
        }

        public static string Class_InterestListClass7Url(UserParam user)
        {
            var aamUrl = AAMUrl(user);
            if (aamUrl == null) return null;
            return aamUrl.UrlCombine("/user/api/group/get-group-list-by-user-id");
        }

        public static string Class_InterestListStudent7Url(UserParam user)
        {
            var aamUrl = AAMUrl(user);
            if (aamUrl == null) return null;
            return aamUrl.UrlCombine("/user/api/group/get-group-info");
        }

        public static string Class_ReadClass7Url(UserParam user)
        {
            var aamUrl = AAMUrl(user);
            if (aamUrl == null) return null;
            return aamUrl.UrlCombine("/user/api/user/get-user-info");
        }
    }
}
