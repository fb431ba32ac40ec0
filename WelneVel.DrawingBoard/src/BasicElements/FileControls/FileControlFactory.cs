/*
 * Turns a file path into a WPF display control for a drawing board. The insert methods clean the
 * file name, give it a free numbered name in a resource folder and usually copy the file there.
 * They then pick a displayer by extension and report the chosen DesignerItemType through a ref
 * argument. Other static helpers write a control's resource name to XML, hook cleanup onto a
 * DesignerItem's Deleted event, stop playback across items and warn when the registry shows an old
 * Media Player version before a video control is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelneVel.DrawingBoard.BasicElements.FileControls.View;
using System.Windows.Controls;
using System.Windows;
using System.Xml;
using WelneVel.DrawingBoard.BasicElements.FileControls.FileInterface;
using System.Windows.Media;
using System.Xml.Linq;
using WelneVel.DrawingBoard.Core;
using System.Text.RegularExpressions;


using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Model.FileControls;
using WelneVel.DrawingBoard.Interface;
using WelneVel.CommonUtils.PopWindow;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.DrawingBoard.BasicElements.FileControls
{
    public class FileControlFactory
    {
        #region attribute
        /// <summary>
        /// Static, so one list is shared by every caller of the factory for the life of the
        /// process.
        /// </summary>
        public static List<string> ExternFileSources = new List<string>();
        #endregion

        #region function

        /// <summary>
        /// 检查WindowMediaPlayer的播放器版本
        /// </summary>
        public static void CheckWMPVersion()
        {
            // The PlayerVersion value is read under HKLM; when the key is absent the method only
            // logs and shows nothing.
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MediaPlayer\PlayerUpgrade");
            if (rk != null)
            {
               string version = rk.GetValue("PlayerVersion").ToString();
               int owmpVersion = 0;
               // Only a string that parses as a whole number below 10 triggers the prompt: "9"
               // warns, while a dotted value such as "12.0.1" fails TryParse and is let through
               // silently.
               if (int.TryParse(version, out owmpVersion) && owmpVersion < 10)
               {

                   var mw = new MessageWindowAutoHide("系统Window Media Player版本低于10，为了确保视频的正确播放，请升级播放器版本！", type: EMessageType.MessageTypeInformation);
                   mw.Show();
               }
            }
            else
                Log.Info("未找到合适的Window Media Player");
        }

        /// <summary>
        /// Always copies the file into resourcePath and selects with isForTA true, so audio becomes
        /// a MiniSoundPlayer. On success source ends as the copy's path and filename as the
        /// original base name without cleanup. On any failure in the copy block it returns null and
        /// source keeps the original path.
        /// </summary>
        public static UIElement GetFileControlForTA(string path, ref DesignerItemType itemType, ref string source,ref string filename, string resourcePath) 
        {
            source = path;
            filename = Path.GetFileNameWithoutExtension(path);
            string mFileName = GetFileNameWithoutExt(path);
            string mExt = GetFileExt(path);

            string newName;
            UserControl uc;
            try
            {
                // Each run of characters outside ASCII letters, digits, space and U+4E00–U+9FFF
                // becomes one underscore, e.g. "my-file(1)" gives "my_file_1_".
                mFileName = Regex.Replace(mFileName, "[^a-zA-Z0-9\u4e00-\u9fff ]+", "_");
                // Truncation happens before the numeric suffix is added, so the final base name
                // can be longer than 30 characters.
                if (mFileName.Length > 30)
                {
                    mFileName = mFileName.Remove(30);
                }

                // Collision handling: if "photo.png" exists, "photo1.png", "photo2.png" and so on
                // are tried and the first free index is appended to the base name.
                if (File.Exists(resourcePath + "\\" + mFileName + mExt))
                {
                    int index = 1;
                    while (File.Exists(resourcePath + "\\" + mFileName + index + mExt))
                        index++;
                    mFileName += index;

                }
                if (!Directory.Exists(resourcePath))
                {
                    Directory.CreateDirectory(resourcePath);
                }
                // The target name was just checked as free; overwrite only matters if a file
                // appears there before the copy.
                File.Copy(source, resourcePath + "\\" + mFileName + mExt, true);
                newName = mFileName + mExt;
            }
            catch (Exception ex)
            {
                Log.Error("文件插入失败", ex);
                return null;
            }


            // Rebuilt from resourcePath so the displayer is bound to the copy rather than the file
            // the user picked.
            source = resourcePath + "\\" + newName;
            uc = SelectDisplayerForTA(source, ref itemType, true);
            // Only the bare file name is stored; SaveFileControl later writes it as the Content
            // attribute.
            if (uc is IResource)
                (uc as IResource).ResourceName = newName;
            
            return uc;

        }

        /// <summary>
        /// The extension is the text after the last '.' in the whole path, lowercased. A path with
        /// no dot falls to the default branch, and an empty path leaves no split parts, so Last()
        /// throws.
        /// </summary>
        public static UserControl SelectDisplayer(string filepath, ref DesignerItemType itemType,string FileName=null)
        {
            string[] splits = filepath.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            string ext = splits.Last().ToLower();
            switch (ext)
            {
                case "rm":
                case "rmvb":
                case "flv":
                case "avi":
                case "mkv":
                case "wmv":
                case "mp4":
                case "f4v":
                case "mpg":
                case "asf":
                case "webm":
                case "mov":
                case "3gp":
                    // This can show the upgrade popup each time a video control is created.
                    CheckWMPVersion();
                    itemType = DesignerItemType.Media;
                    return new VideoDisplayer(MediaType.Video, new Uri(filepath));
                case "mp3":
                case "wav":
                case "wma":
                case "m4a":
                    itemType = DesignerItemType.Audio;
                    return new SoundDisplayer(new Uri(filepath));

                case "jpg":
                case "jpeg":
                case "bmp":
                case "png":
                case "ico":
                case "gif":
                    itemType = DesignerItemType.Image;
                    // The image control is built without filepath; nothing in this method hands it
                    // the path.
                    return new ImageDisplayer();
                case "swf":
                    itemType = DesignerItemType.Flash;
                    return new FlashDisplayer() { MediaSource = filepath };
                case "html":
                    itemType = DesignerItemType.BroswerType;
                    return new BroswerDisplay(filepath);
                // FileName is optional; null is turned into an empty string before the fallback
                // control is built.
                default:
                    string fileName = string.Empty;
                    if (FileName != null)
                        fileName = FileName;
                    itemType = DesignerItemType.Other;
                    return new OtherSourceDisplay() { FileName = fileName, mPath =filepath };
            }
        }
        /// <summary>
        /// Same mapping as SelectDisplayer except that audio uses MiniSoundPlayer when isForTA is
        /// true, "ico" is not listed and so lands in the default branch, and the default control
        /// always gets an empty FileName.
        /// </summary>
        public static UserControl SelectDisplayerForTA(string filepath, ref DesignerItemType itemType,bool isForTA)
        {
            string[] splits = filepath.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            string ext = splits.Last().ToLower();
            switch (ext)
            {
                case "rm":
                case "rmvb":
                case "flv":
                case "avi":
                case "mkv":
                case "wmv":
                case "mp4":
                case "f4v":
                case "mpg":
                case "asf":
                case "webm":
                case "mov":
                case "3gp":
                    CheckWMPVersion();
                    itemType = DesignerItemType.Media;
                    return new VideoDisplayer(MediaType.Video, new Uri(filepath));
                case "mp3":
                case "wav":
                case "wma":
                case "m4a":
                    if(isForTA)
                    {
                        itemType = DesignerItemType.Audio;
                        return new MiniSoundPlayer(new Uri(filepath));
                    }
                    itemType = DesignerItemType.Audio;
                    return new SoundDisplayer(new Uri(filepath));

                case "jpg":
                case "jpeg":
                case "bmp":
                case "png":
                case "gif":
                    itemType = DesignerItemType.Image;
                    return new ImageDisplayer();
                case "swf":
                    itemType = DesignerItemType.Flash;
                    return new FlashDisplayer() { MediaSource = filepath };
                case "html":
                    itemType = DesignerItemType.BroswerType;
                    return new BroswerDisplay(filepath);
                default:
                    string fileName = string.Empty;
                    itemType = DesignerItemType.Other;
                    return new OtherSourceDisplay() { FileName = fileName, mPath = filepath };
            }
        }

        /// <summary>
        /// Extracts a .tir or .tirx archive into a fresh temp folder,
        /// %TEMP%\WelneVel\H5UnZip\&lt;name&gt;_&lt;guid&gt;, and returns the path of index.html
        /// inside it. The Guid makes repeated calls for the same archive extract to separate
        /// folders; a wrong extension or any exception yields an empty string.
        /// </summary>
        private static string UnZip(string tirPath)
        {
            try
            {
                string filepath = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "WelneVel", "H5UnZip", Path.GetFileNameWithoutExtension(tirPath) + "_" + Guid.NewGuid().ToString());

                // Compared after ToLower, so "lesson.TIRX" is accepted; only the last
                // dot-separated part of the file name counts.
                if (Path.GetFileName(tirPath).Split('.').Last().ToLower().Equals("tir") == false && Path.GetFileName(tirPath).Split('.').Last().ToLower().Equals("tirx") == false)
                {
                    Log.Error("文件格式有误.tir(tirx)格式");
                    return string.Empty;
                }
                ZiplibHelper.UnZipFile(tirPath, filepath, GlobalConstantCU.ZipTirPwd);
                // The returned path is not checked for existence.
                return (Path.Combine(filepath, "index.html"));
            }
            catch (Exception ex)
            {
                Log.Error("解压Tir失败：" + ex);
                return string.Empty;
            }
        }
      
        /// <summary>
        /// 通过control 保存所有需要保存的信息
        /// </summary>
        public static XElement SaveFileControl(UserControl uc)
        {
            //保存文件本身的信息
            XElement fileNode = new XElement("File");
            
            try
            {
                // If uc does not implement IResource, the cast gives null and the property access
                // throws. Such controls therefore reach the catch block, which tries the
                // IFileModel in DataContext instead.
                if (uc != null && (uc as IResource).ResourceName != null )
                {
                    // A Flash control is deselected before its name is recorded.
                    if(uc is FlashDisplayer)
                    {
                        (uc as FlashDisplayer).UnSelected();
                    }
                    if(uc is IResource)
                        fileNode.Add(new XAttribute("Content", (uc as IResource).ResourceName));
                }                
            }
            catch (Exception ex)
            {
                Log.Error("在保存文件控件时出错，试图用另外一种方法保存", ex);
                if (uc is IFileControl)
                {
                    var fileControl = uc.DataContext as IFileModel;
                    if (fileControl != null)
                        fileNode.Add(new XAttribute("Content", fileControl.SourceName));
                }
            }
            // The element has no Content attribute when uc is null, ResourceName is null, or the
            // fallback finds no model.
            return fileNode;
        }

        /// <summary>
        /// 检查资源文件，避免重复
        /// </summary>
        private static bool CheckSource(string source, XmlNode xn)
        {
            // Returns false at the first child whose "source" attribute equals source, and true
            // when none match, including when there are no children.
            foreach (var obj in xn.ChildNodes)
            {
                XmlElement xe = obj as XmlElement;
                if (xe.GetAttribute("source").ToString() == source)
                    return false;
            }
            return true;
        }

        public static string GetFileNameWithExt(string path)
        {
            return Path.GetFileName(path);
        }
        public static string GetFileNameWithoutExt(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }
        /// <summary>
        /// The result keeps the leading dot, e.g. ".mp4", which is why callers append it straight
        /// after the base name.
        /// </summary>
        public static string GetFileExt(string path)
        {
            return Path.GetExtension(path);
        }
        /// <summary>
        /// Subscribes the deletion handler, links an IFileControl to its DesignerItem and turns off
        /// copying for the item.
        /// </summary>
        public static void SetFileParent(UIElement ui, DesignerItem di,DesignerItemType dit)
        {
            di.Deleted += new EventHandler(di_Deleted);
            IFileControl uif = ui as IFileControl;
            if (uif != null) 
                uif.ParentItem = di;
            di.CanCopy = false;//不允许复制
        }

        static void di_Deleted(object sender, EventArgs e)
        {
            DesignerItem item = sender as DesignerItem;          
            // Unsubscribing first means the release runs at most once per item, even if Deleted is
            // raised again.
            item.Deleted -= di_Deleted;
            if(item.Content is IDeleteRelease)
                (item.Content as IDeleteRelease).ReleaseObject();
        }

        public static IElementControl GetOldControl(string filepath, DesignerItemType itemType)
        {
            // itemType is passed by value here, so the type chosen by SelectDisplayer is
            // discarded. The result is null when the control is not an IElementControl.
            return SelectDisplayer(filepath,ref itemType) as IElementControl;
        }



        public static void ResetCourseFile()
        {
            
        }
            
        public static void ClearResources()
        {
            // GC.Collect() already collects every generation; the second call runs another
            // generation-2 collection.
            GC.Collect();
            GC.Collect(2);
        }

        /// <summary>
        /// 制作讲课包的时候实时播控双开时，换页调用
        /// </summary>
        public static void StopAllMedias(IEnumerable<DesignerItem> dilist)
        {
            foreach (var di in dilist)
            {
                // Items whose content does not implement IPlayStop are skipped.
                IPlayStop ips = di.Content as IPlayStop;
                if (ips != null) 
                    ips.StopAtPlayMode();
            }
        }


        #endregion

        #region 兼容多实时播控
        public static void LoadResource(UserControl uc)
        {
        }
        /// <summary>
        /// Uses the same naming steps as the other insert paths but copies nothing. The returned
        /// source names a location in resourcePath that this method does not fill, and the control
        /// is always a ResourceDisplay, whatever the extension.
        /// </summary>
        public static UIElement GetFileControlByJXB(string path, ref DesignerItemType itemType, ref string source, ref string filename, string resourcePath)
        {
            source = path;
            filename = Path.GetFileNameWithoutExtension(path);
            string mFileName = GetFileNameWithoutExt(path);
            string mExt = GetFileExt(path);
            string newName;
            try
            {
                mFileName = Regex.Replace(mFileName, "[^a-zA-Z0-9\u4e00-\u9fff ]+", "_");
                if (mFileName.Length > 30)
                {
                    mFileName = mFileName.Remove(30);
                }
                if (File.Exists(resourcePath + "\\" + mFileName + mExt))
                {
                    int index = 1;
                    while (File.Exists(resourcePath + "\\" + mFileName + index + mExt))
                        index++;
                    mFileName += index;

                }
                if (!Directory.Exists(resourcePath))
                {
                    Directory.CreateDirectory(resourcePath);
                }
                newName = mFileName + mExt;
            }
            catch (Exception ex)
            {
                Log.Error("文件插入失败", ex);
                return null;
            }
           
            source = resourcePath + "\\" + newName;
            UserControl uc = SelectDisplayerByJXB(source, ref itemType);
            if (uc is IResource)
                (uc as IResource).ResourceName = newName;
            return uc;

        }

        /// <summary>
        /// Ignores the extension entirely and always reports DesignerItemType.ResourceType.
        /// </summary>
        public static UserControl SelectDisplayerByJXB(string filepath, ref DesignerItemType itemType, string FileName = null)
        {           
            string fileName = string.Empty;
            if (FileName != null)
                fileName = FileName;
            //为了能在软件找找到资源，新增itemType
            itemType = DesignerItemType.ResourceType;
            return new ResourceDisplay() { FileName = fileName, mPath = filepath }; 
        }
        #endregion

        public static UIElement GetFileControlForUrl(string path, ref DesignerItemType itemType)
        {
            //需截取出纯url地址，忽略（部分）广告信息
            var purifiedUrl = Utils.GetValidUrl(path);
            // Any text before the cleaned URL becomes the title, e.g. "Docs " followed by the URL
            // gives Title "Docs ". With nothing before it, the URL itself is used as the title.
            // itemType is never assigned here.
            var index = path.IndexOf(purifiedUrl);
            var title = path.Substring(0, index);
            return new UrlDisplayer()
            {
                Url = purifiedUrl,
                Title = string.IsNullOrEmpty(title) ? purifiedUrl : title
            };
        }

        /// <summary>
        /// Unlike GetFileControlForTA, the File.Copy calls sit outside the try block, so a copy
        /// failure reaches the caller as an exception instead of a null result.
        /// </summary>
        public static UIElement GetFileControl(string path, ref DesignerItemType itemType, ref string source, ref string filename, string resourcePath)
        {
            source = path;
            filename = Path.GetFileNameWithoutExtension(path);
            string mFileName = GetFileNameWithoutExt(path);
            string mExt = GetFileExt(path);
            string newName;
            try
            {
                mFileName = Regex.Replace(mFileName, "[^a-zA-Z0-9\u4e00-\u9fff ]+", "_");
                if (mFileName.Length > 30)
                {
                    mFileName = mFileName.Remove(30);
                }
                if (File.Exists(resourcePath + "\\" + mFileName + mExt))
                {
                    int index = 1;
                    while (File.Exists(resourcePath + "\\" + mFileName + index + mExt))
                        index++;
                    mFileName += index;

                }
                if (!Directory.Exists(resourcePath))
                {
                    Directory.CreateDirectory(resourcePath);
                }
            }
            catch (Exception ex)
            {
                Log.Error("文件插入失败", ex);
                return null;
            }
            // Built after the try block, so it includes any numeric suffix chosen for a free name.
            newName = mFileName + mExt;
            // Video files are copied into the resource folder too, but source stays the original
            // path; ResourceName gets the cleaned unique name of the copy.
            if(!IsVideo(mExt.Trim(new char[]{'.'})))
            {
                File.Copy(source, resourcePath + "\\" + mFileName + mExt, true); 
                source = resourcePath + "\\" + newName;
            }
            else
            {
                File.Copy(source, resourcePath + "\\" + newName, true);
                source = path;
            }
            // For video, source is still the user's original path, so the VideoDisplayer plays
            // that file.
            UserControl uc = SelectDisplayer(source, ref itemType);
            if (uc is IResource)
                (uc as IResource).ResourceName = newName;
            return uc;
        }

        /// <summary>
        /// 检测是否是视频类型
        /// </summary>
        public static bool IsVideo(string ext)
        {
            switch (ext.Trim(new char[]{'.'}).ToLower())
            {
                    case "rm":
                    case "rmvb":
                    case "flv":
                    case "avi":
                    case "mkv":
                    case "wmv":
                    case "mp4":
                    case "f4v":
                    case "mpg":
                    case "asf":
                    case "webm":
                    case "mov":
                    case "3gp":
                    return true;
            }
            return false;
        }
    }
}
