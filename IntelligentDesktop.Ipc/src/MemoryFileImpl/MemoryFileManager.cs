/*
 * Works as a one-slot mailbox that every process opening the same name shares: a memory-mapped
 * region holds an int32 length at offset 0 and the message bytes from offset 4. Three named events
 * coordinate it. The auto-reset writer event gives one sender at a time the right to write. The
 * manual-reset reader event wakes all waiting readers at once. The release event tells readers
 * that the last reader of a round has finished. Each reader loop counts itself in a shared
 * ReaderCounter; the reader that brings the count to zero closes the round and hands the turn back
 * to writers.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Threading.Tasks;

namespace IntelligentDesktop.Ipc.MemoryFileImpl
{
    /// <summary>
    /// 共享内存线程同步管理器
    /// </summary>
    public class MemoryFileManager
    {
        public const int DefaultMaxFileSize = 2048 * 1024;

        private readonly EventWaitHandle _readerWaitHandle;
        private readonly EventWaitHandle _writerWaitHandle;
        private readonly EventWaitHandle _releaseReaderWaitHandle;
        private readonly MemoryMappedFile _memoryMappedFile;
        private readonly ReaderCounter _readerCounter;

        public event Action<byte[]> MessageReceived;

        public MemoryFileManager(string name)
            : this(name, DefaultMaxFileSize)
        {
        }

        /// <summary>
        /// The extra 4 bytes hold the length prefix. Because the mapping and events are opened by
        /// name, their initial states matter only to the process that creates them first.
        /// </summary>
        public MemoryFileManager(string name, long maxFileSize)
        {
            // Memory mapped file
            _memoryMappedFile = MemoryMappedFile.CreateOrOpen("MemoryMappedFile_" + name, maxFileSize + 4);

            _readerCounter = new ReaderCounter(name);

            // Reader wait handle
            _readerWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "MemoryMappedFile_ReaderWaitHandle_" + name);

            // Writer wait handle
            _writerWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, "MemoryMappedFile_WriterWaitHandle_" + name);

            // Release reader wait handle
            _releaseReaderWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, "MemoryMappedFile_ReleaseReaderWaitHandle_" + name);
            
            // LongRunning gives the endless loop its own thread. It starts before anyone can
            // subscribe, so a message read while MessageReceived is null is dropped.
            Task.Factory.StartNew(_ReaderLoop, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void _ReaderLoop()
        {
            while (true)
            {
                // The count goes up before waiting, so when a writer sets the reader event this
                // reader is already counted among those who must finish.
                _readerCounter.Increment();
                
                _readerWaitHandle.WaitOneNotCareAbandoned();

                // Read the message
                var messageBytes = _ReadMemory();

                // Dec the reader via a methaphor of a counting semaphore
                var readerCount = _readerCounter.Decrement();

                if (MessageReceived != null && messageBytes != null)
                {
                    // Dispatching on another task lets the loop go straight on to the release step
                    // without waiting for handlers.
                    Task.Factory.StartNew(() => { MessageReceived.Invoke(messageBytes); }
                        , CancellationToken.None
                        , TaskCreationOptions.PreferFairness
                        , TaskScheduler.Default);
                }

                // There are no remaining readers 
                if (readerCount == 0)
                {
                    // Reset the reader wait handle
                    _readerWaitHandle.Reset();
                    
                    // Set the release reader
                    _releaseReaderWaitHandle.Set();

                    _writerWaitHandle.Set();
                }
                else
                {
                    // Readers that were not last wait for the release event. Every 200 ms, if the
                    // count is still above zero, ResetIfNeed zeroes it and runs the same three
                    // release steps, so a count that never reaches zero cannot stall the channel.
                    while (!_releaseReaderWaitHandle.WaitOneNotCareAbandoned(200))
                    {
                        _readerCounter.ResetIfNeed(() =>
                        {
                            // Reset the reader wait handle
                            _readerWaitHandle.Reset();

                            // Set the release reader
                            _releaseReaderWaitHandle.Set();

                            _writerWaitHandle.Set();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Starts a one-second watchdog without awaiting it. If a previous round never set the
        /// writer event, the watchdog forces it set so this send can go on. Once the wait returns,
        /// the watchdog is cancelled.
        /// </summary>
        public void SendMessage(byte[] message)
        {
            CancellationTokenSource cts = new CancellationTokenSource();

            _FixPrevSendMessageInterrupt(cts.Token);

            _writerWaitHandle.WaitOneNotCareAbandoned();
            
            cts.Cancel();
            
            _WriteMemory(message);
            
            // Reset before waking readers, so a release event left set from the previous round
            // cannot let this round's readers through early.
            _releaseReaderWaitHandle.Reset();
            
            _readerWaitHandle.Set();
        }

        /// <summary>
        /// 上一次send消息，因为某些原因打断了，修补这种情况
        /// 1秒内，无法set writer event，强制set
        /// </summary>
        private async Task _FixPrevSendMessageInterrupt(CancellationToken token = default)
        {
            // Runs even after the send finished; only cancellation stops it from setting the
            // writer event.
            await Task.Delay(1000);
            if(!token.IsCancellationRequested)
            {
                _writerWaitHandle.Set();
                Console.WriteLine($"发送消息时，出现修补情况----------------------------------------");
            }
        }
        
        private byte[] _ReadMemory()
        {
            try
            {
                byte[] messsageBytes = null;
                using (var accessor = _memoryMappedFile.CreateViewAccessor())
                {
                    int arrayLength = accessor.ReadInt32(0);
                    // A length of zero or less yields null, and the reader loop then skips
                    // dispatch but still takes part in the round.
                    if (arrayLength > 0)
                    {
                        //don't exceed max size..or u will getting exception
                        //from MemoryMappedViewAccessor
                        messsageBytes = new byte[arrayLength];
                        accessor.ReadArray<byte>(4, messsageBytes, 0, arrayLength);
                    }

                    return messsageBytes;
                }
            }
            catch
            {
                // Any failure reading the view also yields null rather than ending the loop.
                return null;
            }
        }

        private void _WriteMemory(byte[] message)
        {
            try
            {
                using (var accessor = _memoryMappedFile.CreateViewAccessor())
                {
                    // Set the length
                    if (message == null)
                    {
                        // A null message is written as length 0, so readers get null back.
                        accessor.Write(0, 0);
                    }
                    else
                    {
                        accessor.Write(0, message.Length);
                        // Write the message
                        accessor.WriteArray<byte>(4, message, 0, message.Length);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
