/*
 * Helpers for Windows Runtime Bluetooth work: waiting on a WinRT async operation from Task-based
 * code, and converting between byte arrays, WinRT buffers and space-separated hex text in both
 * directions.
 */
namespace bleUtils {
    using System;
    using System.Linq;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading.Tasks;
    using Windows.Storage.Streams;
    
    
    public static class Extensions {
        
        public static async Task<T> GetResultAsync<T>(this Windows.Foundation.IAsyncOperation<T> asyncOperation) {
            // The wait occupies a thread-pool thread in a tight loop; it ends once Status becomes
            // Completed, Canceled or Error, and GetResults is then called in every case.
            return await Task.Run(() => {
                // spin until the async operation is no longer running
                do
                {
                    ;
                }
                while (asyncOperation.Status == Windows.Foundation.AsyncStatus.Started);
                // by now we have completed the work so get return the result
                return asyncOperation.GetResults();
            });
        }
        
        public static string ToHex(this byte[] data) {
            // Example: {0x0A, 0xFF} becomes "0A FF"; an empty array gives an empty string.
            return string.Join(" ", data.Select(b => string.Format("{0:X2}", b)));
        }
        
        public static byte[] ToData(this string hex) {
            hex = hex.Replace(" ", "").Trim();
            if (hex.Length % 2 == 1) {
                // An odd digit count is padded on the left: "ABC" becomes "0ABC", giving {0x0A,
                // 0xBC}; any pair that is not hex makes Convert.ToByte throw FormatException.
                hex = "0" + hex;
            }
            int length = hex.Length / 2;
            byte[] data = new byte[length];
            for (int i = 0; i < length; i++) {
                data[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return data;
        }
        
        public static byte[] ToBytes(this IBuffer data) {
            var bytes = new byte[data.Length];
            // Reads exactly Length bytes from the buffer, filling the array allocated to that
            // size.
            Windows.Storage.Streams.DataReader.FromBuffer(data).ReadBytes(bytes);
            return bytes;
        }
        
        public static string ToHex(this IBuffer data) {
            return data.ToBytes().ToHex();
        }
    }
}
