using System.IO;
using LiteDB;
using WelneVel.App.Common;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// LiteDBW's configuration rows on LiteDB 5.
    /// </summary>
    [Collection("app static state")]
    public class ConfigStoreTests
    {
        [Fact]
        public void ConfigValuesAreSavedReplacedAndReadBack()
        {
            var path = Path.Combine(Path.GetTempPath(), "config-store-" + System.Guid.NewGuid().ToString("N") + ".db");
            // InitAsync opens the machine-wide data file and reports failures in a WPF window, so
            // the test hands LiteDBW a repository on a temporary file opened the same way.
            using (var db = new LiteRepository($"Filename={path};Upgrade=true"))
            {
                typeof(LiteDBW).GetProperty(nameof(LiteDBW.DB)).SetValue(null, db);

                Assert.Null(LiteDBW.GetConfig("StorageFolder"));
                LiteDBW.SaveConfig("StorageFolder", "/data");
                LiteDBW.SaveConfig("IsForceLogin", "1");
                LiteDBW.SaveConfig("StorageFolder", "/data2");

                Assert.Equal("/data2", LiteDBW.GetConfig("StorageFolder"));
                Assert.Equal("1", LiteDBW.GetConfig("IsForceLogin"));
                Assert.Equal(2, db.Database.GetCollection("Config").Count());
            }
            using (var db = new LiteRepository($"Filename={path}"))
            {
                typeof(LiteDBW).GetProperty(nameof(LiteDBW.DB)).SetValue(null, db);
                Assert.Equal("/data2", LiteDBW.GetConfig("StorageFolder"));
            }
            File.Delete(path);
        }
    }
}
