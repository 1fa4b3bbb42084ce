/*
 * Tests the program's small helpers: little-endian and hex decoding in Utils, zero-bit maps, the
 * hex and buffer extension methods, awaiting an IAsyncOperation, timing out a task, and UpdateInfo
 * writing the firmware image from its resource into a temporary file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BLE_Common;
using bleUtils;
using MelriZa;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Xunit;

namespace FirmwareUpdater.Tests
{
    public class HelperTests
    {
        [Fact]
        public void UtilsDecodeLittleEndianAndHex()
        {
            // Reading starts at index 1, so the bytes are 1, 2, 0, 0 in little-endian order: 1 + 2
            // × 256 = 513.
            Assert.Equal(513, Utils.byteArrayToInt(new byte[] { 9, 1, 2, 0, 0 }, 1));
            // A top byte of 0x80 yields int.MinValue, so the result is signed.
            Assert.Equal(-2147483648, Utils.byteArrayToInt(new byte[] { 0, 0, 0, 0x80 }, 0));
            // FF FF gives 65535 rather than -1, so this "short" comes back unsigned.
            Assert.Equal(65535, Utils.byteArrayToShort(new byte[] { 0xFF, 0xFF }, 0));
            Assert.Equal(255, Utils.byteToInt(0xFF));
            // Every byte is followed by a space, the last one included, unlike ToHex below.
            Assert.Equal("0A FF ", Utils.byteToHexString(new byte[] { 0x0A, 0xFF }));
        }

        [Fact]
        public void UtilsListZeroBitsLeastSignificantFirstAcrossBytes()
        {
            // 0xFA is 11111010, with zero bits 0 and 2, and 0xFE is 11111110, with bit 0 zero,
            // which is index 8 across the bytes, so three in all.
            Assert.Equal(3, Utils.countZeroBit(new byte[] { 0xFA, 0xFE }));
            Assert.Equal(new[] { 0, 2, 8 }, Utils.getZeroBitIndexMap(new byte[] { 0xFA, 0xFE }));
            Assert.Empty(Utils.getZeroBitIndexMap(new byte[] { 0xFF }));
        }

        [Fact]
        public void ExtensionsConvertBetweenBytesHexAndBuffers()
        {
            Assert.Equal("0A FF", new byte[] { 0x0A, 0xFF }.ToHex());
            // The tokens are split at spaces, and a single digit "A" is read as 0x0A.
            Assert.Equal(new byte[] { 0x0A, 0xBC }, "A BC".ToData());
            Assert.Throws<FormatException>(() => "ZZ".ToData());
            // The IBuffer goes through the stub CryptographicBuffer and is shown in the same
            // spaced form as a byte array.
            Assert.Equal("01 02 03", CryptographicBuffer.CreateFromByteArray(new byte[] { 1, 2, 3 }).ToHex());
        }

        [Fact]
        public async Task GetResultAsyncWaitsForTheOperation()
        {
            // The result arrives only after 100 ms, so GetResultAsync has to wait for completion
            // rather than read the result at once.
            Task<int> work = Task.Delay(100).ContinueWith(_ => 7);
            IAsyncOperation<int> operation = new Operation(work);

            Assert.Equal(7, await operation.GetResultAsync());
        }

        /// <summary>
        /// A minimal operation that reports Started until its task finishes and then returns the
        /// task's result, so the helper is exercised only through Status and GetResults.
        /// </summary>
        private class Operation : IAsyncOperation<int>
        {
            private readonly Task<int> task;

            public Operation(Task<int> task)
            {
                this.task = task;
            }

            public AsyncStatus Status => task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;

            public int GetResults()
            {
                return task.Result;
            }
        }

        [Fact]
        public async Task TimeoutAfterReturnsTheResultOrThrows()
        {
            Assert.Equal(5, await Task.FromResult(5).TimeoutAfter(TimeSpan.FromSeconds(1)));
            // The TaskCompletionSource is never completed, so only the 50 ms limit can end the
            // wait.
            await Assert.ThrowsAsync<TimeoutException>(() => new TaskCompletionSource<int>().Task.TimeoutAfter(TimeSpan.FromMilliseconds(50)));
            // A faulted task surfaces its own exception, not a TimeoutException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Task.FromException<int>(new InvalidOperationException()).TimeoutAfter(TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void UpdateInfoReadsTheFirmwareResourceFile()
        {
            var info = new UpdateInfo();
            // These values come from the firmware resource file in the program folder, which Ui's
            // module initializer sets as the application base.
            Assert.Equal("DemoSpeaker", info.broadcast_name);
            Assert.Equal("055E", info.HID_PID);
            Assert.Equal("1.0.3.0", info.device_target_fw_version);

            string path = Path.Combine(Path.GetTempPath(), "speakerfw-test.bin");
            // The image is written to the given path using the sizes that UpdateInfo itself holds.
            Assert.True(info.ParseFWFile(path, info.FILESIZE, info.FWSECTOR));
            byte[] image = File.ReadAllBytes(path);
            Assert.Equal(1000, image.Length);
            Assert.Equal(new byte[] { 1, 0, 3, 0 }, new ArraySegment<byte>(image, 0x0C, 4));
            Assert.Equal(1000, BitConverter.ToInt32(image, 0x38));

            info.DeleteTemporaryFWFile(path);
            Assert.False(File.Exists(path));
            // The folder of this path doesn't exist, and the expected outcome is false rather than
            // an exception.
            Assert.False(info.ParseFWFile(Path.Combine(path, "missing", "fw.bin"), info.FILESIZE, info.FWSECTOR));
        }
    }
}
