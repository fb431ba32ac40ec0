/*
 * Collects the fields written as JSON for an uploaded file: title, intro, size and length, fId,
 * extension, thumbnail, MD5, course chapter, subject and textbook, then user, organization and
 * platform identity, src and version. Newtonsoft.Json emits each property under the exact key in
 * its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model
{
    public class KCCloudUPloadRequest
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("intro")]
        public string Intro { get; set; }

        /// <summary>
        /// FileSize is a string while FileLength below is an int, so one is written as a JSON
        /// string and the other as a JSON number.
        /// </summary>
        [JsonProperty("fileSize")]
        public string FileSize { get; set; }

        [JsonProperty("fileLength")]
        public int FileLength { get; set; }

        /// <summary>
        /// The key is "fId" with a capital I, and Json.NET writes that exact spelling, which
        /// differs from the "fid" key read in FinishUploadResponse.
        /// </summary>
        [JsonProperty("fId")]
        public string FId { get; set; }

        [JsonProperty("fileExt")]
        public string FileExt { get; set; }

        /// <summary>
        /// Typed object, so any value can be assigned: null is written as JSON null and a string as
        /// a JSON string.
        /// </summary>
        [JsonProperty("thumbnailUrl")]
        public object ThumbnailUrl { get; set; }

        /// <summary>
        /// The output key keeps this exact spelling, and renaming the property alone leaves the
        /// JSON unchanged because the attribute supplies the key.
        /// </summary>
        [JsonProperty("classfiitonTypeId")]
        public string ClassfiitonTypeId { get; set; }

        [JsonProperty("md5")]
        public string Md5 { get; set; }

        [JsonProperty("courseChapterId")]
        public string CourseChapterId { get; set; }

        [JsonProperty("courseChapterName")]
        public string CourseChapterName { get; set; }

        [JsonProperty("subjectId")]
        public string SubjectId { get; set; }

        [JsonProperty("subjectName")]
        public string SubjectName { get; set; }

        [JsonProperty("textbookId")]
        public string TextbookId { get; set; }

        [JsonProperty("textbookName")]
        public string TextbookName { get; set; }

        [JsonProperty("userSessionId")]
        public string UserSessionId { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("areaId")]
        public string AreaId { get; set; }

        [JsonProperty("orgName")]
        public string OrgName { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }

        [JsonProperty("orgId")]
        public string OrgId { get; set; }

        [JsonProperty("loginPlatformCode")]
        public string LoginPlatformCode { get; set; }

        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }

        [JsonProperty("src")]
        public string Src { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
