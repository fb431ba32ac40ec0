/*
 * Keeps a cross-process count of reader loops as one int32 in a 4-byte named memory-mapped file. A
 * named mutex serializes every read-modify-write of it. MemoryFileManager raises the count before
 * a reader waits and lowers it after the reader has read. The reader that sees zero closes the
 * round.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace IntelligentDesktop.Ipc.MemoryFileImpl
{
    public class ReaderCounter
    {
        private readonly MemoryMappedFile _memoryMappedFile;
        private readonly Mutex _readerWriterMutex;

        public ReaderCounter(string name)
        {        
            // Readers counter memory mapped file
            _memoryMappedFile = MemoryMappedFile.CreateOrOpen("MemoryMappedFile_" + name + "_ReaderCounter", 4);
            
            // Readers counter Mutex
            _readerWriterMutex = new Mutex(false, "ReadWriteLock_Mutex_" + name + "_ReaderCounter");
        }

        /// <summary>
        /// Returns the count after this reader is added.
        /// </summary>
        public int Increment()
        {        
            int readerCount = 0;
            _readerWriterMutex.WaitOneNotCareAbandoned();
            try
            {
                using (var accessor = _memoryMappedFile.CreateViewAccessor())
                {
                    // Read the prev count
                    readerCount = accessor.ReadInt32(0);
                    // Inc the count
                    readerCount++;
                    // Write the result
                    accessor.Write(0, readerCount);
                }
            }
            finally
            {
                // Release the lock
                _readerWriterMutex.ReleaseMutex();
            }
            return readerCount;
        }

        /// <summary>
        /// Never goes below zero; returns the count after removal, and zero tells the caller it was
        /// the last reader.
        /// </summary>
        public int Decrement()
        {
           int readerCount = 0;
            _readerWriterMutex.WaitOneNotCareAbandoned();
            try
            {
                using (var accessor = _memoryMappedFile.CreateViewAccessor())
                {
                    // Read the prev count
                    readerCount = accessor.ReadInt32(0);
                    // Dec the count
                    if (readerCount > 0) readerCount--;
                    // Write the result
                    accessor.Write(0, readerCount);
                }
            }
            finally
            {
                // Release the lock
                _readerWriterMutex.ReleaseMutex();
            }
            return readerCount;
        }

        /// <summary>
        /// Clears the count unconditionally under the mutex.
        /// </summary>
        public void Reset()
        {
            _readerWriterMutex.WaitOneNotCareAbandoned();
            try
            {
                using (var accessor = _memoryMappedFile.CreateViewAccessor())
                {
                    accessor.Write(0, 0);
                }
            }
            finally
            {
                // Release the lock
                _readerWriterMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Gives up when the mutex cannot be taken within 1 ms, so among several pollers only the
        /// holder acts. After it zeroes the count, the next poller reads 0 and does nothing. The
        /// action runs while the mutex is held, so the release steps finish before another process
        /// can touch the count. The mutex is released in finally even if the action throws.
        /// </summary>
        public void ResetIfNeed(Action action)
        {
            if(!_readerWriterMutex.WaitOneNotCareAbandoned(1))
                return;
            // The 10 ms pause happens while holding the mutex, before the count is read.
            Thread.Sleep(10);
            try
            {
                using (var accessor = _memoryMappedFile.CreateViewAccessor())
                {
                    if (accessor.ReadInt32(0) > 0)
                    {
                        accessor.Write(0, 0);
                        action?.Invoke();
                    }
                }
            }
            finally
            {
                // Release the lock
                _readerWriterMutex.ReleaseMutex();
            }
        }
    }
}
