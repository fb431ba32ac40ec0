/*
 * Keeps track of partly received files in one root directory, keyed by lower-cased MD5, and saves
 * that record as GB2312 JSON in a config file in the same directory. The constructor loads the
 * saved JSON, or starts with an empty cache if there is none or it cannot be parsed.
 * UpdateFileCache registers a file and its cache path. WriteFileData then appends chunks at the
 * entry's received offset, GetFileCacheInfo reports size, progress and path, and FlushCache writes
 * the state back. After construction every public method works under one lock, so the dictionary
 * and the received counters are shared across threads. A file must be registered through
 * UpdateFileCache before WriteFileData stores any of its data.
 */
namespace TELNERIO.MobileTerminal.FileTransfer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using TELNERIO.Toolkit.Serialize;

    /// <summary>
    /// 文件缓存管理器
    /// </summary>
    public class FileCacheManager
    {
        /// <summary>
        /// One cached file: its declared size, the bytes written so far and the path the bytes go
        /// to. HasReceivedSize is also the offset where the next chunk is written.
        /// </summary>
        internal class FileCacheItem
        {
            /// <summary>
            /// 文件的MD5
            /// </summary>
            public string MD5 { get; private set; }
            /// <summary>
            /// 文件字节大小
            /// </summary>
            public uint FileSize { get; private set; }
            /// <summary>
            /// 已接收到的字节
            /// </summary>
            public uint HasReceivedSize { get; set; }
            /// <summary>
            /// 本地缓存文件的绝对路径
            /// </summary>
            public string LocalFilePath { get; set; }
            /// <summary>
            ///  本地发送文件列表
            /// </summary>
            public List<string> LocalFilePathList { get; private set; }

            public FileCacheItem(string mD5, uint fileSize, string filePath)
            {
                MD5 = mD5;
                FileSize = fileSize;
                HasReceivedSize = 0;
                LocalFilePath = filePath;
                LocalFilePathList = new List<string>();
            }
        }

        /// <summary>
        /// The object saved to and loaded from the config file. Its dictionary key is the
        /// lower-cased MD5.
        /// </summary>
        internal class FileCacheInfo
        {
            /// <summary>
            /// 文件MD5与本地文件状态列表
            /// </summary>
            public Dictionary<string, FileCacheItem> FileCacheDic { get; private set; }

            public FileCacheInfo()
            {
                FileCacheDic = new Dictionary<string, FileCacheItem>();
            }
        }

        /// <summary>
        /// 文件缓存配置的文件名称
        /// </summary>
        private const string configFileName = "FileCache.config";
        /// <summary>
        /// 文件编缓存信息
        /// </summary>
        private FileCacheInfo fileCacheInfo;
        /// <summary>
        /// 根目录
        /// </summary>
        private string rootDirectory = string.Empty;
        /// <summary>
        /// 缓存配置文件的路径
        /// </summary>
        private string configFilePath = string.Empty;
        /// <summary>
        /// 同步锁
        /// </summary>
        private object innerSynlock = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rootDirectory"></param>
        public FileCacheManager(string rootDirectory)
        {
            // The root must exist before the OpenOrCreate below, or creating the config file would
            // fail.
            if (!Directory.Exists(rootDirectory))
            {
                Directory.CreateDirectory(rootDirectory);
            }

            this.rootDirectory = rootDirectory;
            this.configFilePath = Path.Combine(this.rootDirectory, configFileName);

            // OpenOrCreate makes an empty config file on first use. FlushCache opens it later with
            // Truncate, which needs the file to exist already.
            using (FileStream stream = new FileStream(configFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // An empty config file skips parsing and falls through to a fresh FileCacheInfo.
                if (stream.Length > 0)
                {
                    byte[] cacheInfoData = new byte[stream.Length];
                    stream.Read(cacheInfoData, 0, (int)stream.Length);
                    // Uses the same GB2312 encoding as FlushCache, so text written there reads
                    // back unchanged here.
                    string cacheInfoJson = Encoding.GetEncoding("GB2312").GetString(cacheInfoData);

                    try
                    {
                        // A parse failure is swallowed and leaves fileCacheInfo null, so corrupt
                        // JSON gives an empty cache below instead of a failed constructor.
                        this.fileCacheInfo = Toolkit.Serialize.JsonSerializer.DeSerialize<FileCacheInfo>(cacheInfoJson);
                    }
                    catch
                    {
                    }
                }
            }

            if (this.fileCacheInfo == null)
            {
                this.fileCacheInfo = new FileCacheInfo();
            }
        }

        /// <summary>
        /// 更新指定文件的缓存信息
        /// </summary>
        /// <param name="fileMd5"></param>
        /// <param name="fileTotalSize"></param>
        public void UpdateFileCache(string fileMd5, uint fileTotalSize)
        {
            // Every method lower-cases the MD5, so keys that differ only in case name the same
            // entry.
            string lowerFileMd5 = fileMd5.ToLower();

            lock (innerSynlock)
            {
                // The cache file is named by the MD5 itself, directly under the root; for root R
                // and md5 "ab12" the path is R\ab12.
                string localFilePath = Path.Combine(this.rootDirectory, lowerFileMd5);

                // If the MD5 used as a file name resolves outside the root or onto the config
                // file, nothing is registered. Later WriteFileData and GetFileCacheInfo calls for
                // that MD5 then find no entry.
                if (!IsCacheFilePath(localFilePath))
                {
                    return;
                }

                // An existing entry keeps its size and received count, so a transfer that is
                // started again continues where it stopped; fileTotalSize is only used for new
                // entries.
                if (!this.fileCacheInfo.FileCacheDic.ContainsKey(lowerFileMd5))
                {
                    this.fileCacheInfo.FileCacheDic[lowerFileMd5] = new FileCacheItem(lowerFileMd5, fileTotalSize, localFilePath);
                }

                // The path is set again even for an existing entry, so entries loaded from the
                // config point at the current root.
                this.fileCacheInfo.FileCacheDic[lowerFileMd5].LocalFilePath = localFilePath;
            }
        }

        /// <summary>
        /// 判断路径是否位于根目录之内且不是缓存配置文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool IsCacheFilePath(string path)
        {
            // Trailing separators are trimmed and exactly one is appended, so the prefix test
            // matches R\x but not a sibling folder such as R2\x; case is ignored.
            string rootFullPath = Path.GetFullPath(this.rootDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);

            return fullPath.StartsWith(rootFullPath, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(fullPath, Path.GetFullPath(this.configFilePath), StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// 写入指定文件MD5的数据
        /// </summary>
        /// <param name="fileMd5"></param>
        /// <param name="fileData"></param>
        public void WriteFileData(string fileMd5, byte[] fileData)
        {
            string lowerFileMd5 = fileMd5.ToLower();

            // Null or empty chunks are dropped before the lock is taken.
            if (fileData == null || fileData.Length == 0)
            {
                return;
            }

            uint dataLength = (uint)fileData.Length;

            lock (innerSynlock)
            {
                // Data for an MD5 that was never registered is discarded without notice.
                if (!this.fileCacheInfo.FileCacheDic.ContainsKey(lowerFileMd5))
                {
                    return;
                }

                FileCacheItem fileCacheItem = this.fileCacheInfo.FileCacheDic[lowerFileMd5];

                // A chunk that would pass the declared size is dropped whole, not cut short; with
                // FileSize 100 and 90 received, a 20-byte chunk is skipped and the count stays 90.
                if (fileCacheItem.HasReceivedSize + dataLength <= fileCacheItem.FileSize)
                {
                    using (FileStream stream = new FileStream(fileCacheItem.LocalFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        // OpenOrCreate creates the file on the first chunk. Seeking to the
                        // received count writes the chunks back to back in the order they arrive.
                        stream.Seek(fileCacheItem.HasReceivedSize, SeekOrigin.Begin);
                        stream.Write(fileData, 0, (int)dataLength);
                    }

                    // The counter moves only after the write returns, so a throwing write leaves
                    // it unchanged.
                    fileCacheItem.HasReceivedSize += dataLength;
                }
            }
        }

        /// <summary>
        /// 获取指定文件的缓存信息
        /// </summary>
        /// <param name="fileMd5"></param>
        /// <param name="fileTotalSize"></param>
        /// <param name="fileHasReceivedSize"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool GetFileCacheInfo(string fileMd5, ref uint fileTotalSize, ref uint fileHasReceivedSize, ref string filePath)
        {
            string lowerFileMd5 = fileMd5.ToLower();

            lock (innerSynlock)
            {
                if (!this.fileCacheInfo.FileCacheDic.ContainsKey(lowerFileMd5))
                {
                    // On a miss the ref arguments are left untouched, so callers keep their
                    // starting values.
                    return false;
                }

                FileCacheItem fileCacheItem = this.fileCacheInfo.FileCacheDic[lowerFileMd5];
                fileTotalSize = fileCacheItem.FileSize;
                fileHasReceivedSize = fileCacheItem.HasReceivedSize;
                filePath = fileCacheItem.LocalFilePath;
                return true;
            }
        }

        /// <summary>
        /// 刷新文件缓存信息
        /// </summary>
        public void FlushCache()
        {
            lock (innerSynlock)
            {
                // Serializing under the lock gives a consistent snapshot, because no write can
                // change a counter halfway through.
                string json = JsonSerializer.Serialize(this.fileCacheInfo);
                byte[] bytes = Encoding.GetEncoding("GB2312").GetBytes(json);

                // Truncate needs an existing file; the constructor's OpenOrCreate makes sure one
                // exists.
                using (FileStream stream = new FileStream(this.configFilePath, FileMode.Truncate, FileAccess.Write))
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }
    }
}
