using Newtonsoft.Json;
using System;

namespace WelneVel.App.Tools.Controls.Resource.Model
{
    /// <summary>
    /// 精品资源：a resource of the boutique list, keyed by ProductCode, with the size in bytes; title,
    /// extension, address, download state and drop place are those of ResourceModel.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ExcellentResModel : ResourceModel
    {
        private string productCode;
        private long fileLength;

        [JsonProperty("productCode")]
        public string ProductCode
        {
            get { return productCode; }
            set
            {
                if (string.Equals(productCode, value, StringComparison.Ordinal)) return;
                productCode = value;
                RaisePropertyChanged(() => ProductCode);
            }
        }

        /// <summary>
        /// 文件大小（字节）。
        /// </summary>
        [JsonProperty("fileLength")]
        public long FileLength
        {
            get { return fileLength; }
            set
            {
                if (fileLength == value) return;
                fileLength = value;
                RaisePropertyChanged(() => FileLength);
            }
        }

        /// <summary>
        /// The boutique list's name for FileId.
        /// </summary>
        public string Fid
        {
            get { return FileId; }
            set { FileId = value; }
        }
    }
}
