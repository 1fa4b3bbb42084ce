using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BLE_Common
{
    /// <summary>
    /// A GATT service or characteristic as the view model lists it; Name is its UUID.
    /// </summary>
    class BluetoothLEAttributeDisplay
    {
        public readonly GattDeviceService service;
        public readonly GattCharacteristic characteristic;

        public BluetoothLEAttributeDisplay(GattDeviceService service)
        {
            this.service = service;
        }

        public BluetoothLEAttributeDisplay(GattCharacteristic characteristic)
        {
            this.characteristic = characteristic;
        }

        public string Name => (service != null ? service.Uuid : characteristic.Uuid).ToString();
    }
}
