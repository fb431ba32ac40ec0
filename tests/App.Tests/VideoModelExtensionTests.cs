/*
 * Checks the edit module's extensions that round an int up to a multiple, give an even 16:9 width
 * for a height, and tell audio from video file names by extension whatever the case.
 */
using WelneVel.App.Modules.Edit.Extensions;
using Xunit;

namespace App.Tests
{
    public class VideoModelExtensionTests
    {
        [Fact]
        public void GetDivisibleIntRoundsUpToTheDivisor()
        {
            // 250 lies between the multiples 200 and 300, and 300 is expected, so the rounding
            // goes up rather than to the nearest multiple.
            Assert.Equal(300, 250.GetDivisibleInt(100));
        }

        [Theory]
        [InlineData(100, 178)]
        [InlineData(720, 1280)]
        public void Get16v9WidthIsEven(int height, int expected)
        {
            // 100 * 16 / 9 is about 177.8 and 178 is expected, an even width; 720 gives exactly
            // 1280.
            Assert.Equal(expected, height.Get16v9Width());
        }

        [Theory]
        [InlineData("song.mp3", true, false)]
        [InlineData("clip.avi", false, true)]
        [InlineData("noext", false, false)]
        [InlineData("SONG.MP3", true, false)]
        [InlineData("CLIP.AVI", false, true)]
        [InlineData("part.mp", false, false)]
        public void AudioAndVideoAreToldByExtension(string fileName, bool isAudio, bool isVideo)
        {
            Assert.Equal(isAudio, fileName.IsAudio());
            // "part.mp" shows that a prefix of a known extension does not match, and "noext"
            // counts as neither.
            Assert.Equal(isVideo, fileName.IsVideo());
        }
    }
}
