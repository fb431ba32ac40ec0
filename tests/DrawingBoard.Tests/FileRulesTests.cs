using System.Collections.Generic;
using Xunit;
using WelneVel.DrawingBoard.BasicElements.FileControls;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Model.FileControls;

namespace DrawingBoard.Tests
{
    /// <summary>
    /// The drawing board's rules that load without WPF (Mono has no PresentationCore): the video
    /// extension test, the item kinds the whiteboard reads under a second name, and the file
    /// model's download and bottom-bar state. The viewer choice per extension, the file naming
    /// and Course's page rules construct or hold WPF types and cannot run here.
    /// </summary>
    public class FileRulesTests
    {
        [Theory]
        [InlineData("mp4", true)]
        [InlineData("..MP4", true)]
        [InlineData("mp3", false)]
        [InlineData("mp4x", false)]
        public void IsVideo_TrimsDotsAndIgnoresCase(string ext, bool expected)
        {
            Assert.Equal(expected, FileControlFactory.IsVideo(ext));
        }

        [Fact]
        public void KindsReadUnderSecondName_AreTheFactorysKinds()
        {
            // The animation list adds each kind once: it would throw if a second name were a
            // kind of its own that it also listed, and the second names find the factory's labels.
            var names = new AnimationName().AnimationNameCache;
            Assert.Equal("视频文件", names[DesignerItemType.Video]);
            Assert.Equal("音频文件", names[DesignerItemType.Songs]);
            Assert.Equal("家校帮上传资源", names[DesignerItemType.Board_Terminal]);
            Assert.Equal("家校帮上传资源", names[DesignerItemType.JXBFile]);
            Assert.Equal("家校帮上传资源", names[DesignerItemType.FileShow]);
            Assert.Equal("网址链接", names[DesignerItemType.HyperLink]);
        }

        [Fact]
        public void Progress_MarksDownloadingOnlyBetweenStartAndEnd()
        {
            var model = new FileModel();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.False(model.IsDownloading);

            model.ProgressPercentage = 25;
            Assert.True(model.IsDownloading);
            Assert.Contains("IsDownloading", changed);

            model.ProgressPercentage = 100;
            Assert.False(model.IsDownloading);
        }

        [Fact]
        public void Index_ShowsBottomBarOnlyWhenNotEmpty()
        {
            var model = new FileModel();
            model.Index = "2";
            Assert.True(model.IsShowBottom);
            model.Index = "";
            Assert.False(model.IsShowBottom);
            model.Index = null;
            Assert.False(model.IsShowBottom);
        }
    }
}
