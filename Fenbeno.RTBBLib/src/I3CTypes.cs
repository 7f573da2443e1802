/*
 * Plain data holders for I3C setup and transfers: bus clock rates, an IBI rule with a five-byte
 * address table, and one read or write step.
 */
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class I3CFreqSetting
    {
        public uint I2cBaud;
        public uint I3cPushPullBaud;
        public uint I3cOpenDrainBaud;
    }

    public class I3CIbiRuleSetting
    {
        public byte HasPayload;
        public byte AddressMask;
        public byte[] Address = new byte[5];
    }

    public class I3CTransferItem
    {
        public bool IsRead;
        public byte Slave;
        public int ReadLen;
        public byte[] Buffer;
    }
}
