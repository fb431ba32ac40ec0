/*
 * Opens the app's LiteDB database under the common application data folder. A background task then
 * migrates course data from an older JSON config into it and resolves the storage and export
 * folders. InitAsync must run first, because it sets DB, which every other member uses, and it
 * starts InitTask. That task's work depends on GetConfig and SaveConfig, a key/value store kept in
 * a Config collection. The migration reads the old config.json into JArray40 and inserts an
 * EditorModel for each entry whose Id is not yet stored, copying thumbnail files on disk.
 * DeleteOldById later removes an entry from that array and rewrites the JSON file.
 */
using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Common
{
    public static class LiteDBW
    {
        /// <summary>
        /// Set once by InitAsync and null until then, so SaveConfig, GetConfig and the migration
        /// all depend on InitAsync having run.
        /// </summary>
        public static LiteRepository DB { get; private set; }
        /// <summary>
        /// Completes once the migration and folder setup have run, so callers that need
        /// App.BaseEditFolder or App.BaseExportFolder can await it.
        /// </summary>
        public static Task InitTask;
        /// <summary>
        /// The parsed old config.json, kept after migration so DeleteOldById can edit and rewrite
        /// it; it stays null when no old config was found.
        /// </summary>
        public static JArray JArray40;

        /// <summary>
        /// Runs synchronously up to opening the database; only the migration and folder setup run
        /// on InitTask. Any failure while opening the database is logged, shows a message dialog
        /// and ends the process with exit code 0.
        /// </summary>
        public static void InitAsync()
        {
            try
            {
                #region 使用新的41版数据库

                // CreateFolderIfNotExist is used here as returning the folder path, which the two
                // database file names are then joined to.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData).PathCombine("微课通").CreateFolderIfNotExist();
                var oldDBPath = path.PathCombine("data.db");
                var newDBPath = path.PathCombine("data_421.db");
                // The copy happens only when data_421.db does not exist yet; once it does, data.db
                // is left untouched and no longer read.
                if (!File.Exists(newDBPath) && File.Exists(oldDBPath))
                {
                    File.Copy(oldDBPath, newDBPath);
                }

                // Upgrade: a data file written by LiteDB 4 is converted to the LiteDB 5 format on open.
                DB = new LiteRepository($"Filename={newDBPath};Upgrade=true");

                #endregion
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex.ToString());
                AppCenter.TrackException(ex);
                Singleton<InfoWindow>.Instance.InfoText = $"程序启动失败\r\n{ex.Message}";
                Singleton<InfoWindow>.Instance.OKText = "确定";
                Singleton<InfoWindow>.ShowDialog();
                // Exiting here means the Task.Run below never starts with a null DB.
                Environment.Exit(0);
            }

            InitTask = Task.Run(() =>
            {
                // A database at UserVersion 41 has all its EditorModel documents deleted before
                // being marked 42, so the JSON migration that follows rebuilds them; at 42 nothing
                // is deleted.
                if (DB.Database.UserVersion == 41)
                {
                    DB.DeleteMany<EditorModel>(m => true);
                    DB.Database.UserVersion = 42;
                }
                // The migration runs on every start, not once; ids already stored are skipped
                // inside _40JsonTo41.
                _Migrate40To42();
                DB.Database.UserVersion = 42;

                // Runs after the migration because _Migrate40To42 may save StorageFolder as the
                // drive where the old config was found, and this step builds on that value.
                _SetStoreFolder();
            });
        }


        #region 兼容更新

        /// <summary>
        /// Resolves the data root in this order: the saved StorageFolder, else the disk
        /// FFmpegTool.ChooseMaxSpaceDisk returns, else the application base directory if that call
        /// throws. The edit folder is always derived from the root, while the export folder keeps
        /// any saved value.
        /// </summary>
        private static void _SetStoreFolder()
        {
            var storagePath = GetConfig("StorageFolder");
            string basePath = null;

            if (string.IsNullOrEmpty(storagePath))
            {
                //没找到物理硬盘数据目录，则新建
                try
                {
                    basePath = FFmpegTool.ChooseMaxSpaceDisk();
                }
                catch (Exception ex)
                {
                    Logger.Log.Info($"数据目录设置失败，将使用安装目录。错误信息：{ex.Message}");
                    basePath = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
            else
            {
                basePath = storagePath;
            }

            // Saved even when unchanged, so later starts take the else branch above.
            SaveConfig("StorageFolder", basePath);
            App.BaseEditFolder = basePath.PathCombine("微课通编辑").CreateFolderIfNotExist();
            var exportPath = GetConfig("ExportFolder");
            if (string.IsNullOrEmpty(exportPath))
            {
                App.BaseExportFolder = basePath.PathCombine("微课通导出").CreateFolderIfNotExist();
                SaveConfig("ExportFolder", App.BaseExportFolder);
            }
            else
            {
                App.BaseExportFolder = exportPath;
            }

            //目录授权
            App.BaseEditFolder.AddEveryoneSecurity();
        }

        /// <summary>
        /// Locates the old config.json and hands it to _40JsonTo41. With no StorageFolder saved, it
        /// scans fixed, ready drives not matched by the removable list, takes the first one holding
        /// the config file and saves that drive root as StorageFolder; otherwise it looks directly
        /// under the saved folder.
        /// </summary>
        private static void _Migrate40To42()
        {
            var storagePath = GetConfig("StorageFolder");
            string jsonPath = string.Empty;
            bool isFirst = false;

            //第一次执行
            if (storagePath == null)
            {
                Logger.Log.Info("storageConfig不存在，尝试查找40版本配置文件");
                var drives = DriveInfo.GetDrives();
                var remove = FFmpegTool.GetRemoveableDisk();
                foreach (var d in drives)
                {
                    // A drive is skipped when any entry of the removable list is a substring of
                    // its Name.
                    if (d.DriveType == DriveType.Fixed && d.IsReady
                        && string.IsNullOrEmpty(remove.FirstOrDefault(r => d.Name.Contains(r))))
                    {
                        string path = d.Name.PathCombine("微课通编辑").PathCombine("config.json");
                        if (File.Exists(path))
                        {
                            jsonPath = path;
                            isFirst = true;
                            SaveConfig("StorageFolder", d.Name);
                            break;
                        }
                    }
                }
            }
            else
            {
                jsonPath = storagePath.PathCombine("微课通编辑").PathCombine("config.json");
            }

            // When nothing was found, or the file is missing under the saved folder, no migration
            // happens and JArray40 stays null.
            if (string.IsNullOrEmpty(jsonPath) || !File.Exists(jsonPath))
            {
                return;
            }

            // A failure reading or parsing the whole file is logged and swallowed, so startup
            // still goes on to _SetStoreFolder.
            try
            {

                if (isFirst)
                {
                    Logger.Log.Info($"找到40版本配置文件：{jsonPath}，第一次开始数据迁移");
                }
                else
                {
                    Logger.Log.Info($"找到40版本配置文件：{jsonPath}，检查并合并数据至41版");
                }
                _40JsonTo41(jsonPath);
                Logger.Log.Info($"完成4.0至4.1版数据检查并迁移");

            }
            catch (Exception e)
            {
                Logger.Log.Error($"Migrate40To41方法异常：{e.ToString()}");
            }

        }

        /// <summary>
        /// Maps each JSON entry field by field onto a new EditorModel and inserts it, casting enum
        /// fields from their stored integers. Each entry has its own try, so a bad entry is logged
        /// as a warning and skipped without insertion, and the loop moves on.
        /// </summary>
        private static void _40JsonTo41(string jsonPath)
        {
            var dir = Path.GetDirectoryName(jsonPath);
            var text = File.ReadAllText(jsonPath, System.Text.Encoding.UTF8);
            JArray40 = JArray.Parse(text);

            foreach (var j in JArray40)
            {
                try
                {
                    var id = j.Value<string>("Id");
                    // Skipping ids already stored keeps the run at every start from inserting
                    // duplicates.
                    if (DB.Database.GetCollection<EditorModel>().FindById(id) != null)
                    {
                        continue;
                    }

                    var m = new EditorModel();
                    m.Id = id;
                    // Each course's files live in a subfolder named by its id, next to
                    // config.json.
                    var directory = dir.PathCombine(m.Id);
                    m.Name = j.Value<string>("Name");
                    Logger.Log.Info($"开始迁移课件至41版，ID({m.Id}),Name({m.Name ?? "未命名"})");
                    m.ModifyTime = j.Value<DateTime>("ModifyTime");
                    m.IsUseTextWatermark = j.Value<bool>("IsUseTextWatermark");
                    m.TextWatermarkPosition = (WatermarkPosition)j.Value<int>("TextWatermarkPosition");
                    m.IsUseTextBackground = j.Value<bool>("IsUseTextBackground");
                    m.WatermarkText = j.Value<string>("WatermarkText");
                    m.WatermarkFontSize = j.Value<int>("WatermarkFontSize");
                    m.WatermarkColor = j.Value<string>("WatermarkColor");
                    m.IsUseImageWatermark = j.Value<bool>("IsUseImageWatermark");
                    m.ImageWatermarkPosition = (WatermarkPosition)j.Value<int>("ImageWatermarkPosition");
                    m.WatermarkPath = j.Value<string>("WatermarkPath");
                    m.Author = j.Value<string>("Author");
                    m.ExportVideoType = (ExportVideoType)j.Value<int>("ExportVideoType");
                    m.IsUseHeader = j.Value<bool>("IsUseHeader");
                    m.HeaderSelectedIndex = j.Value<int>("HeaderSelectedIndex");
                    m.HeaderGeneratedName = j.Value<string>("HeaderGeneratedName");
                    m.HeaderStyleIndex = j.Value<int>("HeaderStyleIndex");

                    var musicPath = j.Value<string>("MusicPath");
                    // The single old music track becomes the only entry in CutMusicList, and only
                    // when a path is present.
                    if (!string.IsNullOrEmpty(musicPath))
                    {
                        var cut = new CutAudioModel { FileName = musicPath, Volume = j.Value<double>("MusicVolume") };
                        m.CutMusicList.Add(cut);
                    }

                    //片头数据很少，直接反序列化
                    var headers = JsonConvert.DeserializeObject<List<HeaderModel>>(j.Value<JArray>("HeaderList").ToString());
                    headers.ForEach(h => { m.HeaderList.Add(h); });

                    //本地视频列表更新，缩略图文件名修改
                    var localVideoArray = j.Value<JArray>("LocalVideoList");
                    foreach (var v in localVideoArray)
                    {
                        var lv = new LocalVideo()
                        {
                            FileName = v.Value<string>("FileName"),
                            Duration = v.Value<int>("Duration"),
                            Rotate = v.Value<int>("Rotate"),
                            Width = v.Value<int>("Width"),
                            Height = v.Value<int>("Height"),
                        };
                        m.LocalVideoList.Add(lv);

                        // The thumbnail is copied from the file named by the old CutThumbnailPath
                        // to the name LocalVideo.ThumbnailPath gives, and only when that target
                        // does not exist yet.
                        var newThi = directory.PathCombine("LocalVideo").PathCombine(lv.ThumbnailPath);
                        if (!File.Exists(newThi))
                        {
                            File.Copy(directory.PathCombine("LocalVideo").PathCombine(v.Value<string>("CutThumbnailPath")),
                                newThi, true);
                        }
                    }

                    //剪切视频集合更新
                    var cutVideoArray = j.Value<JArray>("CutVideoList");
                    // Running sum of earlier clip durations. The old StartPosition moves to
                    // OriginStartPosition, and StartPosition is recomputed so the clips sit end to
                    // end. For example, durations 5000, 3000 and 2000 give starts of 0, 5000 and
                    // 8000.
                    int start = 0;
                    foreach (var c in cutVideoArray)
                    {
                        var cv = new CutVideoModel
                        {
                            FileName = c.Value<string>("FileName"),
                            Duration = c.Value<int>("Duration"),
                            OriginDuration = c.Value<int>("OriginDuration"),
                            OriginStartPosition = c.Value<int>("StartPosition"),
                            Rotate = c.Value<int>("Rotate"),
                            Width = c.Value<int>("Width"),
                            Height = c.Value<int>("Height"),
                            StartPosition = start
                        };
                        var path = directory.PathCombine("LocalVideo").PathCombine(cv.FileName);
                        // IsDetached is true for any return from Vike_CheckContainAudio other than
                        // 1.
                        cv.IsDetached = FFmpegTool.Vike_CheckContainAudio(path) != 1;
                        m.CutVideoList.Add(cv);
                        start += c.Value<int>("Duration");
                    }

                    DB.Insert(m);
                }
                catch (Exception e)
                {
                    Logger.Log.Warning($"40版本数据迁移异常：{e.ToString()}");
                }
            }
        }

        /// <summary>
        /// 兼容性更新，为后续版本4.1数据更新做数据支持
        /// </summary>
        public static void DeleteOldById(string id)
        {
            // Does nothing when no old config was loaded during this run.
            if (JArray40 == null)
            {
                return;
            }

            try
            {
                JToken deleteToken = null;
                // The whole array is scanned, so if several entries share the id only the last
                // match is removed.
                foreach (var j in JArray40)
                {
                    if (string.Equals(j.Value<string>("Id"), id))
                    {
                        deleteToken = j;
                    }
                }
                if (deleteToken != null)
                {
                    // The file is rewritten compactly, without indentation, under the current
                    // StorageFolder.
                    JArray40.Remove(deleteToken);
                    //40版config写入
                    File.WriteAllText(GetConfig("StorageFolder").PathCombine("微课通编辑").PathCombine("config.json"), JArray40.ToString(Formatting.None));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                Logger.Log.Error($"DeleteOldById({id})异常：{ex.ToString()}");
            }
        }

        #region 数据库Config操作

        /// <summary>
        /// One document per key, with Key as the LiteDB id, so a key holds at most one value.
        /// </summary>
        private class Config
        {
            [BsonId]
            public string Key { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Insert-or-update by key: a missing key inserts a new document, and an existing one has
        /// its Value replaced.
        /// </summary>
        public static void SaveConfig(string key, string value)
        {
            var exist = DB.Database.GetCollection<Config>().FindById(key);
            if (exist == null)
            {
                DB.Insert(new Config { Key = key, Value = value });
            }
            else
            {
                exist.Value = value;
                DB.Update(exist);
            }
        }

        /// <summary>
        /// Returns null both when the key is missing and when the stored Value is null.
        /// </summary>
        public static string GetConfig(string key)
        {
            var config = DB.Database.GetCollection<Config>().FindById(key);
            return config?.Value;
        }

        #endregion

        #endregion
    }
}
