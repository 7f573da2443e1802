/*
 * Holds one SPI transfer's command, command length and data count, with a fixed 1024-byte buffer
 * reused across transfers.
 */
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class SPITranscation
    {
        public int Cmd { get; set; }
        public int CmdLen { get; set; }
        public int DataLength { get; set; }
        public byte[] Data => data;

        private readonly byte[] data = new byte[1024];
    }
}
