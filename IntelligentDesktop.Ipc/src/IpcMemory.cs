/*
 * Provides a publish/subscribe layer between processes on top of one shared-memory channel.
 * FireEvent packs a random id, a command string and an optional payload into a frame, encrypts it
 * with AES under a key derived at startup, and hands it to MemoryFileManager. Frames the manager
 * receives come back through _memoryFileManager_MessageReceived; they are decrypted and unpacked
 * in the same field order, then passed to every handler that On registered for that command.
 * Handlers are stored as a weak reference to their target plus the MethodInfo, and Un removes them
 * per subscriber.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IntelligentDesktop.Ipc.MemoryFileImpl;
using WelneVel.CommonUtils.Logger;

namespace IntelligentDesktop.Ipc
{
    public class IpcMemory
    {
        public static IpcMemory Instance = new IpcMemory();
        /// <summary>
        /// The limit is checked on the plain frame, before encryption when sending and after
        /// decryption when receiving.
        /// </summary>
        private const int MaxMessageSize = 1024 * 1024;
        /// <summary>
        /// Set by the constructor of Instance, so it is filled before any static member that reads
        /// it runs.
        /// </summary>
        private static byte[] _AesKey { get; set; }
        private IpcMemory()
        {
            _AesKey = _GenerateAesKey();
            _memoryFileManager.MessageReceived += _memoryFileManager_MessageReceived;
        }
        private void _memoryFileManager_MessageReceived(byte[] encryptBytes)
        {
            // Fields are read in the order FireEvent writes them: id, then command, then payload,
            // which may be null.
            var bytes = encryptBytes.ToAESDecryptBytes(_AesKey);
            if (bytes.Length < 4)
            {
                Log.Error($"接收数据长度 {bytes.Length} 小于4，返回");
                return;
            }

            if (bytes.Length > MaxMessageSize)
            {
                Log.Error($"接收数据长度 {bytes.Length} 大于 {MaxMessageSize}，返回");
                return;
            }

            var ms = new MemoryStream(bytes);
            var id = ms.ReadString1();
            var command = ms.ReadString2();
            var msgBytes = ms.ReadBytes4();

            if (_observerDic.ContainsKey(command))
            {
                Log.Info(
                    $"接收数据 <- ID:{id}，协议：【{command}】，数据：{(msgBytes is null ? "空" : msgBytes.ToUTF8String())}");
                var observerList = _observerDic[command];
                // This is the same per-command lock that On takes while adding, so the list cannot
                // grow while it is enumerated here.
                lock (observerList)
                {
                    observerList.ForEach(item =>
                    {
                        // Each handler runs on its own pool task, so a slow handler does not delay
                        // the others; their order is not fixed, and an exception stays inside that
                        // handler's task.
                        Task.Run(() =>
                        {
                            var (weakReference, methodInfo) = item;
                            if (methodInfo.IsStatic)
                            {
                                methodInfo.Invoke(null, new[] { msgBytes });
                            }
                            else
                            {
                                // An instance handler whose target has been collected is skipped
                                // silently; its entry stays until Un prunes it.
                                if(weakReference.Target != null)
                                    methodInfo.Invoke(weakReference.Target, new[] { msgBytes });
                            }
                        });
                    });
                }
            }
            else
            {
                Log.Info($"接收数据，未注册命令 {command}");
            }
        }

        /// <summary>
        /// The bytes of the Guid are mixed from index 1 on, each with the byte before it, and even
        /// indexes get an extra shift mix. SHA-256 then turns them into 32 bytes. Nothing here
        /// depends on the process, so every process running this code derives the same key, which
        /// is what lets one decrypt what another sent.
        /// </summary>
        private byte[] _GenerateAesKey()
        {
            var keyGuid = new Guid("00000000-0000-0000-0000-000000000000");
            var keyData = keyGuid.ToByteArray();
            for (int i = 1; i < keyData.Length; i++)
            {
                // By C# precedence this is previous | ((current >> 1) ^ current).
                keyData[i] = (byte)(keyData[i - 1] | keyData[i] >> 1 ^ keyData[i]);
                if (i % 2 == 0)
                {
                    keyData[i] = (byte)(keyData[i] >> 1 ^ keyData[i] << 1);
                }
            }

            return keyData.ToSHA256Bytes();
        }

        /// <summary>
        /// Maps a command to its handlers; the dictionary itself is concurrent, but each list is
        /// guarded by locking the list.
        /// </summary>
        private ConcurrentDictionary<string, List<(WeakReference target, MethodInfo method)>> _observerDic =
            new ConcurrentDictionary<string, List<(WeakReference target, MethodInfo method)>>();

        /// <summary>
        /// Every process that uses this class opens the channel under the same name, so they all
        /// share one mapped region and one set of events.
        /// </summary>
        private MemoryFileManager _memoryFileManager = new MemoryFileManager("IntelligentDesktop", MaxMessageSize);

        private static readonly List<object> _closureTargets = new List<object>();

        /// <summary>
        /// A lambda that captures variables has a compiler-generated closure object as its target,
        /// and often only the delegate refers to it. Holding that target weakly alone would let it
        /// be collected and the handler drop out. Adding it to _closureTargets keeps it reachable.
        /// For a static method the target is null.
        /// </summary>
        private static WeakReference _CreateReference(object target)
        {
            if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                lock (_closureTargets)
                {
                    _closureTargets.Add(target);
                }
            }

            return new WeakReference(target);
        }

        /// <summary>
        /// Blocks until the channel's writer turn is free. It throws when the frame exceeds 1 MiB
        /// and returns false when sending fails. The sending process's own reader loop waits on the
        /// same channel, so its own handlers for the command also run.
        /// </summary>
        public static bool FireEvent(string command, byte[] msgBytes = null)
        {
            var id = Guid.NewGuid().ToString("N");
            var ms = new MemoryStream();
            ms.WriteString1(id);
            ms.WriteString2(command);
            ms.WriteBytes4(msgBytes);
            
            var bytes = ms.ToArray();
            if (bytes.Length > MaxMessageSize)
            {
                throw new Exception("发送数据长度不能超过1M");
            }
            Log.Info(
                $"发送数据 -> ID:{id}，协议：【{command}】{command.ToString()}，数据：{(msgBytes is null ? "空" : msgBytes.ToUTF8String())}");
            try
            {
                Instance._memoryFileManager.SendMessage(bytes.ToAESEncryptBytes(_AesKey));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                return false;
            }
        }

        public static void FireEventAsync(string command, byte[] msgBytes = null)
        {
            // The result is discarded, and an oversize exception stays inside the unobserved task.
            _ = Task.Run(() => FireEvent(command, msgBytes));
        }

        /// <summary>
        /// The first registration for a command creates its list. Registering the same target and
        /// method again is ignored.
        /// </summary>
        public static void On(string command, Action<byte[]> action)
        {
            var observerDic = Instance._observerDic;
            if (!observerDic.ContainsKey(command))
            {
                observerDic.TryAdd(command,
                    new List<(WeakReference target, MethodInfo method)>()
                    {
                        (_CreateReference(action.Target), action.Method)
                    });
            }
            else
            {
                var observerList = observerDic[command];
                lock (observerList)
                {
                    var (weakReference, methodInfo) =
                        observerList.FirstOrDefault(item =>
                            item.target.Target == action.Target && item.method == action.Method);
                    // FirstOrDefault yields (null, null) when nothing matches, so any non-null
                    // part means a duplicate.
                    if (weakReference != null || methodInfo != null)
                    {
                        return;
                    }

                    observerList.Add((_CreateReference(action.Target), action.Method));
                }
            }
        }

        public static void Un(string command, object subscriber)
        {
            var observerDic = Instance._observerDic;
            if (!observerDic.ContainsKey(command))
            {
                return;
            }

            // Removes this subscriber's entries and, along the way, every entry whose weak target
            // is no longer alive.
            observerDic[command].RemoveAll(sub => !sub.target.IsAlive || sub.target.Target == subscriber);
            if (!observerDic[command].Any())
            {
                // Once the list is empty the command is removed, so later frames for it are logged
                // as unregistered.
                observerDic.TryRemove(command, out _);
            }
        }
    }
}
