/*
 * Shows a Windows Forms tray icon for a WPF app and routes its clicks and menu commands. The
 * static constructor builds the one NotifyIcon on first use of Show or Hide. Left clicks and the
 * first menu item raise a global event that opens the main window. The exit item either stops a
 * running recording or shuts the application down. Log export asks for a zip path, then on a
 * thread-pool thread walks the application directory recursively and adds each .log file under a
 * Logs folder in the archive.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows;

using WelneVel.App.Modules.Record;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using WelneVel.App.Common;

using Ionic.Zip;

using Microsoft.Win32;
using System.Threading.Tasks;

using Application = System.Windows.Application;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace WelneVel.App
{
    internal static class TrayIt
    {
        /// <summary>
        /// Readonly, so only the static constructor's out argument can set it.
        /// </summary>
        private static readonly NotifyIcon notifyIcon = null;

        static TrayIt()
        {
            InitializeComponent(out notifyIcon);
        }

        internal static void Show()
        {
            notifyIcon.Visible = true;
        }

        internal static void Hide()
        {
            notifyIcon.Visible = false;
        }

        private static void InitializeComponent(out NotifyIcon notifyIcon)
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Text = "微课通";
            notifyIcon.Icon = GetIcon();
            notifyIcon.Click += NotifyIcon_Click;
            notifyIcon.ContextMenu = new ContextMenu();
            var openMenuItem = new MenuItem("显示历史窗口", OpenMenuItem_Click) { DefaultItem = true };
            notifyIcon.ContextMenu.MenuItems.Add(openMenuItem);
            notifyIcon.ContextMenu.MenuItems.Add(new MenuItem("导出日志", ExportLog_Click));
            notifyIcon.ContextMenu.MenuItems.Add(new MenuItem("退出", ExitMenuItem_Click));
        }

        private static void NotifyIcon_Click(object sender, EventArgs e)
        {
            BehaviorManager.Track("托盘-单击打开主窗口");

            // Click fires for any mouse button; a right click is tracked but only the left button
            // opens the window.
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                GlobalEvent.FireEvent("打开主窗口");
            }
        }

        private static void OpenMenuItem_Click(object sender, EventArgs e)
        {
            BehaviorManager.Track("托盘-菜单打开主窗口");
            GlobalEvent.FireEvent("打开主窗口");
        }

        private static void ExportLog_Click(object sender, EventArgs e)
        {
            BehaviorManager.Track("托盘-导出日志");

            ExportLog();
        }

        private static void ExitMenuItem_Click(object sender, EventArgs e)
        {
            BehaviorManager.Track("托盘-退出程序");

            // The flag is stored before either branch. While recording, this handler only raises
            // the stop event and does not call Shutdown.
            Application.Current.Properties["exiting"] = true;
            if (RecorderService.Instance.IsRecording)
            {
                GlobalEvent.FireEvent("停止录制");
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The default file name carries the current local time as year-month-day followed by
        /// hours, minutes and seconds.
        /// </summary>
        private static async void ExportLog()
        {
            var saveFileDialog = new SaveFileDialog()
            {
                DefaultExt = "zip",
                ValidateNames = true,
                Filter = "压缩(zipped)文件夹|*.zip",
                FileName = string.Format("Log.{0:yyyy-MM-dd.HHmmss}.zip", DateTime.Now)
            };

            var dlgResult = saveFileDialog.ShowDialog(Application.Current.MainWindow);
            if (dlgResult == true)
            {
                // Export catches its own exceptions and reports failure as false, so only a false
                // result is logged here.
                var result = await Task.Run(() => Export(saveFileDialog.FileName));
                if (result == false)
                {
                    Log.Error("导出日志时发生错误，请稍后重试...");
                }
            }
        }

        private static bool Export(string fileName)
        {
            try
            {
                Log.Info("开始导出日志...");

                var path = AppDomain.CurrentDomain.BaseDirectory;
                using (var zip = new ZipFile(System.Text.Encoding.UTF8))
                {
                    AddLogs(zip, path);
                    zip.Save(fileName);
                }

                Log.Info("完成导出日志；");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("导出日志时产生异常：", ex);
                return false;
            }
        }

        /// <summary>
        /// At the root this adds a "Logs" folder entry. A subdirectory that holds .log files gets
        /// an entry under it: with base C:\app\ and dir C:\app\sub\x, the entry is Logs\sub\x.
        /// Subdirectories without logs get no entry.
        /// </summary>
        private static void AddLogs(ZipFile zipFile, string dir)
        {
            var path = AppDomain.CurrentDomain.BaseDirectory;
            var hasCreated = false;
            var parentDir = "Logs";
            if (path == dir)
            {
                zipFile.AddDirectoryByName(parentDir);
            }

            // Each level looks only at its own files; the recursion below covers the descendants.
            var files = System.IO.Directory.GetFiles(dir, "*.log", System.IO.SearchOption.TopDirectoryOnly);
            if (files != null && files.Count() > 0)
            {
                if (path != dir && !hasCreated)
                {
                    parentDir += "\\" + dir.Replace(path, "");
                    zipFile.AddDirectoryByName(parentDir);
                    hasCreated = true;
                }

                zipFile.AddFiles(files, parentDir);
            }


            var childDirs = System.IO.Directory.GetDirectories(dir);
            foreach (var childDir in childDirs)
            {
                AddLogs(zipFile, childDir);
            }
        }

        private static Icon GetIcon()
        {
            // Removing ".vshost." makes the icon come from the real executable when the process
            // runs under the Visual Studio hosting process.
            return Icon.ExtractAssociatedIcon(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.Replace(".vshost.", "."));
        }
    }
}
