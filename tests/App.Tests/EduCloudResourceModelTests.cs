using Newtonsoft.Json;
using WelneVel.App.Tools.Controls.Resource;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The edu-cloud list shows, and the insert saves under, TitleExt: the title with the file
    /// extension unless the product name already ends with it.
    /// </summary>
    public class EduCloudResourceModelTests
    {
        [Fact]
        public void A_resource_listed_without_a_product_name_gets_its_extension()
        {
            var resource = JsonConvert.DeserializeObject<EduCloudResourceModel>("{\"title\":\"课件1\",\"fileExt\":\"ppt\"}");

            Assert.Equal("课件1.ppt", resource.TitleExt);
        }
    }
}
