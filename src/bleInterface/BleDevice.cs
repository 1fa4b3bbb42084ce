/*
 * One Bluetooth LE device that the scan found: it connects through the view model, sends commands
 * one at a time (the view model writes a command in 64-byte pieces) and reports the connection
 * state and the frames the device notifies.
 */
using System.Threading;
using System.Threading.Tasks;
using BLE_Common;
using bleUtils;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;

namespace bleInterface
{
    public class BleDevice
    {
        public delegate void ConnectionStateCallback(BleDevice sender, bool args);
        public delegate void CharacteristicChangedCallback(GattCharacteristic sender, byte[] data);

        public event ConnectionStateCallback ConnectionChanged;
        // The view model reports the frame alone, so the sender is null.
        public event CharacteristicChangedCallback CharacteristicChanged;

        private readonly BleViewModel viewModel;
        private readonly DeviceInformation info;
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1);
        private bool sent;

        internal BleDevice(BleViewModel viewModel, DeviceInformation info)
        {
            this.viewModel = viewModel;
            this.info = info;
        }

        public string Name => info.Name;

        public async void Connect()
        {
            Log.Info("BLE connecting to " + Name);
            viewModel.MessageChanged += ViewModel_MessageChanged;
            await viewModel.OpenDevice(info.Id);
        }

        public void Disconnect()
        {
            Log.Info("BLE disconnecting from " + Name);
            viewModel.MessageChanged -= ViewModel_MessageChanged;
            _ = viewModel.CloseDevice();
        }

        public async Task<bool> SendCommand(byte[] command)
        {
            await sending.WaitAsync();
            try
            {
                sent = false;
                await viewModel.SendCommand(command);
                return sent;
            }
            finally
            {
                sending.Release();
            }
        }

        private void ViewModel_MessageChanged(MsgType type, string message, byte[] data)
        {
            switch (type)
            {
                case MsgType.Connect_Result:
                    Log.Info("BLE " + Name + ": " + message);
                    ConnectionChanged?.Invoke(this, message == "Success!");
                    break;
                case MsgType.SendCmd_Result:
                    sent = message == "Send Command Sucess!";
                    break;
                case MsgType.Notify_Event:
                    CharacteristicChanged?.Invoke(null, data);
                    break;
            }
        }
    }
}
