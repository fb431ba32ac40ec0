/*
 * Builds a device-interface filter for USB devices, copies it into unmanaged memory and registers
 * the given window for device-change notifications, returning the Win32 notification handle.
 */
using System;
using System.Runtime.InteropServices;

namespace WelneVel.App.Common
{
    /// <summary>
    /// Asks Windows to send WM_DEVICECHANGE to a window when a USB device arrives or is removed.
    /// </summary>
    public static class UsbNotification
    {
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly Guid GUID_DEVINTERFACE_USB_DEVICE = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        /// <summary>
        /// Sequential layout mirrors the Win32 DEV_BROADCAST_DEVICEINTERFACE header, and dbcc_name
        /// marks the start of its variable-length name, which this filter leaves empty.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        public static IntPtr RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            // dbcc_size is set to the marshalled size of the struct, while the reserved and name
            // fields stay zero.
            var filter = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = GUID_DEVINTERFACE_USB_DEVICE,
            };
            var buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                // Returns the notification handle, or IntPtr.Zero on failure, with the reason
                // readable through Marshal.GetLastWin32Error because SetLastError is set.
                return RegisterDeviceNotification(windowHandle, buffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
