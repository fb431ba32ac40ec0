using WelneVel.App.Modules.Edit.Extensions;
using Xunit;

namespace App.Tests
{
    public class VideoModelExtensionTests
    {
        [Theory]
        [InlineData(250, 100, 300)]
        [InlineData(250, 1000, 1000)]
        [InlineData(1250, 1000, 2000)]
        public void GetDivisibleIntRoundsUpToTheDivisor(int src, int divisor, int expected)
        {
            Assert.Equal(expected, src.GetDivisibleInt(divisor));
        }

        [Fact]
        public void GetDivisibleIntDefaultsToHundreds()
        {
            Assert.Equal(300, 250.GetDivisibleInt());
        }

        [Theory]
        [InlineData(100, 178)]
        [InlineData(720, 1280)]
        [InlineData(1080, 1920)]
        public void Get16v9WidthIsEven(int height, int expected)
        {
            Assert.Equal(expected, height.Get16v9Width());
        }

        [Theory]
        [InlineData("song.mp3", true, false)]
        [InlineData("clip.avi", false, true)]
        [InlineData("clip.mp4", false, true)]
        [InlineData("noext", false, false)]
        public void AudioAndVideoAreToldByExtension(string fileName, bool isAudio, bool isVideo)
        {
            Assert.Equal(isAudio, fileName.IsAudio());
            Assert.Equal(isVideo, fileName.IsVideo());
        }
    }
}
