/*
 * Decodes little-endian numbers and hex text from device bytes, and turns a bitmap into the list
 * of bit positions that are zero.
 */
namespace BLE_Common
{
    public static class Utils
    {
        public static int byteArrayToInt(byte[] b, int offset)
        {
            // Bytes 01 02 00 00 give 513, and a top byte of 0x80 or more gives a negative int.
            return (b[offset++] & 0xff) | ((b[offset++] & 0xff) << 8) | ((b[offset++] & 0xff) << 16) | ((b[offset++] & 0xff) << 24);
        }

        public static string byteToHexString(byte[] buffer)
        {
            // {0x0A, 0xFF} gives "0A FF " with a trailing space, and an empty array gives an empty
            // string.
            string text = string.Empty;
            foreach (byte b in buffer)
            {
                text += string.Format("{0:X2} ", b);
            }
            return text;
        }

        public static int byteToInt(byte b)
        {
            return b & 0xff;
        }

        public static int byteArrayToShort(byte[] b, int offset)
        {
            // Not sign-extended, so results range from 0 to 65535.
            return (b[offset++] & 0xff) | ((b[offset++] & 0xff) << 8);
        }

        /// <returns>number of zero bit</returns>
        public static int countZeroBit(byte[] bitmap)
        {
            int count = 0;
            foreach (byte val in bitmap)
            {
                sbyte b = (sbyte)val;
                // b | (b + 1) sets the lowest zero bit, so 0xFA, with two zeros, loops twice
                // before b reaches -1.
                while (b + 1 != 0)
                {
                    b |= (sbyte)(b + 1);
                    count++;
                }
            }
            return count;
        }

        /// <returns> array of index zero. </returns>
        public static int[] getZeroBitIndexMap(byte[] bitmap)
        {
            int[] map = new int[countZeroBit(bitmap)];
            int n = 0;
            int pos = 0;
            foreach (byte b in bitmap)
            {
                for (int i = 0; i < 8; i++)
                {
                    // Bits are read least significant first and numbered across bytes, so [0xFA]
                    // gives [0, 2].
                    int j = pos % 8;
                    if ((b & (1 << j)) == 0)
                    {
                        map[n] = pos;
                        n++;
                    }
                    pos++;
                }
            }
            return map;
        }
    }
}
