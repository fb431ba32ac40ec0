/*
 * Defines the object graph that a JSON environment-configuration response is deserialized into
 * through Newtonsoft.Json. The root JxzsConfig carries result fields and a server time and nests
 * two objects: UrlDomain, a flat set of named service addresses and keys, and ClientParam, a set
 * of client settings. Each property is bound to its JSON key by a JsonProperty attribute, so C#
 * names can differ from keys containing hyphens, underscores or leading capitals. Almost every
 * value is typed as string, including ones that look numeric, so readers convert them themselves.
 */
using WelneVel.App.Modules.User;
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
   /// <summary>
   /// jxzs环境
   /// </summary>
   public class JxzsConfig
    {
        /// <summary>
        /// The status text is stored as received, and Result is too; nothing in these types
        /// interprets or validates either one.
        /// </summary>
        [JsonProperty("resultMsg")]
        public string ResultMsg { get; set; }
        [JsonProperty("install_flash_player_ppapi")]
        public string InstallFlashPlayerPpapi { get; set; }
        /// <summary>
        /// A count carried as a string, so a caller needing a number must parse it, and a missing
        /// key leaves it null.
        /// </summary>
        [JsonProperty("sentEventCount")]
        public string SentEventCount { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        /// <summary>
        /// The one numeric field at the root. A long holds values beyond Int32's range, and an
        /// absent key leaves it at 0.
        /// </summary>
        [JsonProperty("systemTime")]
        public long SystemTime { get; set; }
        /// <summary>
        /// Typed as object, so it accepts any JSON value (string, number, object or null), and the
        /// caller must inspect what the serializer produced.
        /// </summary>
        [JsonProperty("freeApplyUrl")]
        public object FreeApplyUrl { get; set; }
        [JsonProperty("findPasswordUrl")]
        public string FindPasswordUrl { get; set; }
        /// <summary>
        /// Nested objects are deserialized into the two classes below. If the key is missing or
        /// null, the property stays null, so a caller reading a domain checks it first.
        /// </summary>
        [JsonProperty("urlDomain")]
        public UrlDomain UrlDomain { get; set; }
        [JsonProperty("clientParam")]
        public ClientParam ClientParam { get; set; }
        [JsonProperty("install_flash_player_ax")]
        public string InstallFlashPlayerAx { get; set; }
        [JsonProperty("helpCenterUrl")]
        public string HelpCenterUrl { get; set; }
        [JsonProperty("qqCustomerUrl")]
        public string QqCustomerUrl { get; set; }
    }
    /// <summary>
    /// Each domain or key is its own string property. Adding a server entry means adding a property
    /// whose attribute carries the exact JSON key.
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
        [JsonProperty("edu_brain_exam")]
        public string EduBrainExam { get; set; }
        [JsonProperty("hxxDomain")]
        public string HxxDomain { get; set; }
        [JsonProperty("xkwDomain")]
        public string XkwDomain { get; set; }
        /// <summary>
        /// Keys with hyphens are not valid C# identifiers, so the attribute is what binds this one
        /// to the property.
        /// </summary>
        [JsonProperty("edu_brain_teacher-assistant")]
        public string EduBrainTeacherAssistant { get; set; }
        [JsonProperty("userBehaviorHttpsDomainNew")]
        public string UserBehaviorHttpsDomainNew { get; set; }
        [JsonProperty("webApiHttpsDomain")]
        public string WebApiHttpsDomain { get; set; }
        [JsonProperty("TY_AppSecret")]
        public string TYAppSecret { get; set; }
        [JsonProperty("webApiDomain")]
        public string WebApiDomain { get; set; }
        [JsonProperty("cleverlearnPaper")]
        public string CleverlearnPaper { get; set; }
        [JsonProperty("subjectOldScience")]
        public string SubjectOldScience { get; set; }
        [JsonProperty("zhkt-terminallog")]
        public string ZhktTerminallog { get; set; }
        [JsonProperty("znjcSchoolDomainNew")]
        public string ZnjcSchoolDomainNew { get; set; }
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
        /// Keys that share a prefix, such as this one and zhktapiDomain, bind to separate
        /// properties, and a key differing only by a suffix never fills the other.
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
        [JsonProperty("openapigateway")]
        public string Openapigateway { get; set; }
        [JsonProperty("cosDownloadUrl")]
        public string CosDownloadUrl { get; set; }
        [JsonProperty("ebookDomain")]
        public string EbookDomain { get; set; }
        [JsonProperty("filecenter")]
        public string Filecenter { get; set; }
        [JsonProperty("jxzsDomain")]
        public string JxzsDomain { get; set; }
        /// <summary>
        /// res-course and edu_brain_res-course are different keys and fill different properties.
        /// </summary>
        [JsonProperty("res-course")]
        public string ResCourse { get; set; }
        [JsonProperty("errorbook_web")]
        public string ErrorbookWeb { get; set; }
        [JsonProperty("htHttpsDomainNew")]
        public string HtHttpsDomainNew { get; set; }
        [JsonProperty("hxxAppKey")]
        public string HxxAppKey { get; set; }
        [JsonProperty("nationalDomain")]
        public string NationalDomain { get; set; }
        [JsonProperty("countryAppDomain")]
        public string CountryAppDomain { get; set; }
        [JsonProperty("studentCommentDomain")]
        public string StudentCommentDomain { get; set; }
        [JsonProperty("htHttpsDomain")]
        public string HtHttpsDomain { get; set; }
        [JsonProperty("htDomain")]
        public string HtDomain { get; set; }
        /// <summary>
        /// This key ends with a space, so the property binds only to a JSON name spelled with that
        /// trailing space.
        /// </summary>
        [JsonProperty("tkdomain ")]
        public string Tkdomain { get; set; }
        [JsonProperty("edu_brain_hxx")]
        public string EduBrainHxx { get; set; }
    }
    /// <summary>
    /// Client settings. Counts, times and flags here, such as offlineLoginCount and checkMsgTime,
    /// are all strings that callers parse before comparing numerically.
    /// </summary>
    public class ClientParam
    {
        [JsonProperty("OCRSecretId")]
        public string OCRSecretId { get; set; }
        [JsonProperty("fxUrl")]
        public string FxUrl { get; set; }
        [JsonProperty("commentsLength")]
        public string CommentsLength { get; set; }
        [JsonProperty("OCRAppId")]
        public string OCRAppId { get; set; }
        /// <summary>
        /// The key keeps its own spelling, so a JSON name spelled differently would not fill this
        /// property.
        /// </summary>
        [JsonProperty("slientUpdateTime")]
        public string SlientUpdateTime { get; set; }
        [JsonProperty("OCRSecretKey")]
        public string OCRSecretKey { get; set; }
        [JsonProperty("mbox")]
        public string Mbox { get; set; }
        /// <summary>
        /// Paired with OfflineLoginDays. Both are strings, so an empty or non-numeric value is left
        /// for the reader to handle.
        /// </summary>
        [JsonProperty("offlineLoginCount")]
        public string OfflineLoginCount { get; set; }
        [JsonProperty("edu_brain_status")]
        public string EduBrainStatus { get; set; }
        [JsonProperty("checkMsgTime")]
        public string CheckMsgTime { get; set; }
        [JsonProperty("offlineLoginDays")]
        public string OfflineLoginDays { get; set; }
        [JsonProperty("xapiPassword")]
        public string XapiPassword { get; set; }
        [JsonProperty("checkMsg")]
        public string CheckMsg { get; set; }
        [JsonProperty("resNewTime")]
        public string ResNewTime { get; set; }
        [JsonProperty("xapiUserName")]
        public string XapiUserName { get; set; }
        [JsonProperty("xapiDomain")]
        public string XapiDomain { get; set; }
        /// <summary>
        /// Another numeric-looking count kept as a string, like SentEventCount at the root.
        /// </summary>
        [JsonProperty("xapiEventCount")]
        public string XapiEventCount { get; set; }
    }
}
