using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace WelneVel.App.Modules.User.Model.Platform
{
    public class PlatformParams
    {
        /// <summary>
        /// Only an exact "1" in Aam.UserApi counts, and a missing Aam or UserApi gives false.
        /// Having no JsonIgnore, it is also written out when serializing.
        /// </summary>
        public bool IsUse70 => string.Equals(Aam?.UserApi??"", "1");

        /// <summary>
        /// 精信智slp
        /// </summary>
        [JsonProperty("jxzs")]
        public Jxzs Jxzs { get; set; }

        /// <summary>
        /// cms
        /// </summary>
        [JsonProperty("cms")]
        public Cms Cms { get; set; }

        /// <summary>
        /// slp公共资源
        /// </summary>
        [JsonProperty("eduRes")]
        public IList<EduRe> EduRes { get; set; }

        /// <summary>
        /// hdt
        /// </summary>
        [JsonProperty("hdkt")]
        public Hdkt Hdkt { get; set; }

        /// <summary>
        /// space
        /// </summary>
        [JsonProperty("space")]
        public Space Space { get; set; }

        /// <summary>
        /// aam
        /// </summary>
        [JsonProperty("aam")]
        public Aam Aam { get; set; }
    }
}
