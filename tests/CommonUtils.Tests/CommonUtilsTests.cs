/*
 * Checks several helpers from CommonUtils: logging to a file, encrypted serialization,
 * length-prefixed stream fields, DatEx sections saved to and reloaded from a file, and
 * TirManager's list. Log and DatEx use static state, so each test uses a fresh GUID marker or temp
 * file to avoid clashing with earlier runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IntelligentDesktop.Ipc;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using WelneVel.CommonUtils.ManageFileFolder;
using WelneVel.CommonUtils.Security;
using Xunit;

namespace CommonUtils.Tests
{
    public class CommonUtilsTests
    {
        [Fact]
        public void Log_WritesToItsFile()
        {
            var marker = Guid.NewGuid().ToString("N");
            Log.Warning(marker);

            // FileShare.ReadWrite lets this read succeed even while the logger still has the file
            // open for writing.
            using (var stream = new FileStream(Log.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                // The marker is expected directly after the "[ WARN]" level tag.
                Assert.Contains("[ WARN]" + marker, reader.ReadToEnd());
            }
        }

        [Fact]
        public void SerializeObjectAsync_RoundTripsThroughEncryptedBytes()
        {
            var users = new List<string> { "张三", "li" };
            var bytes = users.SerializeObjectAsync(null);

            // The UTF-8 view must not contain "li", so the output is not plain text, and it must
            // still deserialize to an equal list.
            Assert.DoesNotContain("li", Encoding.UTF8.GetString(bytes));
            Assert.Equal(users, bytes.DeserializeObjectAsync<List<string>>());
        }

        [Fact]
        public void StreamFields_RoundTripAndKeepNullApartFromEmpty()
        {
            var ms = new MemoryStream();
            ms.WriteString1("id");
            ms.WriteString2("命令");
            // Null and an empty array are written as distinct fields.
            ms.WriteBytes4(null);
            ms.WriteBytes4(new byte[0]);
            ms.Position = 0;

            Assert.Equal("id", ms.ReadString1());
            Assert.Equal("命令", ms.ReadString2());
            Assert.Null(ms.ReadBytes4());
            Assert.Empty(ms.ReadBytes4());
            // Reading past the last field throws instead of returning null.
            Assert.Throws<EndOfStreamException>(() => ms.ReadBytes4());
        }

        [Fact]
        public void DatEx_ReloadsSavedSectionWithItsTypes()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
            DatEx.SetData("test", "888888", new List<int> { 1, 2 });
            DatEx.SaveDataInfo1("test", file);
            // Setting the value to null before loading means a passing assert can only come from
            // the file.
            DatEx.SetData("test", "888888", null);

            DatEx.LoadDataInfo("test", file);
            File.Delete(file);

            Assert.True(DatEx.IsExist("test", "888888"));
            Assert.Equal(new List<int> { 1, 2 }, DatEx.GetData("test", "888888") as List<int>);
            // A key that was never set returns null.
            Assert.Null(DatEx.GetData("test", "other"));
        }

        [Fact]
        public void TirManager_ListsUnsupportedTypesAndFallsBackForUnknownNames()
        {
            var manager = new TirManager();
            // The names are passed as one "|"-separated string.
            manager.CreateTir("单选题|多选题");

            Assert.DoesNotContain("t0", manager.TirIds);
            Assert.DoesNotContain("t1", manager.TirIds);
            // After the call, t0 and t1 are absent and 29 ids remain.
            Assert.Equal(29, manager.TirIds.Count);
            Assert.Equal("t20", manager.GetTirByName("jigsaw").TirId);
            // An unknown name yields an item of category Other, not null.
            Assert.Equal(TirCategory.Other, manager.GetTirByName("nothing").TirCategory);
        }
    }
}
