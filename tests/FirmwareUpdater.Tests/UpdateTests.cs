/*
 * Tests for the firmware update page. One test drives the guide through to the success page and
 * checks that the speaker receives the same bytes ParseFWFile produces. Others check the status
 * request the page prints, the same-version case, parsing of the speaker's status answer, and
 * which units are chosen from a missing-units bitmap. The environment variables STUB_SPEAKER_CRC
 * and STUB_HID_FW_VERSION are set before a page opens and cleared in finally blocks, so later
 * tests start without them. Frame builds answers with the same five-byte header that the printed
 * status request shows.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using BLE_Common;
using MelriZa;
using WelsaTec;
using Windows.Devices.Bluetooth;
using Xunit;

namespace FirmwareUpdater.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Returns the bytes ParseFWFile leaves in a fresh temp file, after asserting that the
        /// parse succeeded. The file is deleted once read, so each call yields a separate array
        /// that the caller may change.
        /// </summary>
        private static byte[] Firmware()
        {
            string path = Path.GetTempFileName();
            Assert.True(new UpdateInfo().ParseFWFile(path, "FileSize", "FWSector"));
            byte[] image = File.ReadAllBytes(path);
            File.Delete(path);
            return image;
        }

        /// <summary>Guide → Next → Update page → Next: the versions are shown once the speaker is connected.</summary>
        private static Form OpenUpdatePageStep2(appContextDevice app)
        {
            // Waiting for currForm to become Form_Update makes the second click land on the update
            // page rather than the guide.
            Ui.Click(Ui.Page(app), "buttonNext");
            Ui.WaitFor(() => Ui.Field<Form>(app, "currForm") is Form_Update);
            Form update = Ui.Page(app);
            Ui.Click(update, "buttonNext");
            // Returning before label_cur_ver is visible would let callers read the version labels
            // too early.
            Ui.WaitFor(() => Ui.Field<Label>(update, "label_cur_ver").Visible);
            return update;
        }

        /// <summary>A speaker without CRC support takes the image units without their CRC32.</summary>
        [Theory]
        [InlineData(null)]
        [InlineData("0")]
        public void UpdateSendsTheFirmwareToTheSpeakerAndOpensCongratulations(string crc)
        {
            // The theory covers both an unset variable and "0".
            Environment.SetEnvironmentVariable("STUB_SPEAKER_CRC", crc);
            try
            {
                appContextDevice app = Ui.Start();
                Form update = OpenUpdatePageStep2(app);
                Assert.Equal("Current Version: 1.0.2.0", Ui.Run(() => Ui.Field<Label>(update, "label_cur_ver").Text));
                Assert.Equal("Latest Version: 1.0.3.0", Ui.Run(() => Ui.Field<Label>(update, "label_target_ver").Text));
                Assert.True(Ui.Run(() => Ui.Field<Button>(update, "buttonNext").Enabled));

                Ui.Click(update, "buttonNext");
                // The update page closes with NextPage at FormCongratulation.
                Ui.WaitFor(() => Ui.Field<Form>(app, "currForm") is Form_Success);

                // Compares against a fresh Firmware() call, so the whole image must have arrived
                // byte for byte.
                Assert.Equal(Firmware(), Speaker.Last.Image);
                Ui.Leave(Ui.Page(app));
            }
            finally
            {
                // Clearing the variable keeps the CRC setting from reaching later tests in the
                // same process.
                Environment.SetEnvironmentVariable("STUB_SPEAKER_CRC", null);
            }
        }

        [Fact]
        public void StatusRequestCarriesEachVersionByteOfTheFirmwareFile()
        {
            Form update = OpenUpdatePageStep2(Ui.Start());
            byte[] image = Firmware();
            // Offset 0x0E is the third version byte: in the expected frame, TLV 1 reads 01 00 0C
            // 00.
            image[0x0E] = 12;
            File.WriteAllBytes(Ui.Field<string>(update, "speaker_fw_path"), image);
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // Captures what the page prints for the request; the original writer is restored in
            // finally, even if the call throws.
            Console.SetOut(log);
            try
            {
                Ui.Run(() => Ui.Call(update, "checkRemoteStatus", Ui.Call(update, "getOTAFileVersion"), 0, 30));
            }
            finally
            {
                Console.SetOut(console);
            }
            // TLV 1 holds the version 1.0.12.0 in four bytes.
            Assert.Contains("Check Remote Status: 09 01 80 27 00 01 04 00 01 00 0C 00 02 02 00", log.ToString());
            Ui.Leave(update);
        }

        [Fact]
        public void SameVersionNeedsNoUpdate()
        {
            Environment.SetEnvironmentVariable("STUB_HID_FW_VERSION", "1.0.3.0");
            try
            {
                Form update = OpenUpdatePageStep2(Ui.Start());
                Assert.Equal("No update required: the speaker already has the latest firmware.", Ui.Run(() => Ui.Field<Label>(update, "labelPromptMessage").Text));
                Assert.False(Ui.Run(() => Ui.Field<Button>(update, "buttonNext").Enabled));
                Ui.Leave(update);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_HID_FW_VERSION", null);
            }
        }

        /// <summary>
        /// Header is 0x09, the command, 0x80, then the TLV byte count as a little-endian 16-bit
        /// value; counts above 65535 lose their high bits. For example, Frame(1, 0x7F, 4, 0) gives
        /// 09 01 80 03 00 7F 04 00.
        /// </summary>
        private static byte[] Frame(byte command, params byte[] tlvs)
        {
            byte[] frame = new byte[5 + tlvs.Length];
            frame[0] = 0x09;
            frame[1] = command;
            frame[2] = 0x80;
            frame[3] = (byte)tlvs.Length;
            frame[4] = (byte)(tlvs.Length >> 8);
            tlvs.CopyTo(frame, 5);
            return frame;
        }

        [Fact]
        public void StatusAnswerIsReadOnlyWithTheSuccessTlv()
        {
            Form_Update page = Ui.Run(() => new Form_Update());
            // Each TLV is a type, a two-byte little-endian length, then the value: 7F with four
            // zero bytes, 4 = 30, 5 = 01 02, 8 = 07 06 05 04, 9 = 01.
            byte[] status = Frame(1, 0x7F, 4, 0, 0, 0, 0, 0, 4, 1, 0, 30, 5, 2, 0, 1, 2, 8, 4, 0, 7, 6, 5, 4, 9, 1, 0, 1);

            Assert.True((bool)Ui.Call(page, "ota_cmd_request_upgrade", status));
            Assert.True(Ui.Field<bool>(page, "remoteCRCSupport"));
            Assert.Equal(30, RemoteStatus.batteryThreshold);
            Assert.Equal("01 02 ", RemoteStatus.versionName);
            // The bytes 07 06 05 04 read little-endian give 0x04050607.
            Assert.Equal(0x04050607, RemoteStatus.versionCode);

            // Changing the first type from 7F to 7E removes the success TLV, so the same answer is
            // refused.
            status[5] = 0x7E;
            Assert.False((bool)Ui.Call(page, "ota_cmd_request_upgrade", status));
            // A refused upgrade leaves the page in prepare, where the watchdog fails the update in time.
            typeof(Form_Update).GetField("state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(page, eSTATE.STATE_PREPARE);
            // Passed through the characteristic-change handler, the refused answer also leaves
            // state unchanged.
            Ui.Call(page, "Sender_CharacteristicValueChanged", null, status);
            Assert.Equal(eSTATE.STATE_PREPARE, Ui.Field<eSTATE>(page, "state"));
            // A success TLV that declares four bytes but carries none is refused as well.
            Assert.False((bool)Ui.Call(page, "ota_cmd_request_upgrade", Frame(1, 0x7F, 4, 0)));
            Ui.Run(() => page.Dispose());
        }

        [Fact]
        public void ReadFileSendsTheUnitsTheBitmapLacks()
        {
            Form_Update page = Ui.Run(() => new Form_Update());
            byte[] image = Firmware();
            File.WriteAllBytes(Ui.Field<string>(page, "speaker_fw_path"), image);
            // Units are 128 bytes, as the asserted segments show.
            typeof(Form_Update).GetField("mOtaUnits", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(page, 128);

            // The window from 512 lacks its units 1 and 3; unit 3 is the image's short last one.
            ArrayList units = (ArrayList)Ui.Call(page, "readFile", 512, 488, new byte[] { 0xF5 });

            // In 0xF5 = 11110101, the clear bits counted from the lowest are 1 and 3. The 488
            // bytes from 512 reach the image end at 1000, so unit 3 spans 896 to 999, and bits 4
            // to 7 lie outside the window.
            Assert.Equal(2, units.Count);
            // Units come back in bitmap order, with unit 1 at 512 + 128 = 640 first.
            Assert.Equal(new ArraySegment<byte>(image, 640, 128), (byte[])units[0]);
            Assert.Equal(new ArraySegment<byte>(image, 896, 104), (byte[])units[1]);
            Ui.Run(() => page.Dispose());
        }
    }
}
