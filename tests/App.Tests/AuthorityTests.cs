using System.Threading.Tasks;
using Data.Tests;
using WelneVel.App.Modules.Main;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The pen licence check against a licence-server stand-in that always refuses.
    /// </summary>
    [Collection("part1")]
    public class AuthorityTests
    {
        [Fact]
        public void AnUnlicensedPenIsRefused()
        {
            using (var server = new FakeServer())
            {
                server.Routes["/welnevel/api/digitalPenLicence/snValidate"] = "{\"result\":\"000003\"}";
                server.Routes["/welnevel/api/digitalPenLicence/bind"] = "{\"result\":\"000023\"}";
                var authority = Authority.Instance;
                SetUrls(authority, server.Url);

                Assert.Null(authority.GetFromRemote("PEN-0001").DigitalPenSN);
                Assert.Equal("000023", authority.Bind("PEN-0001", "ty-AAAA-BBBB-CCCC"));
                Assert.False(Authority.IsActived);
            }
        }

        [Fact]
        public void AnUnreachableLicenceServerGivesNoLicence()
        {
            string url;
            using (var server = new FakeServer()) url = server.Url;
            SetUrls(Authority.Instance, url);

            Assert.Null(Authority.Instance.GetFromRemote("PEN-0002"));
            Assert.Equal("-1", Authority.Instance.Bind("PEN-0002", "ty-AAAA-BBBB-CCCC"));
            Assert.False(Authority.IsActived);
        }

        /// <summary>
        /// Authority takes its addresses from App.PREFIX_VIKE once, in its constructor; the test
        /// stand-in of App has no server yet then, so the addresses are set again here.
        /// </summary>
        private static void SetUrls(Authority authority, string prefix)
        {
            var type = typeof(Authority);
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            type.GetField("SNValidateUrl", flags).SetValue(authority, prefix + "/welnevel/api/digitalPenLicence/snValidate");
            type.GetField("BindUrl", flags).SetValue(authority, prefix + "/welnevel/api/digitalPenLicence/bind");
        }
    }
}
