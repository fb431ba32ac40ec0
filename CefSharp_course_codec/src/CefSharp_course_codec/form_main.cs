/*
 * Drives a desktop course recorder: an embedded Chromium page shows the slides, and the side
 * buttons record narration, line it up with the page's action log, and publish the result. Button
 * clicks call JavaScript functions in the page, and the page's progress comes back as posted
 * window messages handled in DefWndProc. Those messages and the handlers share the state field,
 * the button captions and the per-course uuid. Files named after uuid (.js action log, .mp3
 * narration, _pub variants) sit in the working directory, which is also made the process current
 * directory, so bare relative names resolve there. Audio cutting and upload run ffmpeg.exe and
 * curl.exe from the program folder and block until they exit.
 */
namespace CefSharp_course_codec
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;

    using CefSharp;
    using CefSharp.WinForms;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Diagnostics;

    public partial class form_main : Form
    {
        /// <summary>
        /// Native PostMessage from user32, used by SendUserMessage to queue a message on this
        /// form's own window so it reaches DefWndProc later on the UI thread.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage")]
        public static extern void PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        public string username;
        public string password_md5;        
        /// <summary>
        /// Audio currently loaded for replay or muxing: either the saved m_workdir + uuid + ".mp3"
        /// or a file the user picked; several handlers compare it against that saved path.
        /// </summary>
        public string mp3path = "";
        public string m_tmp_rec;
        /// <summary>
        /// ffmpeg -ab value used for every encode; InitSettings replaces it from config.ini, and
        /// any value other than 32k, 48k, 64k or 128k there becomes 32k.
        /// </summary>
        public string audio_bitrate = "48k";
        public string m_recdata = "";
        /// <summary>
        /// Course id cut from the page URL by PrepareRecBut; an empty string means no course page
        /// is open, and every per-course file name is built from it.
        /// </summary>
        public string uuid = "";
        public List<PageData> m_data = new List<PageData>();
        /// <summary>
        /// Working directory with a trailing backslash in the default case, because paths are built
        /// by plain concatenation such as m_workdir + "memo.txt".
        /// </summary>
        public string m_workdir = "";
        public string m_exedir = "";
        public string m_confn = "";
        /// <summary>
        /// Speaker notes, one entry per page, built by LoadMemo.
        /// </summary>
        public List<string> m_memo = new List<string>();
        public string m_cururl = "";
        /// <summary>
        /// Result of the page's _mode query in PrepareRecBut; 0 is the only value that keeps the
        /// page open, and -10000 marks a failed query.
        /// </summary>
        public int m_filemode = -1;
        public string m_host = "ts.coursehost.example";
        /// <summary>
        /// Index into m_memo shown by the 0x40C message.
        /// </summary>
        public int m_pg;
        public const int USER = 0x0400;

        /// <summary>
        /// One page of recording data: a start time and its act_data list of "name_time_..."
        /// entries separated by semicolons, which AdjustOnePage shifts in place.
        /// </summary>
        public class PageData
        {
            public int pid;
            public int start_time;
            public string act_data;
        }

        private Button button_settings;
        private ToolTip button_tip;
        private Label quit_label;
        private Label but_rec;
        private Label but_page;
        private Label but_mux;
        private Label but_replay;
        private Label but_pub;
        private RichTextBox text_memo;
        private Label but_memo;
        private System.Windows.Forms.Panel browser_panel;
        private System.Windows.Forms.PictureBox pictureBox1;
        public AxWMPLib.AxWindowsMediaPlayer axWindowsMediaPlayer1;
        public ChromiumWebBrowser browser;
        /// <summary>
        /// Copied into ProcessStartInfo.UseShellExecute by CallFFMPEG only.
        /// </summary>
        public static bool useshell=false;

        /// <summary>
        /// Kept after being registered with the page as "cefaudio" so the mux handler can reset its
        /// play_offset.
        /// </summary>
        public CefAudio cefaudio;
        /// <summary>
        /// Workflow stage: 0 reset, 1 ready to record, 2 recording, 8 recording stopped or audio
        /// being muxed, 16 mux finished or publish data generated; but_backward_click and
        /// but_repage_Click branch on it.
        /// </summary>
        public int state=0;
        /// <summary>
        /// Start of the narration inside its audio file, in seconds; SplitMusic receives it times
        /// 1000, and the 0x408 message nudges it by half a second.
        /// </summary>
        public double play_offset=0;
        /// <summary>
        /// Chooses the direction of the 0x408 nudge: 1 adds half a second to play_offset, anything
        /// else subtracts it.
        /// </summary>
        public int playOffset_dir;
        public int m_uuid_endtm=0;
        public long m_seek_pos;
        /// <summary>
        /// Set in the constructor so the static ffmpeg helpers can reach m_workdir, m_exedir and
        /// WriteLog.
        /// </summary>
        public static form_main instance;
        public Recording m_recorder;
        /// <summary>
        /// Builds the window, chooses the working directory, loads settings, the microphone
        /// recorder and notes, then either asks for an account or opens the site already logged in.
        /// </summary>
        public form_main(string[] args)
        {
            instance = this;
            // The returned array includes this process, so a length of 2 or more means another
            // copy with the same process name is running, and the new one exits.
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            if (processes.Length >= 2)
            {
                MessageBox.Show("已经有一个程序在运行");
                Environment.Exit(0);
            }            
            // Captured before the current directory is changed below, so it keeps the launch
            // folder where ffmpeg.exe and curl.exe are looked up.
            m_exedir = Environment.CurrentDirectory;
            if (m_workdir == "")
            {
                // Default location is a Weiyanshi folder under the all-users application data
                // folder, created on first run.
                string tmp = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                
                tmp += "\\Weiyanshi\\";
                if (!Directory.Exists(tmp))
                {
                    Directory.CreateDirectory(tmp);
                }
                m_workdir = tmp;
                // Making it current lets every bare uuid-based file name in this class resolve
                // inside the working directory.
                Directory.SetCurrentDirectory(m_workdir);
            }
            // Fixed before InitSettings runs, so config.ini stays in the default folder even when
            // the config moves the working directory elsewhere.
            m_confn = m_workdir + "\\config.ini";        
            this.InitializeComponent();
            
            //初始化播放器，用于节目回放
            this.axWindowsMediaPlayer1 = new AxWMPLib.AxWindowsMediaPlayer();
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).BeginInit();
            // The player is created in code rather than by the designer; its PlayStateChange event
            // is how the end of playback is noticed.
            this.Controls.Add(this.axWindowsMediaPlayer1);
            ((System.ComponentModel.ISupportInitialize)(this.axWindowsMediaPlayer1)).EndInit();
            axWindowsMediaPlayer1.PlayStateChange +=
                new AxWMPLib._WMPOCXEvents_PlayStateChangeEventHandler
                (WMP_PlayStateChange);
            // Handlers reached from CefSharp callbacks and task continuations update controls
            // directly, which this switch lets through without the cross-thread check.
            Control.CheckForIllegalCrossThreadCalls = false;

            InitSettings(); //初始化配置文件中的设置信息，用于访问网络
            //初始化录制器

            m_recorder = new Recording();
            // With inited 0 the form keeps running; later code calls StartRec and StopRec only
            // when inited is 1, and the user imports audio recorded elsewhere instead.
            if (m_recorder.inited==0)
            {
                MessageBox.Show("麦克风初始化不正确。本地录音不继续，您可以使用手机录音后再导入音频进行合成");
            }
            // Replay is started by the page through the 0x40D message, not by setting URL.
            axWindowsMediaPlayer1.settings.autoStart = false;

            LoadMemo();
            ResetAllButton();
            // InitSettings leaves both values empty when config.ini lacks them, which sends a
            // first run to the settings dialog; that dialog also creates the browser.
            if (username == "" || password_md5 == "")
            {
                button_settings_click(null, null);
            }
            else
            {
                try
                {
                    // Logs in through setbypc.php with the stored MD5 hex of the password.
                    string url = "http://" + m_host + "/setbypc.php?email=" + username + "&pwd=" + password_md5;
                    
                    InitBrowser(url);                    
                }
                catch (System.Exception e)
                {
                    MessageBox.Show("err");
                    MessageBox.Show(e.StackTrace);
                }
            }
        }
        ~form_main()
        {
            browser.Dispose();
        }
        public void WriteLog(string value)
        {
        }
        /// <summary>
        /// Returns every button to the no-course state: only the settings button stays usable, and
        /// clearing uuid lets StateChange detect the next recording page.
        /// </summary>
        private void ResetAllButton()
        {
            state = 0;
            but_rec.Text = "录制课程";
            but_mux.Text = "导入音频";
            but_rec.Enabled = false;
            but_mux.Enabled = false;
            but_page.Enabled = false;
            but_pub.Enabled = false;
            but_replay.Enabled = false;
            quit_label.Enabled = false;
            uuid = "";
        }
        /// <summary>
        /// Reads config.ini as key=value lines; lines without an '=' are skipped, and an absent
        /// file is created empty.
        /// </summary>
        private void InitSettings()
        {
            // Cleared first so missing keys leave them empty, which the constructor reads as no
            // saved account.
            username = password_md5 = "";

            if (!File.Exists(m_confn))
            {
                new FileStream(m_confn, FileMode.OpenOrCreate, FileAccess.ReadWrite).Close();
            }
            else
            {
                using (StreamReader sr = new StreamReader(m_confn))
                {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Split on every '=', so only the text between the first and second '=' is
                    // used as the value.
                    List<string> vals =  new List<string>(line.Split('='));
                    if (vals.Count < 2)
                    {
                        continue;
                    }
                    if (vals[0] == "username")
                    {
                        username = vals[1];
                    }
                    else if (vals[0] == "password")
                    {
                        password_md5 = vals[1];
                    }
                    else if (vals[0] == "bitrate")
                    {
                        audio_bitrate = vals[1];
                        if (audio_bitrate != "32k" 
                            && audio_bitrate != "48k"
                            && audio_bitrate != "64k" 
                            && audio_bitrate != "128k")
                        {
                            audio_bitrate = "32k";
                        }
                    }
                    else if (vals[0] == "workdir")
                    {
                        // A workdir entry is applied only when the folder exists, and it becomes
                        // the current directory at once.
                        if (Directory.Exists(vals[1]))
                        {
                            m_workdir = vals[1];
                            Directory.SetCurrentDirectory(m_workdir);
                        }
                    }
                }
                sr.Close();
                }
            }
            WriteLog("get User: " + username + ":" + password_md5 + ":" + m_workdir);
        }

        /// <summary>
        /// Returns the whole file decoded with the system default ANSI code page, or an empty
        /// string when opening or reading fails.
        /// </summary>
        public string ReadFile(string fn)
        {
            string data = "";
            try
            {
                FileStream fs_memo = new FileStream(fn, FileMode.Open);
                StreamReader sr = new StreamReader(fs_memo, System.Text.Encoding.Default);
                data = sr.ReadToEnd();
                sr.Close();
                fs_memo.Close();
            }
            catch (System.Exception e)
            {
                WriteLog("failed to read file " + fn + ":" + e.Message);
            }
            return data;
        }
        /// <summary>
        /// Creates CEF and the browser on the first call; later calls only navigate the existing
        /// browser's main frame.
        /// </summary>
        public void InitBrowser(string url)
        {
            try
            {
                if (Cef.IsInitialized)
                {
                    browser.GetBrowser().MainFrame.LoadUrl(url);
                }
                else
                {
                    // CEF can be initialized once per process, which is why the branch above
                    // reuses the browser instead of creating another one.
                    Cef.Initialize(new CefSettings()
                    {
                        Locale = "zh-CN",
                        RemoteDebuggingPort = 8988,
                        CefCommandLineArgs = {
                          { "ppapi-flash-path", AppDomain.CurrentDomain.BaseDirectory + @"Plugins\pepflashplayer.dll" },
                          { "ppapi-flash-version", "49.0" }
                        }
                    });
                    //init
                    browser = new ChromiumWebBrowser(url);
                    // ControlCollection looks up keys case-insensitively, so "Browser_Panel" finds
                    // the designer's browser_panel.
                    this.Controls["Browser_Panel"].Controls.Add(browser);

                    browser.Dock = DockStyle.Fill;
                    // Exposes two .NET objects to the page's JavaScript as window.cefsharp and
                    // window.cefaudio.
                    browser.RegisterJsObject("cefsharp", new BoundObject());

                    cefaudio = new CefAudio();

                    browser.RegisterJsObject("cefaudio", cefaudio);

                    browser.LifeSpanHandler = new LifeSpanHandler();

                    // AddressChanged resizes the browser panel, and LoadingStateChanged drives the
                    // recording buttons through StateChange.
                    browser.AddressChanged += browser_address_changed;
                    browser.LoadingStateChanged += StateChange;

                    browser.MenuHandler = new MenuHandler();
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Splits memo.txt into one note per page: a line starting with 页面 starts a new note, and
        /// any other line is appended to the current note with no separator.
        /// </summary>
        void LoadMemo()
        {
            string data = ReadFile(m_workdir+"memo.txt");
            // For "intro\r\n页面1\r\nA\r\nB\r\n页面2\r\nC" the loop below yields three notes: "intro",
            // "页面1AB" and "页面2C".
            string[] tmp = Regex.Split(data, "\r\n", RegexOptions.IgnoreCase);
            if (tmp.Length ==0)
            {
                MessageBox.Show("文本中无数据，请检查");
                return;
            }
            m_memo.Clear();
            // The first line always opens the first note, whether or not it starts with 页面.
            string tmp_memo = tmp[0];
            for (int i = 1; i < tmp.Length; i++)
            {
                if (tmp[i].IndexOf("页面")==0)
                {
                    m_memo.Add(tmp_memo);
                    tmp_memo = tmp[i];
                }else
                {
                    tmp_memo += tmp[i];
                }
            }
            // Flushes the last note, which the loop only adds when another 页面 line follows.
            m_memo.Add(tmp_memo);
            m_pg = 0;
            text_memo.Text = m_memo[m_pg];
        }
        /// <summary>
        /// Sets uuid from a recording page URL and checks with the page that it is in the mode this
        /// recorder handles.
        /// </summary>
        void PrepareRecBut(string cur_url)
        {            
            int i1 = cur_url.IndexOf("/ppt/");
            int i2 = cur_url.IndexOf("/index.php");
            if (i1 > 0 && i2 > 0)
            {
                // The 5 skips "/ppt/", so ".../ppt/abc123/index.php?rec=1" gives "abc123"; a URL
                // without both markers clears uuid, which StateChange reads as failure.
                uuid = cur_url.Substring(i1 + 5, i2 - i1 - 5);
            }
            else
            {
                uuid = "";
                MessageBox.Show("文件存在错误，无法录制。请联系管理员");
                return;
            }
            string s = @"(function(){return _mode;})();";
            // The continuation runs after the script returns, so StateChange has already enabled
            // the buttons before a nonzero _mode sends the browser back.
            browser.EvaluateScriptAsync(s).ContinueWith(t =>
            {
                var response = t.Result;
                if (response.Success && response.Result != null)
                {
                    m_filemode = (int)response.Result;
                    if (m_filemode != 0)
                    {
                        MessageBox.Show("目前仅支持演示播放模式文件录制");
                        browser.GetBrowser().GoBack();
                        return;
                    }                    
                }
                else
                {
                    // A failed or empty evaluation does not navigate away; it only stores this
                    // marker.
                    m_filemode = -10000;
                }
            });
        }
        /// <summary>
        /// Cleans a raw action log: "dm_" entries less than 15 apart from the last kept one are
        /// dropped, and each "re_" collapses everything since the latest "g_" entry into
        /// "cancel_&lt;g time&gt;_&lt;re time&gt;".
        /// </summary>
        string HandleRecData(string data)
        {
            // Entries are "name_time..." strings split on ';'; the loop edits the list in place,
            // so i is adjusted after every removal.
            List<string> rec = data.Split(';').ToList();
            int gpos = 0;
            long lastdm = 0;
            for (int i = 0; i < rec.Count; i++)
            {
                if (rec[i].IndexOf("g_")>=0)
                {
                    gpos = i;
                }
                else if (rec[i].IndexOf("dm_") >= 0)
                {
                    // Timestamps are parsed as long; lastdm keeps the last kept dm time and is not
                    // reset by a cancel.
                    long tm =  long.Parse(rec[i].Split('_')[1]);
                    if ((tm - lastdm) < 15)
                    {
                        rec.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        lastdm = tm;
                    }
                }
                else if (rec[i].IndexOf("re_") >= 0)
                {
                    // Trace for "g_100;dm_120;dm_140;re_300": both dm entries are kept (gaps 120
                    // and 20), then the re becomes cancel_100_300, the two dm entries between are
                    // removed, and the result is "g_100;cancel_100_300".
                    string[] gtime = rec[gpos].Split('_');
                    string[] retime = rec[i].Split('_');
                    rec[i] = "cancel_" + gtime[1]+"_"+ retime[1];
                    if (i - gpos - 1>0)
                    {
                        rec.RemoveRange(gpos + 1, i - gpos - 1);
                    }
                    
                    // Together with the loop's i++ this resumes just after the new cancel entry,
                    // which now sits at gpos + 1.
                    i = gpos + 1;
                }
            }
            return string.Join(";", rec.ToArray());
        }

        /// <summary>
        /// Returns the text between the first and last double quote, which is the data part of the
        /// 'var rec= "…";' files StopAndSaveJs writes; a missing file or a file without quotes
        /// yields an empty string.
        /// </summary>
        string LoadRecData(string path)
        {
            string rec=""; 
            try
                {
                    FileStream fs_memo = new FileStream(path, FileMode.Open, FileAccess.Read);
                    StreamReader sr = new StreamReader(fs_memo);
                    string data = sr.ReadToEnd();
                    sr.Close();
                    fs_memo.Close();
                int i1 = data.IndexOf("\"");
                int i2 = data.LastIndexOf("\"");
                rec = data.Substring(i1+1, i2 - i1 - 1);
                }
                catch (System.Exception e)
                {
                    WriteLog("inject err:" + e.Message);
                }
            return rec;
        }
        /// <summary>
        /// Runs on every load start and finish; when loading is finished it either tears down the
        /// recording UI after leaving the course page or sets it up on arriving at one.
        /// </summary>
        void StateChange(object sender, LoadingStateChangedEventArgs e)
        {
            // Cached for MainFormSizeChanged, which reads this value instead of the browser.
            m_cururl = browser.Address;
            WriteLog("statechange:" + e.IsLoading + ":"+ browser.Address);

            if (!e.IsLoading)
            {
                // Leaving the page whose address holds uuid + "/index.php?rec=1" ends the course
                // session: an active recording is stopped and offered for saving first.
                if (uuid != "" && m_cururl.IndexOf(uuid+@"/index.php?rec=1") < 0)
                {
                    if (but_rec.Text == "结束录制")
                    {
                        StopAndSaveJs();
                    }
                    ResetAllButton();
                }
                else
                {
                    // Only a page with "index.php?rec=1" and no current uuid starts a session, so
                    // reloads of the same course do not reset it.
                    if (uuid == "" && m_cururl.IndexOf("index.php?rec=1") > 0)
                    {
                        PrepareRecBut(m_cururl);
                        // PrepareRecBut clears uuid when the URL lacks "/ppt/" or "/index.php",
                        // and the browser is sent back.
                        if (uuid == "")
                        {
                            browser.GetBrowser().GoBack();
                            return;
                        }                        
                        state = 1;
                        but_rec.Text = "录制课程";
                        but_mux.Text = "导入音频";
                        but_page.Enabled = false;
                        but_rec.Enabled = true;
                        but_mux.Enabled = true;
                        quit_label.Enabled = true;
                        // Relative names resolve in the working directory; with both the narration
                        // and the action log present, the course can be replayed and published
                        // right away.
                        if (File.Exists(uuid + ".mp3") && File.Exists(uuid + ".js"))
                        {
                            but_pub.Enabled = true;
                            mp3path = m_workdir + uuid + ".mp3";
                            SetReplayState(mp3path, 0);
                        }
                        else
                        {
                            but_replay.Enabled = false;
                            but_pub.Enabled = false;
                        }
                        if (m_memo.Count > 0)
                        {                            
                           text_memo.Text = m_memo[0];
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads url into the player paused at position 0 and records offset as play_offset; replay
        /// itself is started later by the 0x40D message.
        /// </summary>
        void SetReplayState(string url, double offset)
        {
            Console.WriteLine("setrelaystate"+url);
            but_replay.Enabled = true;
            axWindowsMediaPlayer1.URL = url;
            axWindowsMediaPlayer1.Ctlcontrols.pause();
            axWindowsMediaPlayer1.Ctlcontrols.currentPosition = 0;
            play_offset = offset;
        }
        /// <summary>
        /// On site pages whose address holds the host plus "/browse.php?", the browser panel covers
        /// the whole form and hides the side controls; elsewhere it leaves 210 pixels for them.
        /// </summary>
        void browser_address_changed(object sender, AddressChangedEventArgs e)
        {
            WriteLog("address_changed:" + browser.Address);
            if (browser.Address.IndexOf(m_host+@"/browse.php?")>0)
            {
                if (this.Controls["Browser_Panel"].Width < this.Width)
                {
                    this.Controls["Browser_Panel"].Width = this.Width;
                }
            }
            else if(this.Controls["Browser_Panel"].Width == this.Width)
            {
                // Only shrinks a panel that is exactly form width, so a size already set by
                // MainFormSizeChanged is left alone.
                this.Controls["Browser_Panel"].Width = this.Width - 210;
            }
        }
        /// <summary>
        /// Reapplies the panel width rule after a resize, using the last loaded address kept in
        /// m_cururl.
        /// </summary>
        void MainFormSizeChanged(object sender, EventArgs e)
        {
            if (m_cururl.IndexOf(m_host + @"/browse.php?") > 0)
            {
                this.Controls["Browser_Panel"].Width = this.Width;
            }
            else
            {            
                this.Controls["Browser_Panel"].Width = this.Width-210;
            }
        }
        /// <summary>
        /// Shows the account and folder dialog, saves the result to config.ini and points the
        /// browser at the login or sign-up page; the constructor also calls it directly with null
        /// arguments.
        /// </summary>
        private void button_settings_click(object sender, EventArgs e)
        {
            form_settings settings = new form_settings();            
            if (username != "")
            {
                settings.Controls["text_username"].Text = username;
                if (password_md5 != "")
                {
                    // Only a placeholder is shown, since the stored value is a hash; the dialog's
                    // pwdchanged flag tells whether a new password was typed.
                    settings.Controls["text_password"].Text = "********";
                }
            }  
            settings.Controls["text_folder"].Text = m_workdir;
            settings.workdir = m_workdir;            
            settings.ShowDialog();
            // Stays the sign-up page when the dialog is cancelled or when neither user name nor
            // password changed.
            string url = "http://ts.coursehost.example/sign-up.php";
            if (settings.clicked_ok)
            {
                username = settings.Controls["text_username"].Text.Trim();
                if (settings.pwdchanged)
                {
                    string pwd = settings.Controls["text_password"].Text.Trim();
                    System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                    byte[] hash_byte = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(pwd));
                    // BitConverter gives "AB-CD-…"; removing the dashes leaves the 32-character
                    // uppercase hex MD5 that config.ini and the login URL use.
                    password_md5 = System.BitConverter.ToString(hash_byte).Replace("-", "");
                }
                m_workdir = settings.workdir;
                // The new folder becomes current at once so later relative file names use it.
                Directory.SetCurrentDirectory(m_workdir);
                //写入设置数据到配置文件
                if (username != "" && password_md5 != "")
                {
                    // Rewrites config.ini completely with all four keys, and only when both
                    // account values are present.
                    FileStream fs = new FileStream(m_confn, FileMode.Create, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine("username=" + username);
                    sw.WriteLine("password=" + password_md5);
                    sw.WriteLine("workdir=" + m_workdir);
                    sw.WriteLine("bitrate=" + audio_bitrate);
                    sw.Close();
                    fs.Close();
                }
                if (settings.usrchanged || settings.pwdchanged)
                {
                    url = "http://"+m_host+"/setbypc.php?email=" + username + "&pwd=" + password_md5;
                }                
            }
            // browser is null when the constructor skipped InitBrowser because no account was
            // stored.
            if (browser == null)
            {
                InitBrowser(url);
            }
            else
            {
                
                //初始化过了,切换用户重载数据。                
                browser.Load(url);
            }
        }

        /// <summary>
        /// Returns to the course list page, first confirming discarding of unsaved imported audio
        /// or stopping an active recording, depending on state.
        /// </summary>
        private void but_backward_click(object sender, EventArgs e)
        {
            // State 16 means muxing has already finished, so the prompts are skipped.
            if (state != 16)
            {
                if (state >=8)  
                {
                    axWindowsMediaPlayer1.Ctlcontrols.stop();
                    // The prompt appears when mp3path does not contain uuid + ".mp3" past its
                    // first character, that is, when the loaded audio is not the saved narration.
                    if (mp3path.IndexOf(uuid + ".mp3") <= 0)
                    {
                        DialogResult dr = MessageBox.Show("是否不保存就退出？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                        if (dr == DialogResult.No)
                        {
                            return;
                        }
                    }
                }
                else if (state > 0 && but_rec.Text == "结束录制")
                {
                    // A running recording is stopped through StopAndSaveJs, which asks separately
                    // whether to keep it.
                    DialogResult dr = MessageBox.Show("当前正在录音，是否要结束录制？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    if (dr == DialogResult.No)
                    {
                        return;
                    }                    
                    StopAndSaveJs();                    
                }
            }
            if (axWindowsMediaPlayer1.playState == WMPLib.WMPPlayState.wmppsPlaying)
            {
                axWindowsMediaPlayer1.Ctlcontrols.stop();
            }
            but_rec.Text = "录制课程";
            but_mux.Text = "导入音频";
            // Navigating away also makes StateChange reset the buttons once the list page loads.
            string url = "http://" + m_host + "/ppt-list.php";
            browser.Load(url);
        }
        /// <summary>
        /// Toggles on the button caption: 结束录制 stops the recording and moves to state 8, 录制课程 asks
        /// the page to enter record mode.
        /// </summary>
        private void but_rec_click(object sender, EventArgs e)
        {
            if (but_rec.Text == "结束录制")
            {
                but_rec.Text = "录制课程";
                but_page.Enabled = false;
                StopAndSaveJs();
                state = 8;
                but_mux.Text = "导入音频";
                but_mux.Enabled = true;
            }
            else if (but_rec.Text == "录制课程")
            {
                // Playback is stopped and the player emptied so replay audio does not mix with the
                // new take.
                if (axWindowsMediaPlayer1.playState == WMPLib.WMPPlayState.wmppsPlaying)
                {
                    axWindowsMediaPlayer1.Ctlcontrols.stop();
                }
                axWindowsMediaPlayer1.URL = "";
                // Only requests record mode; the caption change and microphone start happen when
                // the 0x402 message arrives.
                browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("EnterRecordState()", "about:blank", 0);
                state = 1;
            }
        }

        /// <summary>
        /// Asks the page to redo the current page, only while recording (state 2).
        /// </summary>
        private void but_repage_Click(object sender, EventArgs e)
        {
            if (state != 2)
            {
                return;
            }
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("RedoPage()", "about:blank", 0);
        }
        
        /// <summary>
        /// Three branches on the captions: stop an active recording, finish an audio mux, or start
        /// muxing an imported audio file against the saved action log.
        /// </summary>
        private void but_mux_click(object sender, EventArgs e)
        {
            if (but_rec.Text == "结束录制")
            {
                DialogResult dr = MessageBox.Show("结束当前录制状态？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                // Any answer other than No stops and saves; the replay setup below runs either
                // way.
                if (dr != DialogResult.No)
                {
                    StopAndSaveJs();
                }
                string mp3path_exist = uuid + ".mp3";
                if (File.Exists(mp3path_exist))
                {
                    mp3path = m_workdir + uuid + ".mp3";
                    SetReplayState(mp3path, 0);
                }
                else
                {
                    but_replay.Enabled = false;
                }
            }
            else if (but_mux.Text == "结束合成")
            {
                // Muxing the saved narration itself skips the save prompt, since there is nothing
                // new to cut.
                if (mp3path.IndexOf(uuid + ".mp3") < 0)
                {
                    DialogResult dr = MessageBox.Show("是否保存当前结果？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    if (dr != DialogResult.No)
                    {
                        MessageBox.Show("正在处理文件，当按钮文字变回 '导入音频'时，处理结束。之后即可发布课程");
                        axWindowsMediaPlayer1.Ctlcontrols.stop();
                        // Cuts the imported file from play_offset seconds to its end and
                        // re-encodes it as the course narration uuid.mp3; the player is stopped
                        // first.
                        SplitMusic((long)(play_offset * 1000), -1, mp3path, uuid + ".mp3");
                    }
                    string str = uuid + ".mp3";
                    browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(@"EnterMuxState()", "about:blank", 0);
                    if (File.Exists(str))
                    {
                        but_pub.Enabled = true;
                    }
                }
                // Reached after either answer, so the mux ends even when the result is not saved.
                but_mux.Text = "导入音频";
                state = 16;
            }
            else
            {
                //load recording data first;

                if (File.Exists(uuid + ".js"))
                {
                    m_recdata = LoadRecData(uuid + ".js");
                    // The saved action log is handed to the page before the audio is chosen;
                    // without uuid.js the mux cannot start.
                    browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("InjectData(\"" + m_recdata + "\")", "about:blank", 0);                    
                }
                else
                {
                    MessageBox.Show("动画文件不存在，请先录制");
                    but_replay.Enabled = false;
                    return;
                }

                OpenFileDialog fDialog = new System.Windows.Forms.OpenFileDialog();
                fDialog.Filter = @"声音文件(*.mp3;*.amr;*.m4a)|*.mp3;*.amr;*.m4a|所有文件|*.*";
                fDialog.ValidateNames = true;
                fDialog.CheckPathExists = true;
                fDialog.CheckFileExists = true;
                if (fDialog.ShowDialog() == DialogResult.OK)
                {
                    mp3path = fDialog.FileName;
                }
                else
                {
                    return;
                }
                but_page.Enabled = false;
                but_rec.Text = "录制课程";

                SetReplayState(mp3path, 0);
                // Muxing starts with no offset on both sides; the 0x408 message then adjusts
                // play_offset.
                cefaudio.play_offset = 0;
                browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(@"EnterMuxState()", "about:blank", 0);
                // State 8 lets but_backward_click ask before discarding the imported audio.
                state = 8;
            }            
        }
        /// <summary>
        /// Returns 0 when the loaded audio is exactly the saved m_workdir + uuid + ".mp3", and 1
        /// for any other file.
        /// </summary>
        public int is_portAudio()
        {
            string portmp3 = m_workdir + uuid + ".mp3";
            if (mp3path == portmp3)
            {
                return 0;
            }
            return 1;
        }
        /// <summary>
        /// Reloads the saved action log into the page and replays from the first page; the page
        /// then drives the player through posted messages.
        /// </summary>
        private void but_replay_Click(object sender, EventArgs e)
        {
            
            if (File.Exists(uuid + ".js"))
            {
                m_recdata = LoadRecData(uuid + ".js");
                browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("InjectData(\"" + m_recdata + "\")", "about:blank", 0);
            }
            else
            {
                MessageBox.Show("动画文件不存在，请先录制");
                but_replay.Enabled = false;
                return;
            }
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("ReplayFromTop()", "about:blank", 0);

            // Publishing needs the saved narration, so the button is enabled once it exists.
            string mp3_port = m_workdir + uuid + ".mp3";
            if (File.Exists(mp3_port))
            {
                but_pub.Enabled = true;
            }
        }

        /// <summary>
        /// Sends uuid_pub.mp3 and uuid_pub.js to pubcourse.php as multipart form fields with curl,
        /// and treats an output of exactly "0" as success.
        /// </summary>
        private void UploadPub()
        {
            // Only the user name is URL-escaped; uuid and the hex hash are inserted as they are.
            string arguments = "-F aud=@\"" + uuid + "_pub.mp3\"" + " -F rec=@\"" + uuid + "_pub.js\"" +
                             " \"http://" + m_host + "/pubcourse.php?uuid=" + uuid + "&user=" + Uri.EscapeDataString(username) + "&pwd=" + password_md5 + "\"";

            WriteLog("pub " + arguments);
            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WorkingDirectory = instance.m_workdir;
            // curl.exe is taken from the launch folder, while the relative upload files resolve in
            // the working directory.
            process.StartInfo.FileName = instance.m_exedir + @"/curl.exe";

            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;                        
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.EnableRaisingEvents = true;
            process.Start();
            // Standard output is read to the end before waiting, and the whole upload blocks the
            // UI thread.
            string path_backup = process.StandardOutput.ReadToEnd();
            process.WaitForExit();             //这里无限等待进程结束
            // On success the course page opens and the _pub files are removed; on failure they
            // stay, and the next publish offers to resume with them.
            if (path_backup == "0")
            {
                MessageBox.Show("发布成功，请到文件查看页面设置付费、访问权限等其他参数");
                browser.GetBrowser().MainFrame.LoadUrl("http://" + m_host + "/browse.php?url=" + uuid);
                File.Delete(uuid + "_pub.mp3");
                File.Delete(uuid + "_pub.js");
            }
            else
            {
                MessageBox.Show("上传失败:" + path_backup);
            }
        }
        /// <summary>
        /// Publishes the course: refuses while recording or muxing, offers to resend leftover
        /// publish files, otherwise regenerates them with PubMp3AndJs and uploads after
        /// confirmation.
        /// </summary>
        private void but_pub_Click(object sender, EventArgs e)
        {
            if (but_rec.Text == "结束录制")
            {
                MessageBox.Show("请先结束当前录制");
                return;
            }
            if (but_mux.Text == "结束合成")
            {
                MessageBox.Show("请先结束并保存当前导入音频工作");
                return;
            }
            // Stops any page replay before the long blocking work below.
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("StopTry()", "about:blank", 0);

            if (File.Exists(uuid + "_pub.mp3") && File.Exists(uuid + "_pub.js"))
            {
                DialogResult dr = MessageBox.Show("目录中存在上次尚未上传成功的数据，继续上传吗？选择取消将重新生成发布数据并上传", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                if (dr == DialogResult.Yes)
                {
                    UploadPub();
                    return;
                }                
            }
            if(!File.Exists(uuid + ".mp3") || !File.Exists(uuid + ".js"))
            {
                MessageBox.Show("数据不存在，请先录制数据");
                but_pub.Enabled = false;
                return;
            }

            // Kept disabled during generation and upload, then re-enabled whatever the upload
            // result.
            but_pub.Enabled = false;
            MessageBox.Show("正在生成发布文件，请耐心等待至处理完毕。期间请不要关闭程序，以免发布失败");            
            PubMp3AndJs();
            DialogResult rs = MessageBox.Show("发布文件生成成功。继续上传发布吗？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            if (rs == DialogResult.Yes)
            {
                UploadPub();
            }
            but_pub.Enabled = true;
        }
        /// <summary>
        /// One cancelled span read from a "cancel_ss_se" entry: ss is the time of the "g_" entry
        /// that started it and se the time of the "re_" entry, both in milliseconds as SplitMusic
        /// treats them.
        /// </summary>
        private struct CancelPart
        {
            public int ss;
            public int se;
        }
        /// <summary>
        /// Ends recording in the page and, if the user keeps it, writes the raw and cleaned action
        /// logs and stops the microphone so its audio can be cut into the narration.
        /// </summary>
        private void StopAndSaveJs()
        {            
            int backup_data = 0;
            // Choosing No stops the microphone with 0 and still ends recording in the page below,
            // but nothing is written.
            if (MessageBox.Show("录制结束，是否保存当前录制结果？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.No)
            {
                if (m_recorder.inited == 1)
                {
                    m_recorder.StopRec(0);
                }
                backup_data = 0;
            }
            else
            {
                backup_data = 1;
                MessageBox.Show("正在对录制结果进行处理，请耐心等待至\"播放试听\"按钮高亮显示后再进行操作，否则您的录制数据可能丢失");
            }
            string s = @"StopRec();";            
            // StopRec() in the page returns the raw action log; the rest runs in a task
            // continuation after the script returns.
            browser.EvaluateScriptAsync(s).ContinueWith(t =>
            {
                var response = t.Result;
                if (backup_data ==1)
                {
                    if (response.Success && response.Result != null)
                    {
                        m_tmp_rec = response.Result.ToString();
                        //保存原始录制数据，然后进行处理
                        {
                            // The raw log is kept in uuid_ori.js, and the cleaned one goes to
                            // uuid.js, both in the "var rec=" form that LoadRecData parses.
                            FileStream fs = new FileStream(uuid + "_ori.js", FileMode.Create, FileAccess.Write);
                            StreamWriter sw = new StreamWriter(fs);
                            sw.WriteLine("var rec=");
                            sw.WriteLine("\"" + m_tmp_rec + "\";");
                            sw.Close();
                            fs.Close();
                        }

                        string newdata = HandleRecData(m_tmp_rec);

                        {
                            FileStream fs = new FileStream(uuid + ".js", FileMode.Create, FileAccess.Write);
                            StreamWriter sw = new StreamWriter(fs);
                            sw.WriteLine("var rec=");
                            sw.WriteLine("\"" + newdata + "\";");
                            sw.Close();
                            fs.Close();
                        }
                        if (m_recorder.inited == 1)
                        {
                            // The first "s_" entry gives the first page's start time; the gap from
                            // the recorder's start time, with 500 ms added, is turned into seconds
                            // as the narration's lead-in offset.
                            int i1 = m_tmp_rec.IndexOf("s_");
                            int i2 = m_tmp_rec.IndexOf(";", i1);
                            long start = long.Parse(m_tmp_rec.Substring(i1 + 2, i2 - i1 - 2)); //记录第一页的开始时间
                            play_offset = (start - m_recorder.m_starttm + 500) / 1000;
                            m_recorder.StopRec(1);
                        }
                        else
                        {
                            // Without a microphone there is no narration to cut, so the user is
                            // told to import audio.
                            MessageBox.Show("录制结束，请导入音频并合成");
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("无录音数据");
                    }
                }
            });
        }

        /// <summary>
        /// Reads a whole file into a byte array sized from its length.
        /// </summary>
        private byte[] ConvertToBinary(string Path)
        {
            FileStream fs = new FileInfo(Path).OpenRead();
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, Convert.ToInt32(fs.Length));
            return data;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Posts mes to this form's own window; DefWndProc reads only the message number, not the
        /// fixed wParam and lParam.
        /// </summary>
        public void SendUserMessage(int mes)
        {
            PostMessage(this.Handle, mes, 168, 51898);
        }
        /// <summary>
        /// Re-encodes srcfn into fn starting ss milliseconds in, for length milliseconds; a length
        /// of 0 or less passes no -t, so the rest of the file is used.
        /// </summary>
        public void SplitMusic(long ss, int length, string srcfn, string fn)
        {
            // The target is deleted first, and -y also lets ffmpeg overwrite it.
            File.Delete(fn);
            string s1 = ConvertMilliSecondToTime(ss); 
            string l1 = "";
            if (length > 0)
            {
                l1 = ConvertMilliSecondToTime(length);
                l1 = " -t " + l1;
            }
            // -ss comes before -i, so ffmpeg seeks in the input before decoding; the result is
            // encoded at audio_bitrate.
            CallFFMPEG(" -y -ss " + s1 + l1 + " -i \"" + srcfn + "\" -ab " + audio_bitrate + " " + fn);
        }
        /// <summary>
        /// Formats milliseconds as HH:MM:SS.ms for ffmpeg: 3723450 gives "01:02:03.450", and 1050
        /// gives "00:00:01.0" because a millisecond part below 100 is dropped.
        /// </summary>
        string ConvertMilliSecondToTime(long milisecond)
        {
            long ms = milisecond % 1000;
            if (ms < 100)
            {
                ms = 0;
            }
            long sec = milisecond / 1000;
            long h = sec / 3600;
            long m = sec %3600 / 60;
            long s = sec % 60;
            // Hours, minutes and seconds are padded to two digits; the millisecond part is printed
            // unpadded.
            return (h>9?h.ToString():"0"+h)
                + ":"
                +(m>9?m.ToString():"0"+m)
                +":"
                + (s > 9 ? s.ToString() : "0" + s)
                + "."
                + ms; 
        }
        /// <summary>
        /// Runs ffmpeg with only an input and returns the file's length in milliseconds, parsed
        /// from the Duration line ffmpeg prints to standard error; 0 when no Duration is found.
        /// </summary>
        static int GetAudioLength(string mp3path)
        {
            string argument = " -i "+mp3path;
            instance.WriteLog(argument);
            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WorkingDirectory = instance.m_workdir;
            process.StartInfo.FileName = instance.m_exedir + @"/ffmpeg.exe";
            
            process.StartInfo.Arguments = argument;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.EnableRaisingEvents = true;
            process.Start();
            // ffmpeg writes its input description to standard error, so that stream is read to the
            // end before the process is awaited.
            string log = process.StandardError.ReadToEnd();
            instance.WriteLog(log);
            process.WaitForExit();            
            int len = 0;
            int ix = log.IndexOf("Duration:");
            if (ix >0)
            {
                int iy = log.IndexOf(",", ix);
                if (iy > 0)
                {
                    // The 10 skips "Duration: "; for "Duration: 00:01:02.50," the parts 00, 01 and
                    // 02.50 give 0 + 60000 + 2500 = 62500.
                    string time_length = log.Substring(ix + 10, iy - ix - 10);
                    string[] tm = time_length.Split(':');
                    if (tm.Length>=3)
                    {
                        len = int.Parse(tm[0])*3600000+int.Parse(tm[1])*60000+(int)(float.Parse(tm[2])*1000);
                    }
                }
            }
            instance.WriteLog("ffmpeg:done");
            return len;
        }
        /// <summary>
        /// Runs ffmpeg.exe from the launch folder in the working directory and blocks until it
        /// exits; its output is neither captured nor checked.
        /// </summary>
        static void CallFFMPEG(string arguments)
        {
            instance.WriteLog("ffmpeg:" + arguments);
            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WorkingDirectory = instance.m_workdir;
            process.StartInfo.FileName = instance.m_exedir + @"/ffmpeg.exe";
            
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = useshell;
            process.EnableRaisingEvents = true;
            process.Start();
            process.WaitForExit();             //这里无限等待进程结束
            instance.WriteLog("ffmpeg:done");
        }
        /// <summary>
        /// Runs curl.exe with the given arguments in the working directory and returns its standard
        /// output once it exits.
        /// </summary>
        string DoCurl(string arguments)
        {
            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WorkingDirectory = instance.m_workdir;
            process.StartInfo.FileName = instance.m_exedir + @"/curl.exe";

            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.EnableRaisingEvents = true;
            process.Start();
            string path_backup = process.StandardOutput.ReadToEnd();
            process.WaitForExit();             //这里无限等待进程结束
            return path_backup;
        }
        /// <summary>
        /// Shifts one page by dtm: its start time and the second '_' field of each action; with dtm
        /// 50, "g_100;dm_120;" becomes "g_150;dm_170;".
        /// </summary>
        void AdjustOnePage(int dtm, PageData pg)
        {
            pg.start_time += dtm;
            string[] gts = pg.act_data.Split(';');
            for(int i=0;i<gts.Count();i++)
            {
                // Empty pieces, such as the one after a trailing ';', are left untouched so the
                // joined string keeps its shape.
                if (gts[i].Length==0)
                {
                    continue;
                }
                string[] act_tm = gts[i].Split('_');
                int tXs= int.Parse(act_tm[1]) + dtm;
                act_tm[1] = tXs.ToString();
                gts[i] = string.Join("_", act_tm);
            }
            pg.act_data = string.Join(";", gts);
        }

        /// <summary>
        /// Builds the publish files: cuts the cancelled spans out of uuid.mp3 and moves later
        /// action times back to match, writing uuid_pub.mp3 and uuid_pub.js, then posts 0x409.
        /// </summary>
        void PubMp3AndJs()
        {

            string js_data = "";
            m_recdata = LoadRecData(uuid + ".js");
            List<CancelPart> cancel_data = new List<CancelPart>();
            string[] actions = m_recdata.Split(';');
            // Total milliseconds removed so far; every later action time is reduced by it.
            int corr_time = 0;
            int endtm = 0;
            // Start, in uuid.mp3, of the audio still to be kept after the last cancelled span.
            int offset_start = 0;

            // Number of the next numbered chunk file (0.mp3, 1.mp3, …) written into the working
            // directory.
            int chunk=0;
            for (int i = 0; i < actions.Length; i++)
            {
                // Empty pieces from the split are skipped, and cancel entries are never copied
                // into the output log.
                if (actions[i] == "")
                {
                    continue;
                }
                else if (actions[i].IndexOf("cancel") >= 0)
                {
                    string[] tm = actions[i].Split('_');
                    CancelPart cp;
                    cp.ss = int.Parse(tm[1]);
                    cp.se = int.Parse(tm[2]);
                    cancel_data.Add(cp);
                    // Writes the kept audio before the cancelled span to a chunk, then measures it
                    // so encoder rounding is folded into the correction.
                    SplitMusic(offset_start, cp.ss - offset_start, uuid + ".mp3", chunk + ".mp3");
                    int audio_len = GetAudioLength(chunk + ".mp3");
                    // The correction adds the cancelled span plus any shortfall of the chunk: from
                    // offset 0, cancel_5000_8000 with a 4950 ms chunk adds 3000 - (4950 - 5000) =
                    // 3050.
                    corr_time += (cp.se-cp.ss) -(audio_len - cp.ss + offset_start);
                    // The next kept audio starts where the cancelled span ends.
                    offset_start = cp.se;
                    WriteLog(chunk + ".mp3:" + audio_len + ",set baseoff:" + corr_time);
                    chunk++;
                }
                else
                {
                    if (corr_time != 0)
                    {
                        string[] tm = actions[i].Split('_');
                        // Only the time field changes; the remaining '_' fields are appended back
                        // unchanged.
                        int xc = int.Parse(tm[1]) - corr_time;
                        actions[i] = tm[0] + "_" + xc;
                        for (int k = 2; k < tm.Length; k++)
                        {
                            actions[i] += "_" + tm[k];
                        }
                        actions[i] += ";";
                        // The first "e" entry after a correction ends the log and sets endtm;
                        // later entries are dropped.
                        if (tm[0] == "e")
                        {
                            endtm = int.Parse(tm[1]) - corr_time;
                            js_data += actions[i];
                            break;
                        }
                    }
                    else
                    {
                        // Without any correction the entry is copied unchanged and endtm stays 0.
                        actions[i] += ";";
                    }
                    js_data += actions[i];
                }
            }
            if (cancel_data.Count > 0)
            {
                // The last chunk runs from the end of the last cancelled span for endtm
                // milliseconds; chunks 0 to chunk are then joined in order.
                SplitMusic(offset_start, endtm, uuid + ".mp3", chunk + ".mp3");
                // Uses ffmpeg's concat: protocol with the chunk names joined by '|', which works
                // here because all parts are MP3.
                string concat = " -y -i \"concat:";
                for (int i = 0; i <= chunk; i++)
                {
                    concat += i + ".mp3|";
                }
                // Drops the '|' left after the last chunk name.
                concat = concat.Remove(concat.Length - 1);
                concat = concat + "\" -ab " + audio_bitrate + " " + uuid + "_pub.mp3";
                CallFFMPEG(concat);
            }
            else
            {
                // With no cancelled spans the narration is re-encoded once from the start; when
                // endtm is 0 SplitMusic passes no length, so the whole file is used.
                offset_start = 0;
                SplitMusic(offset_start, endtm, uuid + ".mp3", uuid + "_pub.mp3");
            }
            // Written in the same "var rec=\"...\";" form as uuid.js.
            string js_str = "var rec=\"" + js_data + "\";";
            FileStream fs = new FileStream(uuid + "_pub.js", FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);
            sw.WriteLine(js_str);
            sw.Close();
            fs.Close();

            // The 0x409 case below ends mux mode and sets state 16 once generation is done.
            instance.SendUserMessage(0x409);
        }
        //做一下后台消息处理
        protected override void DefWndProc(ref Message m)
        {
            // Messages posted by SendUserMessage and from the page land here; anything not listed
            // goes to the base handler.
            switch (m.Msg)
            {
                case 0x600: //delete config
                    File.Delete(m_confn);
                    button_settings_click(null, null);
                    break;
                // Stops page replay and the player; WMP_PlayStateChange posts this when the media
                // ends.
                case 0x401:
                    browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("StopTry()", "about:blank", 0);
                    axWindowsMediaPlayer1.Ctlcontrols.stop();
                    break;
                // The page has entered record mode: the caption switches to 结束录制, the microphone
                // starts when available, and state 2 enables redo-page while the other actions are
                // blocked.
                case 0x402:
                    but_rec.Text = "结束录制";
                    but_page.Enabled = true;
                    if (m_recorder.inited == 1)
                    {
                        m_recorder.StartRec(uuid,m_workdir);
                    }
                    
                    WriteLog("starttm:" + m_recorder.m_starttm);
                    state = 2;
                    but_mux.Enabled = false;
                    but_replay.Enabled = false;
                    but_pub.Enabled = false;
                    break;
                // Sets state 0 only; captions and buttons are left as they are.
                case 0x403:
                   
                    state = 0; //结束录制
                    break;
                case 0x404:
                    axWindowsMediaPlayer1.Ctlcontrols.pause();
                    break;
                // Caption 结束合成 makes the next mux click take the finish-mux branch.
                case 0x405:
                    but_mux.Text = "结束合成";
                    break;
                // Adds a script element loading ../cef.js, relative to the current page, to the
                // page head.
                case 0x407:
                    browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync("var script = document.createElement(\"script\");script.type = \"text/javascript\";script.src = \"../cef.js\";document.getElementsByTagName(\"head\")[0].appendChild(script);", "about:blank", 0);
                    break;
                // Moves play_offset half a second in the direction playOffset_dir selects, while
                // the player always steps back half a second.
                case 0x408:                    
                    if (playOffset_dir == 1)
                    {
                        play_offset += 0.5;
                    }
                    else
                    {
                        play_offset -= 0.5;
                    }                    
                    axWindowsMediaPlayer1.Ctlcontrols.currentPosition -= 0.5;                    
                    WriteLog("offset" + play_offset);
                    break;
                // Ends mux mode: caption back to 导入音频, state 16, and the page is told to enter its
                // mux state.
                case 0x409:
                    but_mux.Text = "导入音频";
                    state = 16;
                    browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(@"EnterMuxState()", "about:blank", 0);
                    break;
                // Cuts the microphone file from play_offset seconds onward into uuid.mp3 and loads
                // it for replay.
                case 0x40A:
                    SplitMusic((long)(play_offset * 1000), -1, m_recorder.m_savePath, uuid + ".mp3");
                    mp3path = m_workdir + uuid + ".mp3";
                    SetReplayState(mp3path, 0);
                    break;
                // Pauses the player and rewinds it to the start.
                case 0x40B:
                    axWindowsMediaPlayer1.Ctlcontrols.pause();
                    axWindowsMediaPlayer1.Ctlcontrols.currentPosition = 0;
                    break;
                // Shows note m_pg only when that index exists in m_memo.
                case 0x40C:
                    if (m_memo.Count > m_pg)
                    {
                        text_memo.Text = m_memo[m_pg];
                    }                    
                    break;
                // Restarts the player from position 0.
                case 0x40D://for media play
                    
                    axWindowsMediaPlayer1.Ctlcontrols.currentPosition = 0;
                    axWindowsMediaPlayer1.Ctlcontrols.play();

                    break;
                // 0x40E hides and 0x40F shows the small logo inside the browser panel.
                case 0x40E:
                    pictureBox1.Visible = false;                    
                    break;
                case 0x40F:
                    pictureBox1.Visible = true;
                    break;
                // Ends recording the same way as the record button, but only while the caption
                // says recording is running.
                case 0x410:
                    if (but_rec.Text == "结束录制")
                    {
                        but_rec.Text = "录制课程";
                        but_page.Enabled = false;
                        MessageBox.Show("播放已经到达最后一页，录制结束。");
                        StopAndSaveJs();
                        state = 8;
                        but_mux.Text = "导入音频";
                        but_mux.Enabled = true;
                    }
                        break;
                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }
        /// <summary>
        /// Posts 0x401 when playback ends; 8 is WMP's wmppsMediaEnded state.
        /// </summary>
        void WMP_PlayStateChange(object sender, AxWMPLib._WMPOCXEvents_PlayStateChangeEvent e)
        {
            if (e.newState == 8)
            {
                WriteLog("finised");
                SendUserMessage(0x401);
            }
        }


        
        private void form_main_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Replaces memo.txt in the working directory with a chosen text file and reloads the notes
        /// from it.
        /// </summary>
        private void but_memo_Click(object sender, EventArgs e)
        {
            OpenFileDialog fDialog = new System.Windows.Forms.OpenFileDialog();            
            fDialog.Filter = @"文本文件(*.txt;)|*.txt;|所有文件|*.*";
            fDialog.ValidateNames = true;
            fDialog.CheckPathExists = true;
            fDialog.CheckFileExists = true;
            if (fDialog.ShowDialog() == DialogResult.OK)
            {

                // The old copy is removed first because File.Copy will not overwrite an existing
                // file.
                File.Delete(m_workdir + "memo.txt");
                File.Copy(fDialog.FileName, m_workdir + "memo.txt");
                LoadMemo();
            }
            else
            {
                return;
            }
        }        
    }
}
