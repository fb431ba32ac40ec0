/*
 * Runs form_main's private methods through reflection on an instance made by FormatterServices,
 * with m_confn pointed into a temporary folder that each test has to itself. InitSettings reads
 * that config file and may change the process's current directory, so Dispose puts it back before
 * deleting the folder.
 */
namespace CourseCodec.Tests
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using CefSharp_course_codec;
    using Xunit;

    // The non-UI rules of form_main, reached on a form whose constructor is not run (it opens windows and
    // the browser): the config file read at start, the record data that Stop-and-save writes and the
    // publish step reads back, and the times handed to ffmpeg.
    public class FormMainRulesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "CourseCodec.Tests." + Guid.NewGuid().ToString("N"));
        private readonly string cwd = Environment.CurrentDirectory;
        private readonly form_main form;

        public FormMainRulesTests()
        {
            Directory.CreateDirectory(dir);
            // No constructor runs, so every field stays at its default until a test or the called
            // method sets it.
            form = (form_main)FormatterServices.GetUninitializedObject(typeof(form_main));
            // Stops the finalizer from later running on an object whose constructor never ran.
            GC.SuppressFinalize(form);
            form.m_confn = Path.Combine(dir, "config.ini");
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = cwd;
            Directory.Delete(dir, true);
        }

        private object Call(string name, params object[] args)
        {
            // Only non-public instance methods are found. An exception thrown inside the method
            // reaches the test wrapped in TargetInvocationException.
            return typeof(form_main).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        [Fact]
        public void Start_reads_account_workdir_and_bitrate_from_the_config_file()
        {
            string work = Path.Combine(dir, "work") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(work);
            File.WriteAllLines(form.m_confn, new[] { "username=t@example.com", "paypdulg=9AON1787VKK7A2O70ATW8739L7Z2XX94", "workdir=" + work, "bitrate=64k" });

            Call("InitSettings");

            Assert.Equal("t@example.com", form.username);
            Assert.Equal("5EF50BDFAEBA5BE9DABDC9804099A663", form.password_md5);
            Assert.Equal(work, form.m_workdir);
            // The workdir value keeps its trailing separator, while the current directory becomes
            // the full path without it.
            Assert.Equal(Path.GetFullPath(work).TrimEnd(Path.DirectorySeparatorChar), Environment.CurrentDirectory);
            Assert.Equal("64k", form.audio_bitrate);
        }

        [Fact]
        public void Start_skips_a_config_line_without_a_value_and_a_work_folder_that_is_gone()
        {
            // Preset so the test can see that a workdir naming a missing folder leaves this value
            // unchanged.
            form.m_workdir = dir + Path.DirectorySeparatorChar;
            // "bitrate" has no '=' and is skipped without stopping the lines after it.
            File.WriteAllLines(form.m_confn, new[] { "bitrate", "workdir=" + Path.Combine(dir, "gone"), "username=t@example.com" });

            Call("InitSettings");

            Assert.Equal("t@example.com", form.username);
            Assert.Equal(dir + Path.DirectorySeparatorChar, form.m_workdir);
        }

        [Fact]
        public void A_bitrate_outside_the_four_choices_falls_back_to_32k()
        {
            File.WriteAllLines(form.m_confn, new[] { "bitrate=96k" });

            Call("InitSettings");

            Assert.Equal("32k", form.audio_bitrate);
            // Keys missing from the file leave the account as empty strings, not null.
            Assert.Equal("", form.username);
        }

        [Fact]
        public void Without_a_config_file_the_account_is_empty_and_the_file_is_created()
        {
            Call("InitSettings");

            Assert.True(File.Exists(form.m_confn));
            Assert.Equal("", form.username);
            Assert.Equal("", form.password_md5);
        }

        [Fact]
        public void Stop_and_save_drops_mouse_moves_closer_than_15_ms()
        {
            // dm_1010 is 5 ms after dm_1005 and is dropped. dm_1030 is 20 ms after dm_1010 and 25
            // ms after the kept move, so it stays.
            string saved = (string)Call("HandleRecData", "s_1000;g_1000_1;dm_1005_10_20;dm_1010_11_21;dm_1030_12_22;e_2000");

            Assert.Equal("s_1000;g_1000_1;dm_1005_10_20;dm_1030_12_22;e_2000", saved);
        }

        [Fact]
        public void Stop_and_save_turns_a_redone_page_into_a_cancel_from_the_page_start()
        {
            // The redo at 1040 removes what followed the page start g_1000_1, namely the move and
            // c_1030_2. In its place goes cancel_1000_1040, spanning from the page start time to
            // the redo time.
            string saved = (string)Call("HandleRecData", "s_1000;g_1000_1;dm_1020_10_20;c_1030_2;re_1040;g_1050_1;e_2000");

            Assert.Equal("s_1000;g_1000_1;cancel_1000_1040;g_1050_1;e_2000", saved);
        }

        [Fact]
        public void The_record_file_written_as_var_rec_is_read_back_between_its_quotes()
        {
            string js = Path.Combine(dir, "uuid1.js");
            File.WriteAllText(js, "var rec=\r\n\"s_1000;g_1000_1;e_2000\";\r\n");

            Assert.Equal("s_1000;g_1000_1;e_2000", Call("LoadRecData", js));
            // A missing file gives an empty string rather than an exception.
            Assert.Equal("", Call("LoadRecData", Path.Combine(dir, "missing.js")));
        }

        [Fact]
        public void Cut_times_for_ffmpeg_are_hh_mm_ss_and_drop_milliseconds_under_100()
        {
            // 3723456 ms is 1 h 2 min 3 s 456 ms. 5050 ms is 5 s and 50 ms, which comes out as
            // 05.0.
            Assert.Equal("01:02:03.456", Call("ConvertMilliSecondToTime", 3723456L));
            Assert.Equal("00:00:05.0", Call("ConvertMilliSecondToTime", 5050L));
        }
    }
}
