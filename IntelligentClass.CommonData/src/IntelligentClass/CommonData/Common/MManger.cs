/*
 * Passes one byte array per key between processes through a named memory-mapped file, guarded by a
 * named mutex built from the same key. Read and Write each lazily create and cache that pair per
 * key, take the mutex, and share one layout: a 4-byte length followed by the compressed payload,
 * where a length of 0 means no data. Errors are logged and swallowed, so Read returns null and
 * Write does nothing on failure.
 */
using IntelligentClass.Logger;
using System;
using System.Collections.Concurrent;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace IntelligentClass.CommonData.Common
{
    internal class MManger
    {
        /// <summary>
        /// Payload capacity of 20 MiB (20 × 1024 × 1024); the mapping adds sizeof(int) for the
        /// length prefix.
        /// </summary>
        private const int MaxLength = 20971520;

        /// <summary>
        /// Per-process cache of the mapping and mutex for each key, so handles are opened once per
        /// key.
        /// </summary>
        static ConcurrentDictionary<string, MModel> _mDic = new ConcurrentDictionary<string, MModel>();

        internal static byte[] Read(string key)
        {
            if (!_mDic.TryGetValue(key, out MModel model))
            {
                model = new MModel()
                {
                    MemoryMappedFile = MemoryMappedFile.CreateOrOpen("MemoryMappedFile_TY_CommonLogin_" + key, MaxLength + sizeof(int)),
                    Mutex = new Mutex(false, "TY_CommonLogin_" + key + "_ReadWriteLock")
                };
                // If another thread added the key first, TryAdd fails and this call goes on with
                // its own instance.
                _mDic.TryAdd(key, model);
            }

            var memoryMappedFile = model.MemoryMappedFile;
            var mutex = model.Mutex;
            try
            {
                mutex.WaitOne();
                using (var viewAccessor = memoryMappedFile.CreateViewAccessor())
                {
                    // The first four bytes hold the compressed length written by Write.
                    var messageLen = viewAccessor.ReadInt32(0);
                    // Zero or a negative value means the slot was cleared or never written, so
                    // null is returned.
                    if (messageLen > 0)
                    {
                        byte[] messageBytes = new byte[messageLen];
                        viewAccessor.ReadArray(sizeof(int), messageBytes, 0, messageLen);
                        // Write stores compressed bytes, so they are decompressed before
                        // returning.
                        return messageBytes.ToDecompressBytes();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log<Default>.Error($"MManger.Read数据读取失败，异常：{ex}");
                return null;
            }
            finally
            {
                // Release is attempted even when WaitOne did not succeed; the empty catch absorbs
                // the exception thrown when this thread does not own the mutex.
                try
                {
                    mutex.ReleaseMutex();
                }
                catch { }
            }
        }

        internal static void Write(string key, byte[] messageBytes)
        {
            if (!_mDic.TryGetValue(key, out MModel model))
            {
                model = new MModel()
                {
                    MemoryMappedFile = MemoryMappedFile.CreateOrOpen("MemoryMappedFile_TY_CommonLogin_" + key, MaxLength + sizeof(int)),
                    Mutex = new Mutex(false, "TY_CommonLogin_" + key + "_ReadWriteLock")
                };
                _mDic.TryAdd(key, model);
            }

            var memoryMappedFile = model.MemoryMappedFile;
            var mutex = model.Mutex;
            try
            {
                mutex.WaitOne();
                using (var viewAccessor = memoryMappedFile.CreateViewAccessor())
                {
                    if (messageBytes == null)
                    {
                        // A null message writes length 0, which Read reports as null.
                        viewAccessor.Write(0, 0);
                    }
                    else
                    {
                        messageBytes = messageBytes.ToCompressBytes();
                        // Length and bytes are both written while the mutex is held, so a reader
                        // that also takes it never sees one without the other.
                        viewAccessor.Write(0, messageBytes.Length);
                        viewAccessor.WriteArray(sizeof(int), messageBytes, 0, messageBytes.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Log<Default>.Error($"MManger.Write数据写入失败，异常：{ex}");
            }
            finally
            {
                try
                {
                    mutex.ReleaseMutex();
                }
                catch { }
            }
        }
    }

    internal class MModel
    {
        internal MemoryMappedFile MemoryMappedFile { get; set; }

        internal Mutex Mutex { get; set; }
    }
}
