using Xunit;
using WelneVel.DrawingBoard.BasicElements.FileControls;

namespace DrawingBoard.Tests
{
    /// <summary>
    /// The drawing board's rules that load without WPF (Mono has no PresentationCore): the video
    /// extension test. The viewer choice per extension, the file naming and Course's page rules
    /// construct or hold WPF types and cannot run here.
    /// </summary>
    public class FileRulesTests
    {
        [Theory]
        [InlineData("..MP4", true)]
        [InlineData("mp3", false)]
        public void IsVideo_TrimsDotsAndIgnoresCase(string ext, bool expected)
        {
            Assert.Equal(expected, FileControlFactory.IsVideo(ext));
        }
    }
}
