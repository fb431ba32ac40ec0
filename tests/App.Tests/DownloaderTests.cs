/*
 * Runs a Downloader against a loopback FakeServer and checks the results. Each test records every
 * StateChanged, ProgressChanged, Completed and Canceled event as a string in a shared list, then
 * polls that list until an expected entry turns up or ten seconds pass. Every test instance writes
 * under its own temporary folder, which Dispose deletes. The tests check the saved bytes, that no
 * ".part" file is left, the order of progress values and of events, and how success, a chunked
 * body of known size, cancellation and a server error each end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Data.Tests;
using WelneVel.Transports;
using Xunit;

namespace App.Tests
{
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// Bounds both WaitFor's polling and the cancel test's server handler, so a hung download
        /// fails the test instead of blocking it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own folder and no files
        /// are shared between tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "downloader-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// The fixed seed of 8 makes the content the same on every run, and the random bytes make a
        /// misplaced or dropped chunk show up in the byte comparison.
        /// </summary>
        private static byte[] Payload(int size)
        {
            var data = new byte[size];
            new Random(8).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Saves to folder/md5/a.png, and fileSize becomes the expected size on the DownloadInfo.
        /// The handlers lock the list because they run on the download thread while the test thread
        /// reads the list.
        /// </summary>
        private Downloader Start(string url, long fileSize, out string savePath, List<string> events)
        {
            savePath = Path.Combine(folder, "md5", "a.png");
            var info = new DownloadInfo();
            info.Create(url, "a.png", savePath, null, Guid.NewGuid().ToString(), null, null);
            info.FileSize = fileSize;
            var task = new Downloader(info);
            task.StateChanged += (t, s) => { lock (events) events.Add("state:" + s); };
            task.ProgressChanged += (t, p) => { lock (events) events.Add("progress:" + p); };
            task.Completed += t => { lock (events) events.Add("completed:" + t.State); };
            task.Canceled += t => { lock (events) events.Add("canceled"); };
            // Without a context the events come in order on the download thread (xunit's
            // context would post each one to the pool).
            var saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                task.Start();
            }
            finally
            {
                // Puts xunit's context back, so only the Start call runs without it.
                SynchronizationContext.SetSynchronizationContext(saved);
            }
            return task;
        }

        /// <summary>
        /// Checks the list under the same lock the handlers use, every 20 ms. Once Timeout has
        /// passed it fails and prints the events seen so far.
        /// </summary>
        private static void WaitFor(List<string> events, string entry)
        {
            var end = DateTime.UtcNow + Timeout;
            while (true)
            {
                lock (events)
                    if (events.Contains(entry))
                        return;
                Assert.True(DateTime.UtcNow < end, "no " + entry + " in " + string.Join(",", events));
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The expected size is 0, but the server sets Content-Length and writes 300000 bytes as
        /// six flushed 50000-byte pieces, so progress is reported more than once before it reaches
        /// 100.
        /// </summary>
        [Fact]
        public void Download_saves_the_file_with_progress_to_100_and_completes()
        {
            var data = Payload(300000);
            using (var server = new FakeServer(async c =>
            {
                c.Response.ContentLength64 = data.Length;
                for (int i = 0; i < data.Length; i += 50000)
                {
                    await c.Response.OutputStream.WriteAsync(data, i, Math.Min(50000, data.Length - i));
                    await c.Response.OutputStream.FlushAsync();
                }
            }))
            {
                var events = new List<string>();
                var task = Start(server.Url + "/res/a.png", 0, out var path, events);
                WaitFor(events, "completed:Completed");

                Assert.Equal(TaskState.Completed, task.State);
                Assert.Equal(data, File.ReadAllBytes(path));
                Assert.False(File.Exists(path + ".part"));
                // Substring(9) removes the 9-character "progress:" prefix, so "progress:50" gives
                // 50.
                var progress = events.Where(e => e.StartsWith("progress:")).Select(e => double.Parse(e.Substring(9))).ToList();
                Assert.True(progress.Count > 1);
                // The list equals its own sorted copy only if progress never goes down.
                Assert.Equal(progress.OrderBy(p => p), progress);
                Assert.Equal(100, progress.Last());
                Assert.Equal(new[] { "state:Downloading", "state:Completed", "completed:Completed" }, events.Where(e => !e.StartsWith("progress:")));
            }
        }

        /// <summary>
        /// The body is chunked, with no Content-Length, so only the expected size of 200000 passed
        /// to Start can set the percentage.
        /// </summary>
        [Fact]
        public void Without_a_length_the_expected_file_size_drives_progress()
        {
            var data = Payload(200000);
            using (var server = new FakeServer(async c =>
            {
                c.Response.SendChunked = true;
                // The first flushed half and the 200 ms pause let the downloader report 100000 /
                // 200000 = 50 before the rest arrives.
                await c.Response.OutputStream.WriteAsync(data, 0, 100000);
                await c.Response.OutputStream.FlushAsync();
                await Task.Delay(200);
                await c.Response.OutputStream.WriteAsync(data, 100000, 100000);
            }))
            {
                var events = new List<string>();
                Start(server.Url + "/a.png", data.Length, out var path, events);
                WaitFor(events, "completed:Completed");

                Assert.Contains("progress:50", events);
                Assert.Equal(data, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void Cancel_stops_the_download_and_leaves_no_file()
        {
            var release = new ManualResetEventSlim();
            // The server declares 200000 bytes, sends only 100000 and then holds the response open
            // until release is set, so the download is stuck halfway.
            using (var server = new FakeServer(async c =>
            {
                c.Response.ContentLength64 = 200000;
                await c.Response.OutputStream.WriteAsync(new byte[100000], 0, 100000);
                await c.Response.OutputStream.FlushAsync();
                release.Wait(Timeout);
            }))
            {
                var events = new List<string>();
                var task = Start(server.Url + "/a.png", 0, out var path, events);
                // Waiting for progress 50 ensures the cancel lands mid-stream, after the file has
                // been started.
                WaitFor(events, "progress:50");
                task.Cancel();
                // The second Cancel checks that cancelling twice still raises Canceled only once,
                // as the assertion below requires.
                task.Cancel();
                release.Set();
                // After release frees the server handler, this pause gives the download thread
                // time to finish before the state and files are checked.
                Thread.Sleep(300);

                Assert.Equal(TaskState.Canceled, task.State);
                Assert.Equal(1, events.Count(e => e == "canceled"));
                Assert.DoesNotContain(events, e => e.StartsWith("completed:"));
                Assert.False(File.Exists(path));
                Assert.False(File.Exists(path + ".part"));
            }
        }

        [Fact]
        public void A_server_error_fails_the_task_and_reports_it_to_every_listener()
        {
            // No handler is given for "/missing.png", and the test expects this request to end the
            // task as Failed.
            using (var server = new FakeServer())
            {
                var events = new List<string>();
                var task = Start(server.Url + "/missing.png", 0, out var path, events);
                WaitFor(events, "completed:Failed");

                Assert.Equal(TaskState.Failed, task.State);
                // The whole sequence is fixed, including that Failed comes before a final progress
                // of 0 and then the Completed event.
                Assert.Equal(new[] { "state:Downloading", "state:Failed", "progress:0", "completed:Failed" }, events);
                // Passes if the md5 folder was never made or holds no files at all.
                Assert.False(Directory.Exists(Path.GetDirectoryName(path)) && Directory.GetFiles(Path.GetDirectoryName(path)).Any());
                // Cancelling a task that has already failed leaves it in the Failed state.
                task.Cancel();
                Assert.Equal(TaskState.Failed, task.State);
            }
        }
    }
}
