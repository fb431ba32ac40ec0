/*
 * Describes a file to be registered as a resource, serialized to JSON with camelCase keys. It
 * carries the title, size and storage addresses, classification and checksum, the chapter, subject
 * and textbook it belongs to, the uploading user and organisation, and where the upload came from.
 * FileSize is display text such as "78.12MB", kept apart from the int FileLength.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.Cos
{
    /// <summary>
    /// In the examples, the fId value reappears as the file name in previewUrl and as a folder in
    /// downloadUrl, which ends with the title. SourceFrom uses the same 1 and 2 codes as
    /// FinishUploadCosRequest.SourceType but is an int, so it is written as a number.
    /// </summary>
    public class KCCosUploadRequest
    {
        /// <summary>
        /// 100M-3.pdf
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Optional free text; under Json.NET's default settings a null value is still written as a
        /// JSON null.
        /// </summary>
        [JsonProperty("intro")]
        public string Intro { get; set; }

        /// <summary>
        /// Example:78.12MB
        /// </summary>
        [JsonProperty("fileSize")]
        public string FileSize { get; set; }

        /// <summary>
        /// 0② 指文档页数
        /// </summary>
        [JsonProperty("fileLength")]
        public int FileLength { get; set; }

        /// <summary>
        /// Example:6957b6a09c5c430784e4bdd80fddce3b
        /// </summary>
        [JsonProperty("fId")]
        public string FId { get; set; }

        /// <summary>
        /// Example:viewPage?preview=yes&previewUrl=./1/000/0011/6957b6a09c5c430784e4bdd80fddce3b.pdf
        /// </summary>
        [JsonProperty("previewUrl")]
        public string PreviewUrl { get; set; }

        /// <summary>
        /// Example:/nd/templateSource/000/0011/6957b6a09c5c430784e4bdd80fddce3b/100M-3.pdf
        /// </summary>
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Nothing here derives the extension from Title, so both are filled separately.
        /// </summary>
        [JsonProperty("fileExt")]
        public string FileExt { get; set; }

        /// <summary>
        /// Typed object, so any JSON value, whether string, number, null or nested object, can be
        /// held without a fixed shape.
        /// </summary>
        [JsonProperty("thumbnailUrl")]
        public object ThumbnailUrl { get; set; }

        /// <summary>
        /// 002030002 文档 002030001 课件.
        /// </summary>
        [JsonProperty("classfiitonTypeId")]
        public string ClassfiitonTypeId { get; set; }

        /// <summary>
        /// Example:96594EB0CCDBFD42B6E14653A39EFC56
        /// </summary>
        [JsonProperty("md5")]
        public string Md5 { get; set; }

        /// <summary>
        /// The chapter, subject and textbook fields come as id and name pairs; nothing here checks
        /// that a name matches its id.
        /// </summary>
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

        /// <summary>
        /// LoginPlatformCode and PlatformCode are separate keys, so the login platform and the
        /// platform the resource is recorded under can hold different values.
        /// </summary>
        [JsonProperty("loginPlatformCode")]
        public string LoginPlatformCode { get; set; }

        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }

        /// <summary>
        /// 1：自有资源库 2：教案加载课件
        /// </summary>
        [JsonProperty("sourceFrom")]
        public int SourceFrom { get; set; }

        /// <summary>
        /// 资源全路径
        /// </summary>
        [JsonProperty("resDownloadUrl")]
        public string ResDownloadUrl { get; set; }

        /// <summary>
        /// 当sourceFrom是智课上传时需要传，其他情况不展示
        /// </summary>
        [JsonProperty("src")]
        public string Src { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 软件类型
        /// </summary>
        [JsonProperty("softType")]
        public string SoftType { get; set; }
    }
}
