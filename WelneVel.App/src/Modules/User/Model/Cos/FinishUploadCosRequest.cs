/*
 * Describes a finished upload to object storage, sent as JSON so the service can register the
 * stored file. It carries the storage path, display name, checksum, size and owner, plus platform,
 * upload-source, version and software details, each under an explicitly named key.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.Cos
{
    /// <summary>
    /// NeedTransform starts as "0", so a request built without setting it still sends "0".
    /// FileLength is an int, so it cannot carry a value above 2,147,483,647, and leaving it unset
    /// sends 0.
    /// </summary>
    public class FinishUploadCosRequest
    {
        /// <summary>
        /// Example:resource-tmp/88888888/20250218/1900406798682689536/1900406686250176512.zip
        /// </summary>
        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// Example:测试教案.zip
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Example:2C15A8F6B28C0A9E6F1B5399C044578C
        /// </summary>
        [JsonProperty("fileMd5")]
        public string FileMd5 { get; set; }

        /// <summary>
        /// Example:88888888
        /// </summary>
        [JsonProperty("userId")]
        public string UserId { get; set; }

        /// <summary>
        /// Example:16509274
        /// </summary>
        [JsonProperty("fileLength")]
        public int FileLength { get; set; }

        /// <summary>
        /// Example:003022003
        /// </summary>
        [JsonProperty("applyType")]
        public string ApplyType { get; set; }

        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }

        /// <summary>
        /// 上传方式 1：自有资源库 2：教案加载课件
        /// </summary>
        [JsonProperty("sourceType")]
        public string SourceType { get; set; }

        [JsonProperty("src")]
        public string Src { get; set; }

        /// <summary>
        /// Example:1.0
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 软件类型
        /// </summary>
        [JsonProperty("softType")]
        public string SoftType { get; set; }

        /// <summary>
        /// 2者选其一 Example:1
        /// </summary>
        [JsonProperty("needTransform")]
        public string NeedTransform { get; set; } = "0";
    }
}
