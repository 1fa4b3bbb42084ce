/*
 * Stand-in for the Windows Runtime's Windows.Devices.Enumeration device watcher. Started, it
 * reports from a background thread, as the real one does, each advertised Bluetooth LE device
 * named in the setting STUB_BLE_DEVICES (names separated by ';'; by default a device whose name
 * doesn't match the speaker's, then the speaker), then completes its enumeration.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    /// <summary>
    /// The stub's DeviceInformationKind, DeviceWatcherStatus and DeviceAccessStatus enums define
    /// fewer members than the real ones.
    /// </summary>
    public enum DeviceInformationKind { AssociationEndpoint = 5 }

    public enum DeviceWatcherStatus { Created, Started, EnumerationCompleted, Stopping, Stopped }

    public enum DeviceAccessStatus { Unspecified, Allowed }

    public class DeviceInformation
    {
        internal const string IdPrefix = "BluetoothLE#";

        public string Id => IdPrefix + Name;
        public string Name { get; }

        internal DeviceInformation(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The filter, the extra properties and the kind are ignored here, while the real
        /// CreateWatcher uses them to choose which devices it reports.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }

    public class DeviceInformationUpdate
    {
        public string Id { get; }
    }

    public class DeviceWatcher
    {
        private volatile DeviceWatcherStatus status = DeviceWatcherStatus.Created;

        public DeviceWatcherStatus Status => status;

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public void Start()
        {
            status = DeviceWatcherStatus.Started;
            new Thread(Enumerate) { IsBackground = true }.Start();
        }

        /// <summary>
        /// This stub goes straight to Stopped and raises Stopped on the caller's thread, while the
        /// real watcher passes through Stopping and raises Stopped later.
        /// </summary>
        public void Stop()
        {
            status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }

        private void Enumerate()
        {
            string names = Environment.GetEnvironmentVariable("STUB_BLE_DEVICES") ?? "Headphones;DemoSpeaker";
            foreach (string name in names.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (status != DeviceWatcherStatus.Started)
                    return;
                Added?.Invoke(this, new DeviceInformation(name));
            }
            if (status != DeviceWatcherStatus.Started)
                return;
            status = DeviceWatcherStatus.EnumerationCompleted;
            EnumerationCompleted?.Invoke(this, null);
        }
    }
}
