/*
 * Runs one HTTP download off the calling thread and reports it through INetTask events. Start
 * records the caller's SynchronizationContext and runs Run on the thread pool. Cancel and End both
 * change State under a lock on the token source, so whichever moves it out of Downloading first
 * wins and the other does nothing. Run streams into the .part file, reports whole-percent
 * progress, then renames the file.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WelneVel.Transports
{
    /// <summary>
    /// Downloads DownloadInfo.Url over HTTP into DownloadInfo.SaveFilePath. The bytes go to a
    /// ".part" file beside it, which is renamed once complete and deleted on failure or cancel, so
    /// SaveFilePath exists only for a whole download.
    /// </summary>
    public class Downloader : INetTask
    {
        private readonly DownloadInfo info;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        /// <summary>
        /// Captured in Start; Raise posts every event to it.
        /// </summary>
        private SynchronizationContext context;

        public Downloader(DownloadInfo info)
        {
            this.info = info;
        }

        public TaskState State { get; private set; }

        public double Progress { get; private set; }

        public object Tag { get { return info.Tag; } }

        public object TaskInfo { get { return info; } }

        public event Action<INetTask, TaskState> StateChanged;

        public event Action<INetTask, double> ProgressChanged;

        public event Action<INetTask> Completed;

        public event Action<INetTask> Canceled;

        public void Start()
        {
            // A second Start, or one after Cancel, does nothing.
            if (State != TaskState.Waiting)
                return;
            context = SynchronizationContext.Current;
            State = TaskState.Downloading;
            Raise(() => StateChanged?.Invoke(this, TaskState.Downloading));
            Task.Run(() => Run());
        }

        /// <summary>
        /// Stops a waiting or running download; a task that has ended stays as it is.
        /// </summary>
        public void Cancel()
        {
            // The lock makes the check and the change one step against End on the worker thread.
            lock (cancel)
            {
                if (State != TaskState.Waiting && State != TaskState.Downloading)
                    return;
                State = TaskState.Canceled;
            }
            // Fires the registration that aborts the request and cancels the pending read or
            // write, so Run ends in its catch.
            cancel.Cancel();
            Raise(() => StateChanged?.Invoke(this, TaskState.Canceled));
            Raise(() => Canceled?.Invoke(this));
        }

        private async Task Run()
        {
            var partPath = info.SaveFilePath + ".part";
            try
            {
                // GetFullPath keeps a bare file name from giving an empty folder, which
                // CreateDirectory would reject.
                var folder = Path.GetDirectoryName(Path.GetFullPath(info.SaveFilePath));
                Directory.CreateDirectory(folder);
                var request = (HttpWebRequest)WebRequest.Create(info.Url);
                if (!string.IsNullOrEmpty(info.Referer))
                    request.Referer = info.Referer;
                if (info.UserName != null)
                    request.Credentials = new NetworkCredential(info.UserName, info.Password);
                using (cancel.Token.Register(request.Abort))
                using (var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                using (var body = response.GetResponseStream())
                {
                    // ContentLength is -1 when the server sends none; if FileSize is also 0, only
                    // the final 100 is reported.
                    long total = response.ContentLength > 0 ? response.ContentLength : info.FileSize;
                    using (var file = File.Create(partPath))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await body.ReadAsync(buffer, 0, buffer.Length, cancel.Token).ConfigureAwait(false)) > 0)
                        {
                            await file.WriteAsync(buffer, 0, read, cancel.Token).ConfigureAwait(false);
                            done += read;
                            if (total > 0)
                                ReportProgress(Math.Min(100.0, done * 100.0 / total));
                        }
                    }
                }
                // A cancel that arrives after the last read still ends here, before the rename.
                cancel.Token.ThrowIfCancellationRequested();
                // File.Move throws when the target exists, so an older file is removed first.
                if (File.Exists(info.SaveFilePath))
                    File.Delete(info.SaveFilePath);
                File.Move(partPath, info.SaveFilePath);
                ReportProgress(100);
                End(TaskState.Completed);
            }
            catch (Exception ex)
            {
                TryDelete(partPath);
                // A canceled task already raised its events in Cancel, so only other failures are
                // logged and ended as Failed.
                if (!cancel.IsCancellationRequested)
                {
                    WelneVel.CommonUtils.Logger.Log.Error("下载失败 " + info.Url, ex);
                    End(TaskState.Failed);
                }
            }
        }

        /// <summary>
        /// For example, from 41.2, a value of 41.9 is skipped and 42.0 is reported; 100 is always
        /// reported unless Progress is already 100.
        /// </summary>
        private void ReportProgress(double value)
        {
            // Reported in whole percents, so a large file does not flood the handlers.
            if (value == Progress || value < 100 && Math.Floor(value) == Math.Floor(Progress))
                return;
            Progress = value;
            Raise(() => ProgressChanged?.Invoke(this, value));
        }

        /// <summary>
        /// Failed is also reported through ProgressChanged, where a progress-only listener sees it.
        /// </summary>
        private void End(TaskState state)
        {
            lock (cancel)
            {
                // Guards against a Cancel that has already set Canceled; End then raises nothing.
                if (State != TaskState.Downloading)
                    return;
                State = state;
            }
            Raise(() => StateChanged?.Invoke(this, state));
            if (state == TaskState.Failed)
                Raise(() => ProgressChanged?.Invoke(this, Progress));
            // Raised for Failed as well as for Completed.
            Raise(() => Completed?.Invoke(this));
        }

        private void Raise(Action action)
        {
            // Post queues handlers asynchronously on the UI thread when Start ran there; with no
            // context, they run on the worker thread.
            if (context != null)
                context.Post(_ => action(), null);
            else
                action();
        }

        private static void TryDelete(string path)
        {
            // Only IOException, such as a file still in use, is swallowed, and a .part that can't
            // be removed is left behind.
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (IOException)
            {
            }
        }
    }
}
