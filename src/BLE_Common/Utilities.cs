using bleUtils;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace BLE_Common
{
    enum DataFormat
    {
        Hex
    }

    /// <summary>
    /// Turns the text of a command into the buffer written to a characteristic, and a received
    /// buffer into text.
    /// </summary>
    static class Utilities
    {
        public static IBuffer FormatData(string data, DataFormat format)
        {
            return CryptographicBuffer.CreateFromByteArray(data.ToData());
        }

        public static string FormatValue(IBuffer buffer, DataFormat format)
        {
            return buffer.ToHex();
        }
    }
}
