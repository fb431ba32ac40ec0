using System.Threading.Tasks;
using Data.Tests;
using WelneVel.App.Modules.User;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Start-up (App.SetBaseUrlsAsync): the configuration fetched from the teacher-assistant service
    /// carries the service domains that App's PREFIX_* addresses read.
    /// </summary>
    [Collection("part1")]
    public class StartupTests
    {
        [Fact]
        public async Task ConfigLoadingSetsTheServiceDomains()
        {
            using (var server = new FakeServer())
            {
                HttpFunctions.ServerDomain = server.Url;
                server.Routes["/teacher-assistant/api/helpCenter/getHelp1"] =
                    "{\"result\":\"000000\",\"urlDomain\":{\"wkt_digit_domain\":\"" + server.Url + "/vike\",\"edu_brain_res-course\":\"" + server.Url + "/kc\"}}";

                var config = await HttpFunctions.GetConfigAsync();

                Assert.Equal(server.Url + "/vike", config.UrlDomain.WktDigitDomain);
                Assert.Equal(server.Url + "/kc", config.UrlDomain.EduBrainResCourse);
            }
        }
    }
}
