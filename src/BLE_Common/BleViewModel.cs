/*
 * Connects to one Bluetooth LE device and exchanges byte commands and notifications with it,
 * reporting every outcome through the MessageChanged event. SearchDevices runs a device watcher
 * that fills a shared list with devices whose names contain a keyword. OpenDevice then connects by
 * device id, finds the service and its write and notify characteristics, and subscribes to
 * notifications. SendCommand writes commands in 64-byte chunks. Characteristic_ValueChanged
 * reassembles replies that span several notification packets. All connection and watcher state is
 * static, so every instance shares one device and one watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Storage;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BLE_Common
{
    /// <summary>
    /// The view model is used from the UI through events. The connection, the characteristics and
    /// the watcher are static and shared, while the reassembly fields are per instance.
    /// </summary>
    class BleViewModel
    {
        // UI callbacks
        public delegate void MessageChangedEvent(MsgType type, string message, byte[] data = null);

        /// <summary>
        /// Every call site invokes this directly without a null check, so a handler must be
        /// attached before calling any method that reports a result.
        /// </summary>
        public event MessageChangedEvent MessageChanged;

        private bool is_connected = false;
        public List<DeviceInformation> DeviceList
        {
            get { return _deviceList; }
            set { _deviceList = value; }
        }
        /// <summary>
        /// Reads and writes the static keyword, so a change affects every instance. SearchDevices
        /// compares it to device names case-insensitively.
        /// </summary>
        public string Name_Keywords
        {
            get { return name_keywords; }
            set { name_keywords = value; }
        }
        public bool ble_is_connected
        {
            get { return is_connected; }
            set { is_connected = value; }
        }

        /// <summary>
        /// The service UUID is matched as a substring of each service's display name. The write and
        /// notify UUIDs are parsed into Guids for the characteristic lookups.
        /// </summary>
        private const string serviceuuid = "e49a25f8-f69a-11e8-8eb2-f2801f1b9fd1";
        private const string writeuuid = "e49a25e0-f69a-11e8-8eb2-f2801f1b9fd1";
        private const string notifyuuid = "e49a28e1-f69a-11e8-8eb2-f2801f1b9fd1";

        static string _aqsAllBLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";
        static string[] _requestedBLEProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.Bluetooth.Le.IsConnectable" };

        public static bool _doWork = true;
        private static List<DeviceInformation> _deviceList = new List<DeviceInformation>();
        private static string name_keywords = "Z";

        /// <summary>
        /// Applied only to the BluetoothLEDevice.FromIdAsync call through TimeoutAfter.
        /// </summary>
        private static TimeSpan _timeout = TimeSpan.FromSeconds(30);

        static BluetoothLEDevice _selectedDevice = null;
        static GattDeviceService _selectedService = null;
        static GattCharacteristic _notifyCharacteristic = null;
        static GattCharacteristic _writeCharacteristic = null;
        static DeviceWatcher watcher = null;
        /// <summary>
        /// Reassembly state for multi-packet notifications. _isData stays true while a message is
        /// incomplete, _dataSize is the total length expected and _dataPos is the number of bytes
        /// stored so far.
        /// </summary>
        private bool _isData;
        byte[] _resultData;
        int _dataSize;
        int _dataPos;


        /// <summary>
        /// The constructor replaces the static list, so creating a new instance also empties the
        /// list seen by existing ones.
        /// </summary>
        public BleViewModel()
        {
            _deviceList = new List<DeviceInformation>();
        }

        /// <summary>
        /// Performs a linear search by Id and returns null if no entry matches. With null, the
        /// Remove call in the Removed handler removes nothing.
        /// </summary>
        private static DeviceInformation FindKnownDevice(string deviceId)
        {
            foreach (DeviceInformation d in _deviceList)
            {
                if (d.Id == deviceId)
                {
                    return d;
                }
            }
            return null;
        }
        /// <summary>
        /// Stops the watcher only when it is in the Started state, then discards it and clears the
        /// list. Any exception is swallowed, and "Disconnect" is reported in every case from the
        /// finally block. The connected device is left open.
        /// </summary>
        public void StopSearch()
        {
            try
            {
                if (watcher != null)
                {
                    if (watcher.Status == DeviceWatcherStatus.Started)
                    {
                        watcher.Stop();
                    }
                    watcher = null;
                }

                if (_deviceList.Count > 0)
                {
                    _deviceList.Clear();
                }
            }
            catch
            {

            }
            finally
            {
                MessageChanged(MsgType.Connect_Result, "Disconnect");
            }

        }

        //search devices
        public void SearchDevices()
        {
            try
            {
                // A watcher that is still running or has finished enumerating is stopped before
                // being replaced. Its handlers stay attached to the old object.
                if (watcher != null && (watcher.Status == DeviceWatcherStatus.Started || watcher.Status == DeviceWatcherStatus.EnumerationCompleted))
                {
                    watcher.Stop();
                }
                watcher = DeviceInformation.CreateWatcher(_aqsAllBLEDevices, _requestedBLEProperties, DeviceInformationKind.AssociationEndpoint);
                watcher.Added += (DeviceWatcher sender, DeviceInformation devInfo) =>
                {
                    // Uses a case-insensitive substring match. With the default keyword "Z", for
                    // example, both "ZX-100" and "buzz" are kept.
                    if (devInfo.Name.ToUpper().Contains(name_keywords.ToUpper()))
                    {
                        _deviceList.Add(devInfo);
                        MessageChanged(MsgType.Device_Added, devInfo.Name);
                    }


                };

                watcher.Updated += (_, __) => { };
                watcher.Removed += (DeviceWatcher sender, DeviceInformationUpdate devInfo) =>
                {
                    _deviceList.Remove(FindKnownDevice(devInfo.Id));
                    // After a removal, and again at the end of enumeration, Device_Added is raised
                    // carrying an empty name.
                    MessageChanged(MsgType.Device_Added, "");
                };

                watcher.EnumerationCompleted += (DeviceWatcher sender, object arg) =>
                {
                    MessageChanged(MsgType.Device_Added,"");
                };

                watcher.Stopped += (DeviceWatcher sender, object arg) => { };
                watcher.Start();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Search BLE: " + e.Message);
            }

        }


        /// <summary>
        /// Writes None to the notify characteristic's configuration descriptor to turn
        /// notifications off before disposing the device. The static references themselves are not
        /// cleared here.
        /// </summary>
        public async Task CloseDevice()// Close the device
        {
            if (_notifyCharacteristic != null)
            {
                await _notifyCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                GattClientCharacteristicConfigurationDescriptorValue.None);
            }

            if (_selectedDevice != null)
            {
                _selectedDevice.Dispose();
            }
        }

        public async Task OpenDevice(string deviceId)
        {
            try
            {
                // An empty or null id returns without raising any message.
                if (string.IsNullOrEmpty(deviceId))
                {
                    return;
                }
                if (!string.IsNullOrEmpty(deviceId))
                {
                    if (_selectedDevice != null)
                    {
                        await CloseDevice();
                    }
                    // Any previous device is closed first, so only one connection is held at a
                    // time.
                    _selectedDevice = await BluetoothLEDevice.FromIdAsync(deviceId).AsTask().TimeoutAfter(_timeout);

                    // The old characteristics are cleared so that the check below cannot pass
                    // using references from a previously opened device.
                    _writeCharacteristic = null;
                    _notifyCharacteristic = null;
                    // Uncached mode reads the service list from the device itself rather than from
                    // the system cache.
                    GattDeviceServicesResult getServicesResult = await _selectedDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);

                    if (getServicesResult.Status == GattCommunicationStatus.Success)
                    {
                        for (int i = 0; i < getServicesResult.Services.Count; i++)
                        {
                            BluetoothLEAttributeDisplay attributeDisplay = new BluetoothLEAttributeDisplay(getServicesResult.Services[i]);
                            System.Console.WriteLine("find service:" + attributeDisplay.Name);
                            if (attributeDisplay.Name.Contains(serviceuuid))
                            {
                                GattDeviceService GenericService = attributeDisplay.service;

                                // Only a service whose access is Allowed is searched for
                                // characteristics. Any other status moves on to the next service.
                                DeviceAccessStatus status = await GenericService.RequestAccessAsync();//请求设备的访问权限。

                                if (status == DeviceAccessStatus.Allowed)
                                {
                                    // The first matching characteristic is taken. If the status is
                                    // Success but no characteristics come back, indexing [0]
                                    // throws, and the outer catch reports the failure.
                                    GattCharacteristicsResult writeResult = await GenericService.GetCharacteristicsForUuidAsync(new Guid(writeuuid), BluetoothCacheMode.Cached);

                                    if (writeResult.Status == GattCommunicationStatus.Success)
                                    {
                                        BluetoothLEAttributeDisplay characteristicDisplay = new BluetoothLEAttributeDisplay(writeResult.Characteristics[0]);
                                        _writeCharacteristic = characteristicDisplay.characteristic;
                                    }

                                    GattCharacteristicsResult notifyResult = await GenericService.GetCharacteristicsForUuidAsync(new Guid(notifyuuid), BluetoothCacheMode.Cached);
                                    if (notifyResult.Status == GattCommunicationStatus.Success)
                                    {
                                        BluetoothLEAttributeDisplay characteristicDisplay = new BluetoothLEAttributeDisplay(notifyResult.Characteristics[0]);
                                        _notifyCharacteristic = characteristicDisplay.characteristic;
                                    }

                                    // Both characteristics plus a working subscription are needed
                                    // for "Success!". Otherwise the loop continues with the next
                                    // service and, once it is exhausted, ends in the failure
                                    // message below.
                                    if (_writeCharacteristic != null && _notifyCharacteristic != null) //Characteristic exist
                                    {

                                        if (await SubscribeToCharacteristic())
                                        {
                                            MessageChanged(MsgType.Connect_Result, "Success!");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        GenericService = null;
                                    }

                                }
                            }


                        }
                        getServicesResult = null;
                    }


                }
                MessageChanged(MsgType.Connect_Result, "Connect to devcie fail!");
            }
            catch (Exception e)
            {
                MessageChanged(MsgType.Connect_Result, e.Message + "\rConnect to devcie fail!");
            }
        }

        /// <summary>
        /// Writes Notify to the notify characteristic's descriptor and attaches the handler only
        /// when that write succeeds. It waits 100 ms before returning the status. A null
        /// characteristic throws, which is caught and returns false.
        /// </summary>
        public async Task<bool> SubscribeToCharacteristic()//open notify
        {
            try
            {

                GattCommunicationStatus gattCommunicationStatus = await _notifyCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);

                if (gattCommunicationStatus == GattCommunicationStatus.Success)
                {
                    _notifyCharacteristic.ValueChanged += Characteristic_ValueChanged;
                }
                await Task.Delay(100);
                return gattCommunicationStatus == GattCommunicationStatus.Success;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true only when a device object exists and the system reports it as Connected.
        /// </summary>
        public bool GetDeviceConnectStatus()
        {
            if (_selectedDevice != null && _selectedDevice.ConnectionStatus == BluetoothConnectionStatus.Connected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes are allowed only while connected with a write characteristic present. Otherwise
        /// the final message is "Device isn't connected!". A null command throws and is reported as
        /// a failure by the catch.
        /// </summary>
        public async Task SendCommand(byte[] createcmd)
        {
            try
            {
                if (_selectedDevice != null && _selectedDevice.ConnectionStatus == BluetoothConnectionStatus.Connected && _writeCharacteristic!=null)
                {
                    // This is the ceiling of length / 64. For example, 130 bytes gives 3 chunks of
                    // 64, 64 and 2 bytes, while 128 bytes gives 2 full chunks. An empty command
                    // gives 0 chunks and returns without any message.
                    int Count = createcmd.Length % 64 == 0 ? createcmd.Length / 64 : (createcmd.Length / 64 + 1);
                    for (int i = 0; i < Count; i++)
                    {
                        byte[] subBytes = null;
                        if (i != Count - 1)
                        {
                            subBytes = new byte[64];
                            Array.Copy(createcmd, i * 64, subBytes, 0, 64);
                        }
                        else
                        {
                            subBytes = new byte[createcmd.Length - i * 64];
                            Array.Copy(createcmd, i * 64, subBytes, 0, createcmd.Length - i * 64);
                        }
                        // Each chunk is turned into space-separated hex text, so {0x01, 0xAB}
                        // becomes "01 AB". That text is passed to Utilities.FormatData with
                        // DataFormat.Hex to build the buffer that is written.
                        var buffer = Utilities.FormatData(String.Join(" ", subBytes.Select(b => b.ToString("X2"))), DataFormat.Hex);
                        

                        // Every chunk that succeeds reports a success message. The first failure
                        // reports failure and stops sending the remaining chunks.
                        GattWriteResult result = await _writeCharacteristic.WriteValueWithResultAsync(buffer, GattWriteOption.WriteWithoutResponse);
                        if (result.Status == GattCommunicationStatus.Success)
                        {
                            MessageChanged(MsgType.SendCmd_Result, "Send Command Sucess!");
                        }
                        else
                        {
                            MessageChanged(MsgType.SendCmd_Result, "Send Command Fail!");
                            break;
                        }

                    }
                    return;
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Send Command: " + e.Message);
                MessageChanged(MsgType.SendCmd_Result, "Send Command Fail! " + e.Message);
                return;
            }
            MessageChanged(MsgType.SendCmd_Result, "Device isn't connected!");

        }

        /// <summary>
        /// Runs for each notification. It either starts a message from a header packet or appends a
        /// continuation packet to the message being assembled.
        /// </summary>
        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out byte[] data);
            if (data == null)
            {
                return;
            }
            // A packet starts a message only when no message is being assembled, it has at least 5
            // bytes, byte 0 is 0x09 and byte 2 is 0x80. While assembling, even a packet that
            // matches this test is treated as a continuation.
            if (!_isData && data.Length >= 5 && data[0] == 0x09 && data[2] == 0x80)
            {

                // The length is a little-endian 16-bit value from bytes 3 and 4, plus 5. For
                // example, 0x10 and 0x01 give 16 + 256 + 5 = 277 bytes expected in total.
                _dataSize = data[3] + (data[4] << 8) + 0x05;

                _resultData = new byte[_dataSize];

                // When the first packet is shorter than the total, it is stored and the code waits
                // for more. For a 277-byte message arriving as 20-byte packets, _dataPos becomes
                // 20.
                if (_dataSize > data.Length)
                {
                    _isData = true;
                    _dataPos = data.Length;

                    Array.Copy(data, 0, _resultData, 0, data.Length);

                    return;
                }
                else
                {
                    // When a single packet holds the whole message, only _dataSize bytes are
                    // copied, so any extra bytes are dropped.
                    Array.Copy(data, 0, _resultData, 0, Math.Min(data.Length, _resultData.Length));
                    
                }
                // The text passed with the event is the hex of this packet, while the data
                // argument carries the assembled message.
                string result = Utilities.FormatValue(args.CharacteristicValue, DataFormat.Hex);
                MessageChanged(MsgType.Notify_Event, result, _resultData);
                
            }
            else
            {
                // Any packet that arrives while no message is being assembled, and that does not
                // match the start test, is ignored.
                if (_isData)
                {
                    // A packet longer than the remaining space abandons the message without
                    // reporting it. For example, with _dataSize 277 and _dataPos 260, a 20-byte
                    // packet exceeds the 17 bytes left.
                    if (_resultData == null || data.Length > _dataSize - _dataPos || _dataSize > _resultData.Length)
                    {
                        _isData = false;
                        return;
                    }
                    // Each packet follows the ones before it; the message is whole at its size.
                    Array.Copy(data, 0, _resultData, _dataPos, data.Length);
                    _dataPos += data.Length;
                    if (_dataPos < _dataSize)
                    {
                        return;
                    }
                    _isData = false;
                    // Once the message is complete, the event text is the hex of the final packet
                    // only.
                    string result = Utilities.FormatValue(args.CharacteristicValue, DataFormat.Hex);
                    MessageChanged(MsgType.Notify_Event, result, _resultData);

                }
            }

        }
    }
}
