/*
 * Exposes SMBus and PMBus operations on one bridge-board bus: each method forwards to the matching
 * wrapper call with the stored bus index, records the result in Status and throws
 * BridgeboardException on a negative result only when Throwable is true. Frequency handling
 * repeats the I2C logic, using the same I2C frequency calls and capability query on this bus.
 * PecEnable, ExtCmdEnable and ExtCmd are live board settings read or written on every access, and
 * the two extended-command properties share one wrapper setting that each setter updates by
 * read-modify-write.
 */
using System;
using System.Collections.Generic;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class SMBus
    {
        private readonly Bridgeboard boardref;
        private readonly int bus;
        private int maxFrequency;
        private bool supportCustomizedFrequency;
        /// <summary>
        /// Capability bit 30, also passed to I2CSetFrequency as the selector for an arbitrary rate.
        /// </summary>
        private const int customizedFreq = 0x4000_0000;
        /// <summary>
        /// Index-aligned lists: entry i pairs an enum bit with its rate, and InitFreq fills both
        /// together.
        /// </summary>
        private readonly List<int> supportedFreqEnum = new List<int>();
        private readonly List<int> supportedFrequency = new List<int>();
        internal SMBus(Bridgeboard board, int bus)
        {
            boardref = board;
            this.bus = bus;
            // Status after construction holds the capability query's result; on failure no rates
            // are listed and MaxFrequency is 0.
            InitFreq();
        }
        public int BusIndex { get => bus; }

        /// <summary>
        /// Defaults to BelowEqual, the enum's zero value.
        /// </summary>
        public ApproximatingMode FrequencyMode { get; set; }

        public int Frequency
        {
            get
            {
                Status = boardref.bridgeboard.I2CGetFrequency(bus, out int freq);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return freq;
            }
            set
            {
                // Exact table match first, then the custom selector if bit 30 was reported, then
                // approximation; e.g. with {400, 100} and no custom support, 300 in BelowEqual
                // mode sends enum 2 for 100 while still passing 300 as the value.
                int idx = supportedFrequency.FindIndex((int val) => val == value);
                if (idx >= 0)
                {
                    Status = boardref.bridgeboard.I2CSetFrequency(bus, supportedFreqEnum[idx], value);
                }
                else if (supportCustomizedFrequency)
                {
                    Status = boardref.bridgeboard.I2CSetFrequency(bus, customizedFreq, value);
                }
                else
                {
                    int freqEnum = FindNearestFreq(value);
                    if (freqEnum < 0)
                    {
                        // -1 here, e.g. with no supported rates, is stored as Status and the
                        // setter returns without a hardware call.
                        Status = freqEnum;
                        if (Throwable) throw new BridgeboardException(Status);
                        return;
                    }
                    Status = boardref.bridgeboard.I2CSetFrequency(bus, freqEnum, value);
                }
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
            }
        }

        public int MaxFrequency => maxFrequency;

        public bool SupportCustomizedFrequency => supportCustomizedFrequency;

        /// <summary>
        /// A new array on each read.
        /// </summary>
        public int[] SupportedFrequency => supportedFrequency.ToArray();

        /// <summary>
        /// Not cached: each get and set is a board call, so even reading it overwrites Status.
        /// </summary>
        public bool PecEnable
        {
            get
            {
                Status = boardref.bridgeboard.SMBusGetPecEnable(BusIndex, out bool val);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return val;
            }
            set
            {
                Status = boardref.bridgeboard.SMBusSetPecEnable(BusIndex, value);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
            }
        }

        public bool ExtCmdEnable
        {
            get
            {
                // Reads both parts of the extended-command setting and discards the command byte.
                Status = boardref.bridgeboard.ExtPMBusGetExtCmdSetting(BusIndex, out bool en, out byte _);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return en;
            }
            set
            {
                // Read-modify-write: the current ExtCmd is fetched from the board first, which
                // sets Status and throws on failure when Throwable is set, then the set call
                // replaces Status; this keeps the command byte while only the flag changes.
                Status = boardref.bridgeboard.ExtPMBusSetExtCmdSetting(BusIndex, value, ExtCmd);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
            }
        }

        public byte ExtCmd
        {
            get
            {
                Status = boardref.bridgeboard.ExtPMBusGetExtCmdSetting(BusIndex, out bool _, out byte extCmd);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return extCmd;
            }
            set
            {
                // Mirror of the ExtCmdEnable setter: the current enable flag is read first so that
                // only the command byte changes.
                Status = boardref.bridgeboard.ExtPMBusSetExtCmdSetting(BusIndex, ExtCmdEnable, value);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
            }
        }

        /// <summary>
        /// When false, callers must inspect the return value or Status after every call.
        /// </summary>
        public bool Throwable { get; set; }
        public int Status { get; private set; }

        /// <summary>
        /// Like every operation below, it stores the wrapper's result in Status and returns it
        /// unchanged.
        /// </summary>
        public int QuickCommand(byte slv, bool en)
        {
            Status = boardref.bridgeboard.SMBusQuickCommand(BusIndex, slv, en);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int SendByte(byte slv, byte data)
        {
            Status = boardref.bridgeboard.SMBusSendByte(BusIndex, slv, data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int ReceiveByte(byte slv, out byte data)
        {
            Status = boardref.bridgeboard.SMBusReceiveByte(BusIndex, slv, out data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int WriteByte(byte slv, byte cmd, byte data)
        {
            Status = boardref.bridgeboard.SMBusWriteByte(BusIndex, slv, cmd, data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int WriteWord(byte slv, byte cmd, ushort data)
        {
            Status = boardref.bridgeboard.SMBusWriteWord(BusIndex, slv, cmd, data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int ReadByte(byte slv, byte cmd, out byte data)
        {
            Status = boardref.bridgeboard.SMBusReadByte(BusIndex, slv, cmd, out data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int ReadWord(byte slv, byte cmd, out ushort data)
        {
            Status = boardref.bridgeboard.SMBusReadWord(BusIndex, slv, cmd, out data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// ref lets the wrapper hand back the device's reply word in the same variable that carried
        /// the outgoing word, matching the SMBus process call.
        /// </summary>
        public int ProcessCall(byte slv, byte cmd, ref ushort data)
        {
            Status = boardref.bridgeboard.SMBusProcessCall(BusIndex, slv, cmd, ref data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int BlockWrite(byte slv, byte cmd, byte[] data)
        {
            Status = boardref.bridgeboard.SMBusBlockWrite(BusIndex, slv, cmd, data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// The array comes out of the wrapper call; the caller supplies neither a buffer nor a
        /// length.
        /// </summary>
        public int BlockRead(byte slv, byte cmd, out byte[] data)
        {
            Status = boardref.bridgeboard.SMBusBlockRead(BusIndex, slv, cmd, out data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// ref data carries the block to send and receives the block read back in the same
        /// transaction.
        /// </summary>
        public int BlockWriteReadProcessCall(byte slv, byte cmd, ref byte[] data)
        {
            Status = boardref.bridgeboard.SMBusBlockWriteReadProcessCall(BusIndex, slv, cmd, ref data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int Write32(byte slv, byte cmd, uint data)
        {
            Status = boardref.bridgeboard.SMBusWrite32(BusIndex, slv, cmd, data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int Write64(byte slv, byte cmd, ulong data)
        {
            Status = boardref.bridgeboard.SMBusWrite64(BusIndex, slv, cmd, data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int Read32(byte slv, byte cmd, out uint data)
        {
            Status = boardref.bridgeboard.SMBusRead32(BusIndex, slv, cmd, out data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int Read64(byte slv, byte cmd, out ulong data)
        {
            Status = boardref.bridgeboard.SMBusRead64(BusIndex, slv, cmd, out data);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// Per SMBus, this reads the address of a device signalling an alert and returns it in
        /// dev_adr.
        /// </summary>
        public int GetAlertResponseAddress(out byte dev_adr)
        {
            Status = boardref.bridgeboard.SMBusGetAlertResponseAddress(BusIndex, out dev_adr);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// All items go to the wrapper together as one PMBus group command on this bus.
        /// </summary>
        public int PMBusGroupCommand(in Wrapper.Bridgeboard.PMBusGrpCmdItem[] trans)
        {
            Status = boardref.bridgeboard.PMBusGroupCommand(BusIndex, trans);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// Uses the I2C scan on the same bus index, so it reports devices the same way
        /// I2C.ScanSlaveDevice does.
        /// </summary>
        public int ScanSlaveDevice(out byte[] address)
        {
            Status = boardref.bridgeboard.I2CScan(bus, out address);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        #region private members
        private void InitFreq()
        {
            // Table index i is the rate for capability bit i, e.g. a mask with bits 0 and 10 set
            // yields rates {400, 1000} with enums {1, 1024}.
            int[] freqTable = { 400, 100, 83, 71, 62, 50, 25, 10, 5, 2, 1000, 3400 };
            Status = boardref.bridgeboard.I2CGetFrequencyCapability(bus, out int freqCapa, out int max);
            if (Status == 0)
            {
                for (int i = 0; i < freqTable.Length; i++)
                {
                    if ((freqCapa & (1 << i)) != 0)
                    {
                        supportedFreqEnum.Add(1 << i);
                        supportedFrequency.Add(freqTable[i]);
                    }
                }
                if ((freqCapa & customizedFreq) != 0)
                {
                    supportCustomizedFrequency = true;
                }
                maxFrequency = max;
            }
        }
        #endregion

        /// <summary>
        /// Same selection as in I2C: with rates {400, 100, 1000} and a request of 300, AboveEqual
        /// returns enum 1 (400), BelowEqual enum 2 (100), and Nearest enum 1 because 400 is 100
        /// away and 100 is 200 away; among equal distances Nearest keeps the earlier list entry.
        /// </summary>
        private int FindNearestFreq(int freq)
        {
            int idx = -1, minDelta = int.MaxValue, minFreq = int.MaxValue, maxFreq = 0, minIdx = -1, maxIdx = -1;
            for (int i = 0; i < supportedFrequency.Count; i++)
            {
                switch (FrequencyMode)
                {
                    case ApproximatingMode.AboveEqual:
                        // Tracks the highest rate for the AboveEqual fallback when nothing is at
                        // or above the request, e.g. 2000 falls back to 1000.
                        if (supportedFrequency[i] > maxFreq)
                        {
                            maxFreq = supportedFrequency[i];
                            maxIdx = i;
                        }
                        if (supportedFrequency[i] >= freq)
                        {
                            int delta = Math.Abs(supportedFrequency[i] - freq);
                            if (delta < minDelta)
                            {
                                minDelta = delta;
                                idx = i;
                            }
                            if (delta == 0)
                                goto Exit;
                        }
                        break;
                    case ApproximatingMode.BelowEqual:
                        // Tracks the lowest rate for the BelowEqual fallback, e.g. 50 falls back
                        // to 100.
                        if (supportedFrequency[i] < minFreq)
                        {
                            minFreq = supportedFrequency[i];
                            minIdx = i;
                        }
                        if (supportedFrequency[i] <= freq)
                        {
                            int delta = Math.Abs(supportedFrequency[i] - freq);
                            if (delta < minDelta)
                            {
                                minDelta = delta;
                                idx = i;
                            }
                            if (delta == 0)
                                goto Exit;
                        }
                        break;
                    case ApproximatingMode.Nearest:
                        if (Math.Abs(supportedFrequency[i] - freq) < minDelta)
                        {
                            minDelta = Math.Abs(supportedFrequency[i] - freq);
                            idx = i;
                        }
                        break;
                }
            }
            // Nothing qualified on the requested side, so clamp to the extreme rate. Nearest has
            // no fallback and reports -1, and so does every mode when no rate is supported.
            if (idx < 0)
            {
                switch (FrequencyMode)
                {
                    case ApproximatingMode.AboveEqual:
                        idx = maxIdx;
                        break;
                    case ApproximatingMode.BelowEqual:
                        idx = minIdx;
                        break;
                    default:
                        return -1;
                }
            }
        Exit:
            return idx < 0 ? -1 : supportedFreqEnum[idx];
        }

        #region types
        public enum ApproximatingMode
        {
            BelowEqual,
            Nearest,
            AboveEqual,
        }
        #endregion
    }
}
