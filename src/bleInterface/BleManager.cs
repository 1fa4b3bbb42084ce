/*
 * The program's one Bluetooth LE scanner: it searches through the view model it owns and hands
 * each device that the search adds to FoundDevice as a BleDevice.
 */
using System.Linq;
using BLE_Common;
using bleUtils;
using Windows.Devices.Enumeration;

namespace bleInterface
{
    public class BleManager
    {
        public delegate void FoundDeviceCallback(BleManager sender, BleDevice args);

        public event FoundDeviceCallback FoundDevice;

        public static BleManager Instance { get; } = new BleManager();

        private readonly BleViewModel viewModel = new BleViewModel();

        private BleManager()
        {
            viewModel.MessageChanged += ViewModel_MessageChanged;
        }

        public void StartScan()
        {
            Log.Info("BLE scan started");
            // Every device is reported; the listener picks its own by name.
            viewModel.Name_Keywords = string.Empty;
            viewModel.SearchDevices();
        }

        public void StopScan()
        {
            Log.Info("BLE scan stopped");
            viewModel.StopSearch();
        }

        private void ViewModel_MessageChanged(MsgType type, string message, byte[] data)
        {
            if (type != MsgType.Device_Added || string.IsNullOrEmpty(message))
                return;

            DeviceInformation info = viewModel.DeviceList.LastOrDefault(d => d.Name == message);
            if (info == null)
                return;

            Log.Info("BLE device found: " + message);
            FoundDevice?.Invoke(this, new BleDevice(viewModel, info));
        }
    }
}
