using System.Linq;
using System.Text;

namespace WelneVel.CommonUtils.Security
{
    /// <summary>
    /// RC4 stream cipher over UTF-8 text, giving upper-case hex. The key shared with the platform
    /// server is not in this code: Key must be set to it before a password is sent.
    /// </summary>
    public class RC4Crypto
    {
        public static RC4Crypto Instance { get; } = new RC4Crypto();

        public string Key { get; set; } = string.Empty;

        public string encodenew(string text)
        {
            var key = Encoding.UTF8.GetBytes(Key);
            var s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + (key.Length == 0 ? 0 : key[i % key.Length])) & 0xFF;
                (s[i], s[j]) = (s[j], s[i]);
            }
            var data = Encoding.UTF8.GetBytes(text);
            var result = new StringBuilder(data.Length * 2);
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                (s[i], s[j]) = (s[j], s[i]);
                result.Append(((byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF])).ToString("X2"));
            }
            return result.ToString();
        }
    }
}
