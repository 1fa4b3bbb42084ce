/*
 * Tells when a USB HID device whose VID and PID were added arrives or is removed: Start registers
 * the window for HID device-interface notifications, and the window hands each message to Process,
 * which turns a WM_DEVICECHANGE arrival or removal of such a device into RaiseDeviceEvent with the
 * VidPid instance that was added.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelriZa
{
    public class DeviceListener
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE NotificationFilter, int Flags);

        private readonly List<Common.VidPid> devices = new List<Common.VidPid>();

        public event EventHandler<DeviceListenerEvent> RaiseDeviceEvent;

        public void AddDevice(Common.VidPid vidPid)
        {
            devices.Add(vidPid);
        }

        public void Start(IntPtr windowHandle)
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            filter.dbcc_classguid = GUID_DEVINTERFACE_HID;
            RegisterDeviceNotification(windowHandle, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        public void Process(ref Message m)
        {
            if (m.Msg != WM_DEVICECHANGE || m.LParam == IntPtr.Zero)
                return;

            int change = m.WParam.ToInt32();
            if (change != DBT_DEVICEARRIVAL && change != DBT_DEVICEREMOVECOMPLETE)
                return;
            if (Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_DEVICEINTERFACE)
                return;

            // The interface name reads like \\?\HID#VID_1A2B&PID_055E#...
            var broadcast = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
            string name = broadcast.dbcc_name.ToUpperInvariant();
            foreach (Common.VidPid device in devices)
            {
                if (name.Contains("VID_" + device.vid.ToUpperInvariant()) && name.Contains("PID_" + device.pid.ToUpperInvariant()))
                    RaiseDeviceEvent?.Invoke(this, new DeviceListenerEvent(device, change == DBT_DEVICEARRIVAL));
            }
        }
    }

    public class DeviceListenerEvent : EventArgs
    {
        private readonly Common.VidPid vidPid;
        private readonly bool connected;

        public DeviceListenerEvent(Common.VidPid vidPid, bool connected)
        {
            this.vidPid = vidPid;
            this.connected = connected;
        }

        public Common.VidPid GetVidPid()
        {
            return vidPid;
        }

        public bool IsConnected()
        {
            return connected;
        }
    }
}
