/*
 * Checks the user's cloud disk space, hashes the file, then puts it into the object store with
 * fresh credentials and registers it twice: first to finish the upload, then as a resource under
 * the textbook and chapter. Each step awaits the one before it. The finish reply supplies the file
 * id and URLs that the last request needs, and the token is passed to every step.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User.Model.Cos;

namespace WelneVel.App.Common
{
    /// <summary>
    /// Uploads an exported video to the signed-in user's cloud disk (COS object store) and
    /// registers it under the chosen textbook and chapter. Refusals go out as the UploadErrorType
    /// name in the exception message, which ExportWindow compares.
    /// </summary>
    public static class Upload
    {
        public static async Task UploadAsync(TextBook textbook, Chapter chapter, string filePath, Action<double> progress, CancellationToken token)
        {
            var user = UserService.Instance.CurrentUser;
            // No user, no disk or zero capacity stops the upload before any file or network work.
            if (user == null || !user.HasNetDisk || user.CloudDiskCapacity <= 0)
                throw new InvalidOperationException(UploadErrorType.未获取到云盘空间.ToString());
            var length = new FileInfo(filePath).Length;
            // A file exactly as large as the free space passes: capacity 1000 and used 950 leave
            // 50, so a length of 60 is refused and 50 passes.
            if (length > user.CloudDiskCapacity - user.CloudDiskUsedAmount)
                throw new InvalidOperationException(UploadErrorType.云盘剩余空间不足.ToString());

            // The MD5 is 32 uppercase hex digits, because BitConverter joins the bytes as
            // "AB-CD-..." and the dashes are removed. The file is read once here and again for the
            // upload.
            string md5;
            using (var stream = File.OpenRead(filePath))
            using (var hash = MD5.Create())
                md5 = BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", "");
            var fileName = Path.GetFileName(filePath);
            // The object key is the user id, the local date as yyyyMMdd and a hyphen-free GUID
            // with the file's extension, so the same file uploaded twice gets two keys.
            var objectPath = $"resource-tmp/{user.UserId}/{DateTime.Now:yyyyMMdd}/{Guid.NewGuid():N}{Path.GetExtension(filePath)}";
            var query = new UserQuery(user.UserId, user.SessionId, user.PlatformCode, user.LoginPlatform?.LoginPlatformCode);

            // Credentials are fetched just before the PUT, and the file stream is closed once the
            // PUT finishes or fails.
            var sts = await HttpFunctions.GetCosStsAsync(user, token);
            using (var stream = File.OpenRead(filePath))
                await HttpFunctions.PutCosFileAsync(objectPath, new ProgressContent(stream, progress, token), sts, token);

            // The reply's Fid, FileLength, PreviewUrl and DownloadUrl feed the resource record
            // below.
            var finish = await HttpFunctions.FinishUploadCosAsync(new FinishUploadCosRequest
            {
                FilePath = objectPath,
                FileName = fileName,
                FileMd5 = md5,
                UserId = user.UserId,
                FileLength = (int)length,
                PlatformCode = user.PlatformCode,
                SourceType = "1", // 自有资源库
                Src = query.Src,
                Version = query.Version,
                SoftType = query.Src,
            }, token);

            // The size is in MB to two decimals: 10,000,000 bytes gives 9.5367 and so "9.54MB".
            // The final flag is true only when the textbook's Id is "-1", and ResDownloadUrl
            // points at the object just written.
            await HttpFunctions.AddCosResourceAsync(user, new KCCosUploadRequest
            {
                Title = fileName,
                FileSize = $"{Math.Round(length / 1024.0 / 1024, 2)}MB",
                FileLength = finish.FileLength,
                FId = finish.Fid,
                PreviewUrl = HttpFunctions.CosPreviewUrl(finish.PreviewUrl),
                DownloadUrl = finish.DownloadUrl,
                FileExt = Path.GetExtension(filePath).TrimStart('.'),
                ClassfiitonTypeId = "jl25", // 微课, as the resource browser's type filter names it
                Md5 = md5,
                CourseChapterId = chapter.ChapterId,
                CourseChapterName = chapter.ChapterTitle,
                SubjectId = textbook.SubjectId,
                SubjectName = textbook.SubjectName,
                TextbookId = textbook.TextbookId,
                TextbookName = textbook.TextbookName,
                UserSessionId = user.SessionId,
                UserId = user.UserId,
                UserName = user.TrueName,
                AreaId = user.Areacode,
                OrgName = user.Organame,
                Account = user.UserName,
                OrgId = user.Orgaid,
                LoginPlatformCode = query.LoginPlatformCode,
                PlatformCode = user.PlatformCode,
                SourceFrom = 1,
                ResDownloadUrl = HttpFunctions.CosFileUrl(objectPath),
                Src = query.Src,
                Version = query.Version,
                SoftType = query.Src,
            }, textbook.Id == "-1", token);
        }

        /// <summary>
        /// The file's bytes, reporting the share sent (0–1, as the upload bar expects) and stopping on cancellation.
        /// </summary>
        private sealed class ProgressContent : StreamContent
        {
            private readonly Stream stream;
            private readonly Action<double> progress;
            private readonly CancellationToken token;

            public ProgressContent(Stream stream, Action<double> progress, CancellationToken token) : base(stream)
            {
                this.stream = stream;
                this.progress = progress;
                this.token = token;
            }

            /// <summary>
            /// Copies in 81,920-byte blocks, checking the token on every read and write, and
            /// reports sent/length after each block. An 819,200-byte file reports 0.1, 0.2, … up to
            /// 1.0, and an empty file reports nothing.
            /// </summary>
            protected override async Task SerializeToStreamAsync(Stream target, TransportContext context)
            {
                var buffer = new byte[81920];
                long sent = 0;
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read, token);
                    sent += read;
                    progress?.Invoke((double)sent / stream.Length);
                }
            }

            /// <summary>
            /// Giving the length up front lets HttpClient send a Content-Length header instead of
            /// chunked encoding, and the same length is the divisor for the progress above.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = stream.Length;
                return true;
            }
        }
    }
}
