namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// CRC-8 of SMBus PEC: polynomial x^8 + x^2 + x + 1 (0x07), initial value 0, no reflection,
    /// no final XOR. A CRC passed as crc continues over more bytes, so CRC(a) fed into CRC(b)
    /// equals CRC(a followed by b).
    /// </summary>
    internal static class CRC
    {
        /// <param name="length">Number of leading bytes to cover; -1 means the whole array.</param>
        public static byte Crc8(in byte[] data, long length = -1, byte crc = 0)
        {
            if (length < 0)
            {
                length = data.Length;
            }
            for (long i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (byte)((crc & 0x80) != 0 ? (crc << 1) ^ 0x07 : crc << 1);
                }
            }
            return crc;
        }
    }
}
