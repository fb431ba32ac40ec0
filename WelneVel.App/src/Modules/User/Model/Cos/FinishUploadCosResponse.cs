/*
 * Receives the service's reply after an upload is registered: a download address, the stored file
 * id, a length and a preview address, each read from its camelCase JSON key.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.Cos
{
    /// <summary>
    /// FileLength is an int, so a reply without that key leaves it 0.
    /// </summary>
    public class FinishUploadCosResponse
    {
        /// <summary>
        /// 下载地址
        /// </summary>
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// 上传成功后会，返回在门户的fid如果是zip包默认返回demo.html 
        /// </summary>
        [JsonProperty("fid")]
        public string Fid { get; set; }

        /// <summary>
        /// 文件长度，视频、资源文件默认传递1M
        /// </summary>
        [JsonProperty("fileLength")]
        public int FileLength { get; set; }

        /// <summary>
        /// 在线预览地址视频在线预览地址前面需要拼接门户特殊域名才能查看
        /// </summary>
        [JsonProperty("previewUrl")]
        public string PreviewUrl { get; set; }
    }
}
