/*
 * Feeds DeviceListener hand-built WM_DEVICECHANGE messages and checks which of them raise
 * RaiseDeviceEvent. Send marshals a DEV_BROADCAST_DEVICEINTERFACE into unmanaged memory, passes it
 * through Process and returns only the events raised during that call. Its handlers stay
 * subscribed, but each call's list is new, so earlier lists don't mix into the returned one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelriZa;
using Xunit;

namespace FirmwareUpdater.Tests
{
    public class DeviceListenerTests
    {
        private static List<DeviceListenerEvent> Send(DeviceListener listener, int change, string interfaceName, int deviceType = 5)
        {
            var events = new List<DeviceListenerEvent>();
            listener.RaiseDeviceEvent += (sender, e) => events.Add(e);
            var broadcast = new DeviceListener.DEV_BROADCAST_DEVICEINTERFACE { dbcc_devicetype = deviceType, dbcc_name = interfaceName };
            // The size field is filled from the marshalled size of the finished struct, before it
            // is copied into unmanaged memory.
            broadcast.dbcc_size = Marshal.SizeOf(broadcast);
            IntPtr lParam = Marshal.AllocHGlobal(broadcast.dbcc_size);
            try
            {
                Marshal.StructureToPtr(broadcast, lParam, false);
                Message m = Message.Create(IntPtr.Zero, 0x0219, (IntPtr)change, lParam);
                listener.Process(ref m);
            }
            finally
            {
                // The unmanaged memory is freed in finally, so a Process call that throws still
                // releases it.
                Marshal.FreeHGlobal(lParam);
            }
            return events;
        }

        [Fact]
        public void ArrivalAndRemovalOfAnAddedDeviceRaiseTheEventWithItsVidPid()
        {
            var listener = new DeviceListener();
            var speaker = new Common.VidPid("1A2B", "055E");
            listener.AddDevice(speaker);
            listener.Start(IntPtr.Zero);

            // 0x8000 is a device arrival, and the device type 5 (the default) is a device
            // interface; the vid and pid are lower case and carry a class GUID, so matching is
            // expected to ignore case and the trailing parts.
            List<DeviceListenerEvent> arrival = Send(listener, 0x8000, @"\\?\HID#vid_1a2b&pid_055e#7&1&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            Assert.Same(speaker, Assert.Single(arrival).GetVidPid());
            Assert.True(arrival[0].IsConnected());

            // 0x8004 is a completed removal, with the vid and pid now in upper case.
            List<DeviceListenerEvent> removal = Send(listener, 0x8004, @"\\?\HID#VID_1A2B&PID_055E#7&1&0000");
            Assert.False(Assert.Single(removal).IsConnected());
        }

        [Fact]
        public void OtherDevicesAndMessagesRaiseNothing()
        {
            var listener = new DeviceListener();
            listener.AddDevice(new Common.VidPid("1A2B", "055E"));

            // The PID differs from the added 055E.
            Assert.Empty(Send(listener, 0x8000, @"\\?\HID#VID_1A2B&PID_055C#7&1&0000"));
            // Device type 3 is a port, not a device interface.
            Assert.Empty(Send(listener, 0x8000, @"\\?\HID#VID_1A2B&PID_055E#7&1&0000", deviceType: 3));
            // 0x0007 is a change of the device nodes, neither an arrival nor a removal.
            Assert.Empty(Send(listener, 0x0007, @"\\?\HID#VID_1A2B&PID_055E#7&1&0000"));
        }
    }
}
