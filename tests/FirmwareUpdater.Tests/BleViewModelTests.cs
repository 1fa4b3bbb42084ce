/*
 * Checks that BleViewModel opens the stub speaker again after an open that left its static notify
 * characteristic null: it clears that private field by reflection between two OpenDevice calls and
 * expects two Connect_Result messages of success.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using BLE_Common;
using Xunit;

namespace FirmwareUpdater.Tests
{
    public class BleViewModelTests
    {
        [Fact]
        public async Task OpenAgainAfterAnOpenThatFoundNoNotifyCharacteristicConnects()
        {
            var viewModel = new BleViewModel();
            var results = new List<string>();
            viewModel.MessageChanged += (type, message, data) =>
            {
                if (type == MsgType.Connect_Result)
                    results.Add(message);
            };
            // The id is the stub watcher's prefix followed by its default speaker name, so the
            // stub's Bluetooth link opens that speaker.
            await viewModel.OpenDevice("BluetoothLE#DemoSpeaker");
            // An open of a device whose service lacks the notify characteristic leaves it so.
            typeof(BleViewModel).GetField("_notifyCharacteristic", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            await viewModel.OpenDevice("BluetoothLE#DemoSpeaker");
            await viewModel.CloseDevice();

            Assert.Equal(new[] { "Success!", "Success!" }, results);
        }
    }
}
