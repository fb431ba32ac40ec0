/*
 * Holds temporary storage credentials read from JSON: a secret id and key, a session token and an
 * expiry time.
 */
using System;
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.Cos
{
    public class STS
    {
        [JsonProperty("tmpSecretId")]
        public string TmpSecretId { get; set; }

        [JsonProperty("tmpSecretKey")]
        public string TmpSecretKey { get; set; }

        [JsonProperty("sessionToken")]
        public string SessionToken { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("expiration")]
        public DateTime Expiration { get; set; }
    }
}
