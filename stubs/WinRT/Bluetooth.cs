/*
 * Stand-in for the Windows Runtime's Windows.Devices.Bluetooth and its GenericAttributeProfile:
 * a Bluetooth LE device with one GATT service, its characteristics, their client configuration
 * (notify) and notifications. Behind each device stands a simulated Speaker (Speaker.cs).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode { Cached, Uncached }

    public enum BluetoothConnectionStatus { Disconnected, Connected }

    public class BluetoothLEDevice : IDisposable
    {
        private readonly Speaker speaker;

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }

        private BluetoothLEDevice(string name)
        {
            speaker = new Speaker(name, () => ConnectionStatus == BluetoothConnectionStatus.Connected);
        }

        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            return AsyncOperation.Run(() => new BluetoothLEDevice(deviceId.Substring(DeviceInformation.IdPrefix.Length)));
        }

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            return AsyncOperation.Run(() =>
            {
                ConnectionStatus = BluetoothConnectionStatus.Connected;
                return new GattDeviceServicesResult(new[] { speaker.Service });
            });
        }

        public void Dispose()
        {
            ConnectionStatus = BluetoothConnectionStatus.Disconnected;
            speaker.PowerOff();
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus { Success, Unreachable }

    public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify }

    public enum GattWriteOption { WriteWithResponse, WriteWithoutResponse }

    public class GattDeviceServicesResult
    {
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;
        public IReadOnlyList<GattDeviceService> Services { get; }

        internal GattDeviceServicesResult(IReadOnlyList<GattDeviceService> services)
        {
            Services = services;
        }
    }

    public class GattCharacteristicsResult
    {
        public GattCommunicationStatus Status => GattCommunicationStatus.Success;
        public IReadOnlyList<GattCharacteristic> Characteristics { get; }

        internal GattCharacteristicsResult(IReadOnlyList<GattCharacteristic> characteristics)
        {
            Characteristics = characteristics;
        }
    }

    public class GattWriteResult
    {
        public GattCommunicationStatus Status { get; }

        internal GattWriteResult(GattCommunicationStatus status)
        {
            Status = status;
        }
    }

    public class GattValueChangedEventArgs
    {
        public IBuffer CharacteristicValue { get; }

        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
        }
    }

    public class GattDeviceService
    {
        private readonly GattCharacteristic[] characteristics;

        public Guid Uuid { get; }

        internal GattDeviceService(Guid uuid, params GattCharacteristic[] characteristics)
        {
            Uuid = uuid;
            this.characteristics = characteristics;
        }

        public IAsyncOperation<DeviceAccessStatus> RequestAccessAsync()
        {
            return AsyncOperation.Done(DeviceAccessStatus.Allowed);
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid, BluetoothCacheMode cacheMode)
        {
            return AsyncOperation.Done(new GattCharacteristicsResult(characteristics.Where(c => c.Uuid == characteristicUuid).ToList()));
        }
    }

    public class GattCharacteristic
    {
        // The peripheral's side of a write; false when the link is down.
        private readonly Func<byte[], bool> written;
        private GattClientCharacteristicConfigurationDescriptorValue configuration;

        public Guid Uuid { get; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        internal GattCharacteristic(Guid uuid, Func<byte[], bool> written)
        {
            Uuid = uuid;
            this.written = written;
        }

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue value)
        {
            configuration = value;
            return AsyncOperation.Done(GattCommunicationStatus.Success);
        }

        public IAsyncOperation<GattWriteResult> WriteValueWithResultAsync(IBuffer value, GattWriteOption writeOption)
        {
            CryptographicBuffer.CopyToByteArray(value, out byte[] bytes);
            bool done = written != null && written(bytes);
            return AsyncOperation.Done(new GattWriteResult(done ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable));
        }

        internal void Notify(byte[] value)
        {
            if (configuration == GattClientCharacteristicConfigurationDescriptorValue.Notify)
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(CryptographicBuffer.CreateFromByteArray(value)));
        }
    }
}
