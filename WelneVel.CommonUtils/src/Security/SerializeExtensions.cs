using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using WelneVel.CommonUtils.Crypto;

namespace WelneVel.CommonUtils.Security
{
    /// <summary>
    /// Objects to encrypted JSON bytes and back, for files kept on this machine (such as the saved
    /// accounts).
    /// </summary>
    public static class SerializeExtensions
    {
        private static readonly byte[] _key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(typeof(SerializeExtensions).FullName));

        public static byte[] SerializeObjectAsync(this object obj, JsonSerializerSettings settings)
        {
            return AesCrypto.Encrypt(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, settings)), _key);
        }

        public static T DeserializeObjectAsync<T>(this byte[] bytes)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(AesCrypto.Decrypt(bytes, _key)));
        }
    }
}
