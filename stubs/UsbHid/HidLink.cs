// Stand-in for the pen's USB HID link (the native HID library ObriRex opens, reads and writes the
// pen's reports through). No device is touched: the one "pen" keeps the reports written to it
// and hands back, one per read, the reports a caller feeds in.
using System.Collections.Generic;
using System.Threading;

namespace UsbHid
{
    public static class HidLink
    {
        private static readonly object sync = new object();
        private static readonly Queue<byte[]> incoming = new Queue<byte[]>();
        private static int openHandle = -1;
        private static int lastHandle;

        /// <summary>
        /// Every report written, as written.
        /// </summary>
        public static readonly List<byte[]> Written = new List<byte[]>();

        /// <summary>
        /// Returns a handle to the pen, or -1 while it is already open.
        /// </summary>
        public static int OpenUSB()
        {
            lock (sync)
            {
                if (openHandle != -1)
                {
                    return -1;
                }
                incoming.Clear();
                openHandle = ++lastHandle;
                return openHandle;
            }
        }

        public static void CloseUSB(int hDevice)
        {
            lock (sync)
            {
                if (hDevice == openHandle)
                {
                    openHandle = -1;
                    Monitor.PulseAll(sync);
                }
            }
        }

        public static bool WriteUSB(int hDevice, byte[] buffer, int length, out int written)
        {
            lock (sync)
            {
                written = 0;
                if (hDevice != openHandle)
                {
                    return false;
                }
                byte[] report = new byte[length];
                System.Array.Copy(buffer, report, length);
                Written.Add(report);
                written = length;
                return true;
            }
        }

        /// <summary>
        /// Waits for the next fed report and copies it into buffer. Returns false once the
        /// handle is closed.
        /// </summary>
        public static bool ReadUSB(int hDevice, byte[] buffer, int length, out int read)
        {
            lock (sync)
            {
                read = 0;
                while (hDevice == openHandle && incoming.Count == 0)
                {
                    Monitor.Wait(sync);
                }
                if (hDevice != openHandle)
                {
                    return false;
                }
                byte[] report = incoming.Dequeue();
                read = System.Math.Min(length, report.Length);
                System.Array.Copy(report, buffer, read);
                return true;
            }
        }

        /// <summary>
        /// Queues a report as if the pen had sent it.
        /// </summary>
        public static void Feed(byte[] report)
        {
            lock (sync)
            {
                incoming.Enqueue(report);
                Monitor.PulseAll(sync);
            }
        }
    }
}
