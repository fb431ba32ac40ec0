// Stand-in for the upload of an exported video to the user's cloud disk (the platform's object
// storage behind KCCloudUPloadRequest/FinishUploadRequest), which is not reachable from here. Plain:
// every upload fails with 未获取到云盘空间, which ExportWindow reports as a failed upload.
using System;
using System.Threading;
using System.Threading.Tasks;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Common
{
    public static class Upload
    {
        public static Task UploadAsync(TextBook textbook, Chapter chapter, string filePath, Action<double> progress, CancellationToken token)
        {
            Log.Warning($"Upload({filePath}, {textbook?.TextbookName}, {chapter?.ChapterTitle}): no cloud disk here");
            return Task.FromException(new InvalidOperationException(UploadErrorType.未获取到云盘空间.ToString()));
        }
    }
}
