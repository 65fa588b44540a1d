using System;

namespace ZALRAZO.Core.Utils.Checksum
{
    public static class Crc16
    {
        /// <summary>
        /// Right-shift form, so bits are processed least significant first.
        /// </summary>
        private const ushort __POLYNOMIAL = 0xA001;
        private static readonly ushort[] _table;

        /// <summary>
        /// Converts a string containing hex into an array of bytes.
        /// Useful for computing CRC16 on a hex string since this library expects a byte array.
        /// The string must be in order and even (I.E 12 34, NOT 123 4)
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] HexToBytes(string input)
        {
            // Each pair of characters becomes one byte: "1A2B" gives { 0x1A, 0x2B }. A trailing
            // odd character is dropped, and a non-hex pair throws FormatException.
            var retval = new byte[input.Length / 2];
            for (var i = 0; i < retval.Length; i++)
                retval[i] = Convert.ToByte(input.Substring(2 * i, 2), 16);

            return retval;
        }

        /// <summary>
        /// Computes a CRC16 for the given byte array.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static ushort ComputeChecksum(byte[] bytes)
        {
            // Starts at 0 with no final XOR, so empty input returns 0.
            ushort crc = 0;
            for (var i = 0; i < bytes.Length; ++i)
            {
                // The low byte of crc XOR the input byte picks the table entry; the high byte
                // shifts down.
                var index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ _table[index]);
            }

            return crc;
        }

        /// <summary>
        /// Computes a CRC16 for the given byte array and returns it as a little endian byte array
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] ComputeChecksumBytes(byte[] bytes)
        {
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }

        static Crc16()
        {
            // Entry i is the CRC of the single byte i, worked bit by bit; the checksum loop uses
            // it for speed.
            _table = new ushort[256];
            for (ushort i = 0; i < _table.Length; ++i)
            {
                ushort value = 0;
                var temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                        value = (ushort)((value >> 1) ^ __POLYNOMIAL);
                    else
                        value >>= 1;

                    temp >>= 1;
                }

                _table[i] = value;
            }
        }
    }
}
