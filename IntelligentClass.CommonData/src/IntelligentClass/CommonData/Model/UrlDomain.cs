/*
 * Maps the urlDomain object of the config response onto one string property per service address or
 * key, each bound through JsonProperty so that the C# names can differ from the JSON keys.
 */
using Newtonsoft.Json;

namespace IntelligentClass.CommonData.Model
{
    /// <summary>
    /// Every member is a plain string, and a key absent from the JSON leaves its property null, so
    /// callers need their own fallback before building a request from it.
    /// </summary>
    public class UrlDomain
    {
        [JsonProperty("jxzsCosDomain")]
        public string JxzsCosDomain { get; set; }
        [JsonProperty("zhktapiDomain")]
        public string ZhktapiDomain { get; set; }
        [JsonProperty("tyzyDomain")]
        public string TyzyDomain { get; set; }
        [JsonProperty("mhDomain")]
        public string MhDomain { get; set; }
        [JsonProperty("znjcWebDomain")]
        public string ZnjcWebDomain { get; set; }
        /// <summary>
        /// Keys such as edu_brain_exam contain underscores, and the attribute binds them to Pascal
        /// case names.
        /// </summary>
        [JsonProperty("edu_brain_exam")]
        public string EduBrainExam { get; set; }
        [JsonProperty("hxxDomain")]
        public string HxxDomain { get; set; }
        [JsonProperty("xkwDomain")]
        public string XkwDomain { get; set; }
        /// <summary>
        /// A hyphen cannot appear in a C# identifier, so keys like edu_brain_teacher-assistant,
        /// zhkt-terminallog and res-course can only be bound through the attribute.
        /// </summary>
        [JsonProperty("edu_brain_teacher-assistant")]
        public string EduBrainTeacherAssistant { get; set; }
        /// <summary>
        /// This key, userBehaviorHttpsDomain and userBehaviorDomain are three distinct keys, and
        /// each fills its own property with no fallback from one to another.
        /// </summary>
        [JsonProperty("userBehaviorHttpsDomainNew")]
        public string UserBehaviorHttpsDomainNew { get; set; }
        [JsonProperty("webApiHttpsDomain")]
        public string WebApiHttpsDomain { get; set; }
        /// <summary>
        /// TY_AppSecret, TY_AppKey, TY_Gateway and TY_Stage share a prefix in JSON but are read
        /// independently.
        /// </summary>
        [JsonProperty("TY_AppSecret")]
        public string TYAppSecret { get; set; }
        [JsonProperty("webApiDomain")]
        public string WebApiDomain { get; set; }
        /// <summary>
        /// cleverlearnPaper and subjectOldScience are read like the domain keys, as raw strings.
        /// </summary>
        [JsonProperty("cleverlearnPaper")]
        public string CleverlearnPaper { get; set; }
        [JsonProperty("subjectOldScience")]
        public string SubjectOldScience { get; set; }
        [JsonProperty("zhkt-terminallog")]
        public string ZhktTerminallog { get; set; }
        [JsonProperty("znjcSchoolDomainNew")]
        public string ZnjcSchoolDomainNew { get; set; }
        /// <summary>
        /// updateTime stays text, and nothing in this class parses it as a time.
        /// </summary>
        [JsonProperty("updateTime")]
        public string UpdateTime { get; set; }
        [JsonProperty("edu_brain_hxx-exam")]
        public string EduBrainHxxExam { get; set; }
        [JsonProperty("znjcInterfaceDomain")]
        public string ZnjcInterfaceDomain { get; set; }
        [JsonProperty("TY_AppKey")]
        public string TYAppKey { get; set; }
        [JsonProperty("hdcourseDomain")]
        public string HdcourseDomain { get; set; }
        [JsonProperty("edu_brain_classRoom")]
        public string EduBrainClassRoom { get; set; }
        [JsonProperty("edu_brain_res-course")]
        public string EduBrainResCourse { get; set; }
        [JsonProperty("zhkt_course_record_api")]
        public string ZhktCourseRecordApi { get; set; }
        /// <summary>
        /// The _Gateway keys sit beside zhktapiDomain and hdcourseDomain as separate values, and
        /// the class does not derive one from the other.
        /// </summary>
        [JsonProperty("zhktapiDomain_Gateway")]
        public string ZhktapiDomainGateway { get; set; }
        [JsonProperty("hdcourseDomain_Gateway")]
        public string HdcourseDomainGateway { get; set; }
        [JsonProperty("tyzyHttpsDomain")]
        public string TyzyHttpsDomain { get; set; }
        [JsonProperty("TJDomain")]
        public string TJDomain { get; set; }
        [JsonProperty("editorDomain")]
        public string EditorDomain { get; set; }
        [JsonProperty("zhkt")]
        public string Zhkt { get; set; }
        [JsonProperty("nxForgot")]
        public string NxForgot { get; set; }
        [JsonProperty("TY_Gateway")]
        public string TYGateway { get; set; }
        /// <summary>
        /// The key mixes case with a hyphen, and the attribute names it verbatim.
        /// </summary>
        [JsonProperty("AI-AnalysisSystemAddr")]
        public string AIAnalysisSystemAddr { get; set; }
        [JsonProperty("subjectMode")]
        public string SubjectMode { get; set; }
        [JsonProperty("orgDomain")]
        public string OrgDomain { get; set; }
        [JsonProperty("userBehaviorHttpsDomain")]
        public string UserBehaviorHttpsDomain { get; set; }
        [JsonProperty("countryAppDomainRegister")]
        public string CountryAppDomainRegister { get; set; }
        [JsonProperty("pptHelp")]
        public string PptHelp { get; set; }
        [JsonProperty("wkt_digit_domain")]
        public string WktDigitDomain { get; set; }
        [JsonProperty("TY_Stage")]
        public string TYStage { get; set; }
        /// <summary>
        /// Like TY_AppSecret, hxxSecretKey and hxxAppKey are held as plain strings with no extra
        /// handling here.
        /// </summary>
        [JsonProperty("hxxSecretKey")]
        public string HxxSecretKey { get; set; }
        [JsonProperty("examDomain")]
        public string ExamDomain { get; set; }
        [JsonProperty("cmsDomain")]
        public string CmsDomain { get; set; }
        [JsonProperty("cosPreviewUrl")]
        public string CosPreviewUrl { get; set; }
        [JsonProperty("ycktDomain")]
        public string YcktDomain { get; set; }
        [JsonProperty("tycsDomain")]
        public string TycsDomain { get; set; }
        [JsonProperty("vike")]
        public string Vike { get; set; }
        [JsonProperty("userBehaviorDomain")]
        public string UserBehaviorDomain { get; set; }
        [JsonProperty("edu_brain_ta-userbehavior")]
        public string EduBrainTaUserbehavior { get; set; }
        [JsonProperty("aamtyDomain")]
        public string AamtyDomain { get; set; }
        [JsonProperty("znjcCardDomain")]
        public string ZnjcCardDomain { get; set; }
        /// <summary>
        /// openapigateway is bound by its all-lower-case JSON name, while the property capitalises
        /// only its first letter.
        /// </summary>
        [JsonProperty("openapigateway")]
        public string Openapigateway { get; set; }
        /// <summary>
        /// cosDownloadUrl and cosPreviewUrl are separate keys, each read as a whole string.
        /// </summary>
        [JsonProperty("cosDownloadUrl")]
        public string CosDownloadUrl { get; set; }
        [JsonProperty("ebookDomain")]
        public string EbookDomain { get; set; }
        [JsonProperty("filecenter")]
        public string Filecenter { get; set; }
        [JsonProperty("jxzsDomain")]
        public string JxzsDomain { get; set; }
        [JsonProperty("res-course")]
        public string ResCourse { get; set; }
        [JsonProperty("errorbook_web")]
        public string ErrorbookWeb { get; set; }
        /// <summary>
        /// htDomain, htHttpsDomain and htHttpsDomainNew are three keys, each with its own property.
        /// </summary>
        [JsonProperty("htHttpsDomainNew")]
        public string HtHttpsDomainNew { get; set; }
        [JsonProperty("hxxAppKey")]
        public string HxxAppKey { get; set; }
        [JsonProperty("nationalDomain")]
        public string NationalDomain { get; set; }
        /// <summary>
        /// countryAppDomain and countryAppDomainRegister are two separate keys.
        /// </summary>
        [JsonProperty("countryAppDomain")]
        public string CountryAppDomain { get; set; }
        [JsonProperty("studentCommentDomain")]
        public string StudentCommentDomain { get; set; }
        [JsonProperty("htHttpsDomain")]
        public string HtHttpsDomain { get; set; }
        [JsonProperty("htDomain")]
        public string HtDomain { get; set; }
        [JsonProperty("tkdomain ")]
        public string Tkdomain { get; set; }
        /// <summary>
        /// edu_brain_hxx, like the other edu_brain_ keys, maps to a name without underscores.
        /// </summary>
        [JsonProperty("edu_brain_hxx")]
        public string EduBrainHxx { get; set; }

    }
}
