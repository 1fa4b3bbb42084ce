/*
 * Stand-in for the Windows Runtime's byte buffers: Windows.Storage.Streams (IBuffer, DataReader)
 * and Windows.Security.Cryptography.CryptographicBuffer. A buffer here holds a byte array.
 */
using System;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal class ByteBuffer : IBuffer
    {
        internal readonly byte[] Data;

        internal ByteBuffer(byte[] data)
        {
            Data = data;
        }

        public uint Length => (uint)Data.Length;
    }

    public class DataReader
    {
        private readonly byte[] data;
        private int position;

        private DataReader(byte[] data)
        {
            this.data = data;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            // Only buffers made by this stub are accepted here, while the real FromBuffer takes
            // any IBuffer.
            return new DataReader(((ByteBuffer)buffer).Data);
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return new ByteBuffer((byte[])value.Clone());
        }

        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])((ByteBuffer)buffer).Data.Clone();
        }
    }
}
