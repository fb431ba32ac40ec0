using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;

namespace WelneVel.App.Common
{
    /// <summary>
    /// Timeline thumbnails of the editor's video clips: one frame per UnitWidth-pixel tile, taken
    /// into LocalVideoFolder/thumbs once and loaded into the clip's ImageList.
    /// </summary>
    public class ImageCacheManager
    {
        public static ImageCacheManager Instance { get; } = new ImageCacheManager();

        private ImageCacheManager() { }

        public bool IsFetching { get; private set; }

        /// <summary>
        /// Fetches the tiles of every video clip that lie in the timeline span start..start+duration (ms).
        /// </summary>
        public async Task FetchImageAsync(EditorModel editorModel, int start, int duration)
        {
            if (editorModel == null)
            {
                return;
            }
            IsFetching = true;
            try
            {
                var folder = editorModel.LocalVideoFolder.PathCombine("thumbs").CreateFolderIfNotExist();
                foreach (var clip in editorModel.CutVideoList.ToList())
                {
                    // Tile length in timeline ms: UnitWidth px at 160 px per TimeUnit seconds.
                    var tileMs = clip.UnitWidth * clip.TimeUnit * 1000 / 160;
                    if (tileMs <= 0)
                    {
                        continue;
                    }
                    var videoPath = editorModel.LocalVideoFolder.PathCombine(clip.FileName);
                    for (var k = 0; clip.StartPosition + k * tileMs < clip.StartPosition + clip.AxisDuration; k++)
                    {
                        var tileStart = clip.StartPosition + k * tileMs;
                        if (tileStart + tileMs < start || tileStart > start + duration)
                        {
                            continue;
                        }
                        var atVideoTime = (int)(clip.OriginStartPosition + k * tileMs / clip.SpeedRatio);
                        if (clip.ImageList.Any(i => i.AtVideoTime == atVideoTime))
                        {
                            continue;
                        }
                        var thumbPath = folder.PathCombine($"{Path.GetFileNameWithoutExtension(clip.FileName)}_{atVideoTime}.jpg");
                        if (!File.Exists(thumbPath))
                        {
                            var width = clip.UnitWidth;
                            await Task.Run(() => ImageHelper.GenThumbnailPath(videoPath, thumbPath, atVideoTime, width, 40));
                        }
                        if (!File.Exists(thumbPath))
                        {
                            continue;
                        }
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        bitmap.UriSource = new Uri(thumbPath, UriKind.Absolute);
                        bitmap.EndInit();
                        bitmap.Freeze();
                        clip.ImageList.Add(new VideoImageModel
                        {
                            FileName = clip.FileName,
                            AtVideoTime = atVideoTime,
                            BitmapImage = bitmap,
                            ElementStartPosition = k * clip.UnitWidth,
                            TimeUnit = clip.TimeUnit,
                        });
                    }
                }
            }
            finally
            {
                IsFetching = false;
            }
        }
    }
}
