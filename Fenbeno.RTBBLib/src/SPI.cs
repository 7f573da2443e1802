/*
 * Wraps one SPI bus and one SPMI bus of a Bridgeboard. Each property access or method call becomes
 * a call on boardref.bridgeboard with the stored bus index. Every board call stores its return
 * code in Status. A negative code is a failure: it throws BridgeboardException when Throwable is
 * true, and otherwise is left for the caller to check. SPI reads the bus's frequency capability
 * bits and chip-select pins once at construction, and the Frequency setter maps requested Hz
 * values onto those bits. SPMI copies its transaction and interrupt types to and from the
 * wrapper's structs around each call.
 */
using System;
using System.Collections.Generic;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// Each public member that calls the board overwrites Status, so read Status right after the
    /// call it belongs to.
    /// </summary>
    public class SPI
    {
        /// <summary>
        /// Chooses how FindNearestFreq picks a supported frequency when the requested value is not
        /// in the list. BelowEqual takes the highest value not above it, Nearest the closest value
        /// on either side, and AboveEqual the lowest value not below it.
        /// </summary>
        public enum ApproximatingMode
        {
            BelowEqual, Nearest, AboveEqual
        }

        public enum SPIMode
        {
            IdleLowLeadingEdge = 0, IdleHighLeadingEdge, IdleLowTrailingEdge, IdleHighTrailingEdge,
            /// <summary>
            /// These names restart at 0 and alias the line above. CPHA0CPOL1 equals
            /// IdleHighLeadingEdge (1), and CPHA1CPOL1 equals IdleHighTrailingEdge (3). A value
            /// read back from Mode may therefore print as either name.
            /// </summary>
            CPHA0CPOL0 = 0, CPHA0CPOL1, CPHA1CPOL0, CPHA1CPOL1,
        }

        /// <summary>
        /// Owning board; every call goes through its bridgeboard wrapper together with bus.
        /// </summary>
        Bridgeboard boardref;
        int bus;

        /// <summary>
        /// Bit 30 of the capability mask, apart from the table bits 0-23 built in InitFreqAndCS.
        /// When set it enables SupportCustomizedFrequency, and the Frequency setter then sends it
        /// as the enum for values not in the table.
        /// </summary>
        const int customizedFreq = 1 << 30;

        private byte[] readDataBuffer = new byte[1024];
        private byte[] writeDataBuffer = new byte[1024];

        /// <summary>
        /// Parallel lists filled together in InitFreqAndCS. supportedFreqEnum[i] is the single
        /// capability bit (1 &lt;&lt; n) and supportedFrequency[i] is its Hz value, so an index
        /// found in one list is used in the other. Both lists stay empty if the capability query
        /// fails.
        /// </summary>
        private List<int> supportedFreqEnum = new List<int>();
        private List<int> supportedFrequency = new List<int>();
        /// <summary>
        /// Pin numbers reported by the board for each chip-select index. Indices whose lookup fails
        /// are left out, so a position here need not match the board's index.
        /// </summary>
        private List<int> csPins = new List<int>();
        /// <summary>
        /// Maps a requested frequency in Hz to the board's frequency-enum bit, not to Hz. Returns
        /// -1 when the supported list is empty.
        /// </summary>
        private int FindNearestFreq(int freq)
        {
            // freqIndex is the best candidate's position so far and diff is its distance from
            // freq. Starting diff at int.MaxValue lets the first candidate win.
            int freqIndex = -1, diff = int.MaxValue;
            int minFreq = int.MaxValue, minIndex = 0;
            int maxFreq = 0, maxIndex = -1;
            switch (FrequencyMode)
            {
                // In this branch maxFreq holds the highest supported frequency seen and maxIndex
                // its position, the fallback when every supported value is below the request.
                case ApproximatingMode.AboveEqual:
                    for (int i = 0; i < supportedFrequency.Count; i++)
                    {
                        if (supportedFrequency[i] > maxFreq)
                        {
                            maxFreq = supportedFrequency[i];
                            maxIndex = i;
                        }
                        // Example, with only capability bits 0 and 11 set, so the list is {400000,
                        // 1000000}, and a request of 600000. 400000 is skipped, and 1000000 gives
                        // delta 400000 and becomes freqIndex 1, so the bit 1 << 11 = 2048 is
                        // returned.
                        if (supportedFrequency[i] >= freq)
                        {
                            int delta = Math.Abs(supportedFrequency[i] - freq);
                            if (delta < diff) { diff = delta; freqIndex = i; }
                            // An exact match cannot be beaten, so the loop stops early.
                            if (delta == 0) break;
                        }
                    } break;
                // In this branch minFreq tracks the lowest supported frequency and minIndex its
                // position, the fallback when every supported value is above the request.
                case ApproximatingMode.BelowEqual:
                    for (int i = 0; i < supportedFrequency.Count; i++)
                    {
                        if (supportedFrequency[i] < minFreq)
                        {
                            minFreq = supportedFrequency[i];
                            minIndex = i;
                        }
                        // Example with the same list and a request of 600000: only 400000
                        // qualifies, with delta 200000, so bit 1 is returned.
                        if (supportedFrequency[i] <= freq)
                        {
                            int delta = Math.Abs(supportedFrequency[i] - freq);
                            if (delta < diff) { diff = delta; freqIndex = i; }
                            if (delta == 0) break;
                        }
                    } break;
                // On a tie the earlier list entry is kept, since only a strictly smaller delta
                // replaces it. An empty list leaves freqIndex at -1.
                case ApproximatingMode.Nearest:
                    for (int i = 0; i < supportedFrequency.Count; i++)
                    {
                        if (Math.Abs(supportedFrequency[i] - freq) < diff)
                        {
                            diff = Math.Abs(supportedFrequency[i] - freq);
                            freqIndex = i;
                        }
                    }
                    break;
            }
            // No candidate was found on the requested side. AboveEqual falls back to the highest
            // supported frequency and BelowEqual to the lowest. With an empty list there is no
            // fallback, and -1 is returned.
            if (freqIndex < 0)
            {
                switch (FrequencyMode)
                {
                    case ApproximatingMode.AboveEqual:
                        freqIndex = maxIndex; break;
                    case ApproximatingMode.BelowEqual:
                        freqIndex = minIndex; break;
                    default:
                        return -1;
                }
            }
            return supportedFreqEnum.Count == 0 ? -1 : supportedFreqEnum[freqIndex];
        }

        internal SPI(Bridgeboard board, int bus)
        {
            boardref = board;
            this.bus = bus;
            InitFreqAndCS();
        }

        public int BusIndex => bus;
        public int Frequency
        {
            get
            {
                int value;
                Status = boardref.bridgeboard.SPIGetFrequency(bus, out value);
                // On failure without Throwable, the negative status is returned in place of a
                // frequency, so callers must treat a negative result as an error code.
                if (Status < 0)
                {
                    if (Throwable)
                        throw new BridgeboardException(Status);
                    else
                        return Status;
                }
                return value;
            }
            set
            {
                // An exact table match sends its own bit. Otherwise, if the board allows custom
                // values, bit 30 is sent. Only when neither applies is the value rounded by
                // FindNearestFreq under FrequencyMode. Each of the three board calls passes the
                // requested value itself as the last argument.
                int index = supportedFrequency.FindIndex((val) => val == value);
                if (index >= 0)
                    Status = boardref.bridgeboard.SPISetFrequency(bus, supportedFreqEnum[index], value);
                else if (SupportCustomizedFrequency)
                    Status = boardref.bridgeboard.SPISetFrequency(bus, customizedFreq, value);
                else
                {
                    int freq = FindNearestFreq(value);
                    // Only an empty list of supported frequencies reaches this point. The -1
                    // becomes Status and no board call is made.
                    if (freq < 0)
                    {
                        Status = freq;
                        if (Throwable)
                        {
                            throw new BridgeboardException(Status);
                        }
                        return;
                    }
                    // Example: table {400000, 1000000}, no custom support, Nearest mode, request
                    // 600000. 400000 is closer, so bit 1 is sent together with 600000.
                    Status = boardref.bridgeboard.SPISetFrequency(bus, freq, value);
                }
                // Checks the status of whichever of the three board calls ran.
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }
        public SPIMode Mode
        {
            get
            {
                Status = boardref.bridgeboard.SPIGetMode(bus, out int mode);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
                // The board's integer is cast directly to SPIMode; the values 0-3 match the named
                // members.
                return (SPIMode)mode;
            }
            set
            {
                Status = boardref.bridgeboard.SPISetMode(bus, (int)value);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }
        /// <summary>
        /// MaxFrequency and SupportCustomizedFrequency are set only by InitFreqAndCS. They stay 0
        /// and false if the capability query fails.
        /// </summary>
        public int MaxFrequency { get; private set; }
        public bool SupportCustomizedFrequency { get; private set; }
        /// <summary>
        /// Read only when the Frequency setter must round a value. It defaults to BelowEqual, the
        /// enum's first member with value 0.
        /// </summary>
        public ApproximatingMode FrequencyMode { get; set; }
        /// <summary>
        /// Both return new arrays from ToArray, so changing them leaves the lists unchanged.
        /// </summary>
        public int[] SupportedFrequency => supportedFrequency.ToArray();
        public int[] CSPins => csPins.ToArray();

        /// <summary>
        /// When false, failures show only as negative return values and in Status.
        /// </summary>
        public bool Throwable { get; set; } = false;
        public int Status { get; private set; } = 0;

        /// <summary>
        /// Passes the transaction's command bytes and data buffer without a chip-select pin. The
        /// return value is the board's status, which is also kept in Status.
        /// </summary>
        public int Read(SPITranscation transcation)
        {
            Status = boardref.bridgeboard.SPIRead(bus, transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int Write(SPITranscation transcation)
        {
            Status = boardref.bridgeboard.SPIWrite(bus, transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int ReadWrite(SPITranscation transcation)
        {
            // The same Data array is passed as both the outgoing and the incoming buffer.
            Status = boardref.bridgeboard.SPIReadWrite(bus, transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.Data, transcation.DataLength);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        /// <summary>
        /// Overloads taking csPin also pass that pin and its polarity; activeLow defaults to true.
        /// </summary>
        public int Read(SPITranscation transcation, int csPin, bool activeLow = true)
        {
            Status = boardref.bridgeboard.SPIRead(bus, transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength, csPin, activeLow);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int Write(SPITranscation transcation, int csPin, bool activeLow = true)
        {
            Status = boardref.bridgeboard.SPIWrite(bus, transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength, csPin, activeLow);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int ReadWrite(SPITranscation transcation, int csPin, bool activeLow = true)
        {
            Status = boardref.bridgeboard.SPIReadWrite(bus, transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.Data, transcation.DataLength, csPin, activeLow);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        public int ChipSelect(int csPin, bool activeLow = true)
        {
            Status = boardref.bridgeboard.SPIChipSelect(bus, csPin, activeLow);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        /// <summary>
        /// Unlike the overload below, this one passes no polarity argument to the board.
        /// </summary>
        public int ChipUnselect(int csPin)
        {
            Status = boardref.bridgeboard.SPIChipUnselect(bus, csPin);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int ChipUnselect(int csPin, bool activeLow)
        {
            Status = boardref.bridgeboard.SPIChipUnselect(bus, csPin, activeLow);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int SetCSDelay(int nanoSeconds)
        {
            // A negative delay is rejected before any board call and Status becomes
            // RT_BB_BAD_PARAMETER. With Throwable set, the exception is
            // ArgumentOutOfRangeException rather than BridgeboardException. Zero is passed
            // through.
            if (nanoSeconds < 0)
            {
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                if (Throwable)
                    throw new ArgumentOutOfRangeException(nameof(nanoSeconds));
                return Status;
            }

            Status = boardref.bridgeboard.SPISetCSDelay(bus, nanoSeconds);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int SetFrameDelay(int nanoSeconds)
        {
            // Same check and error path as SetCSDelay, applied to the frame delay.
            if (nanoSeconds < 0)
            {
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                if (Throwable)
                    throw new ArgumentOutOfRangeException(nameof(nanoSeconds));
                return Status;
            }

            Status = boardref.bridgeboard.SPISetFrameDelay(bus, nanoSeconds);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// Runs once, from the constructor. Bit i of the capability mask selects freqMapping[i], so
        /// the table's 24 entries cover bits 0-23. Higher bits other than bit 30 are ignored.
        /// </summary>
        void InitFreqAndCS()
        {
            int[] freqMapping = { 400000, 200000, 100000, 83300, 71400, 62500, 50000, 25000, 10000, 5000, 2000, 1000000, 2000000, 3000000, 5000000, 6000000, 10000000, 12000000, 15000000, 20000000, 24000000, 30000000, 36000000, 60000000, };
            // Only a return of exactly 0 counts as success here, while other members treat any
            // negative value as failure.
            if (boardref.bridgeboard.SPIGetFrequencyCapability(bus, out int capabilities, out int maxFreq) == 0)
            {
                for (int i = 0; i < freqMapping.Length; i++)
                {
                    // Example: capabilities 0x801 has bits 0 and 11 set. That gives enums {1,
                    // 2048} and frequencies {400000, 1000000}.
                    if ((capabilities & (1 << i)) != 0)
                    {
                        supportedFreqEnum.Add(1 << i);
                        supportedFrequency.Add(freqMapping[i]);
                    }
                }
                if ((capabilities & customizedFreq) != 0)
                    SupportCustomizedFrequency = true;
                MaxFrequency = maxFreq;
            }
            int csPinCount = 0;

            if (boardref.bridgeboard.SPIGetCSPinCount(bus, out csPinCount) == 0)
            {
                for (int i = 0; i < csPinCount; i++)
                {
                    // A failed lookup skips that index without stopping the loop.
                    if (boardref.bridgeboard.SPIGetCSPinNumber(bus, i, out int pinnumber) == 0)
                    {
                        csPins.Add(pinnumber);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Managed copy of one wrapper interrupt slot, filled by SPMI.ReadIRQ.
    /// </summary>
    public class SpmiIrqSlot
    {
        public byte SlaveID { get; set; }
        public byte Addr { get; set; }
        public byte DataValue { get; set; }
    }
    /// <summary>
    /// Data is a fixed 16-byte array whose reference cannot be replaced. DataLength says how many
    /// bytes count and is not checked against 16 here.
    /// </summary>
    public class SPMITranscation
    {
        public byte SlaveAddr { get; set; }
        public byte AddrSize { get; set; }
        public ushort DataLength { get; set; }
        public ushort Addr { get; set; }
        public byte[] Data => data;
        private readonly byte[] data = new byte[16];
    }
    /// <summary>
    /// MultiRW copies RW, RC and Trans into a wrapper struct and writes them back after the call.
    /// </summary>
    public class SPMITranscationPack
    {
        public int RW { get; set; }
        public SPMITranscation Trans { get; set; }
        public int RC { get; set; }
    }
    /// <summary>
    /// Follows the same Status and Throwable pattern as SPI, but Throwable comes from the
    /// constructor. Some argument checks throw whatever Throwable says.
    /// </summary>
    public class SPMI
    {
        Bridgeboard boardref;
        int busIndex;

        internal SPMI(Bridgeboard boardref, int busIndex, bool throwable = false)
        {
            this.boardref = boardref;
            this.busIndex = busIndex;
            Throwable = throwable;
        }

        public int BusIndex => busIndex;
        public bool Throwable { get; set; }
        public int Status { get; private set; }

        public string MasterName
        {
            get
            {
                // On failure without Throwable, the name from the wrapper is still returned, so
                // check Status.
                Status = boardref.bridgeboard.SPMIGetMasterName(BusIndex, out string name);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
                return name;
            }
        }
        public byte MasterAddr
        {
            get
            {
                Status = boardref.bridgeboard.SPMIGetMasterAddr(BusIndex, out byte addr);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
                return addr;
            }
            set
            {
                Status = boardref.bridgeboard.SPMISetMasterAddr(BusIndex, value);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }
        public SpmiFreqMode[] FreqModes
        {
            get
            {
                List<SpmiFreqMode> spmimodes = new List<SpmiFreqMode>();
                // Only the bit mask is used; the maximum frequency is discarded. Example: caps
                // 0x83 yields Safe, HS and Custom, in Enum.GetValues order (1, 2, 128).
                Status = boardref.bridgeboard.SPMIGetFreqCap(BusIndex, out ushort caps, out uint maxfrq);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
                foreach (SpmiFreqMode value in Enum.GetValues(typeof(SpmiFreqMode)))
                {
                    if ((caps & (ushort)value) != 0)
                    {
                        spmimodes.Add(value);
                    }
                }
                return spmimodes.ToArray();
            }
        }
        public SpmiFreqMode FreqMode
        {
            get
            {
                Status = boardref.bridgeboard.SPMIGetFreq(BusIndex, out int mode, out int freq);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
                return (SpmiFreqMode)mode;
            }
            set
            {
                // The current frequency is read first so it can be sent back unchanged with the
                // new mode.
                Status = boardref.bridgeboard.SPMIGetFreq(BusIndex, out int mode, out int freq);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
                Status = boardref.bridgeboard.SPMISetFreq(BusIndex, (int)value, freq);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }
        public int FreqKHz
        {
            get
            {
                Status = boardref.bridgeboard.SPMIGetFreq(BusIndex, out int mode, out int freq);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
                return freq;
            }
            set
            {
                // Setting a value always switches the mode to Custom.
                Status = boardref.bridgeboard.SPMISetFreq(BusIndex, (int)SpmiFreqMode.Custom, value);
                if (Status < 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }
        public int ScanSlaveDevice(out uint AvailAddr)
        {
            Status = boardref.bridgeboard.SPMIScanSlaveDevice(BusIndex, out AvailAddr);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }
        public int SendCommand(byte bSlaveID, byte bCmd)
        {
            Status = boardref.bridgeboard.SPMICommand(BusIndex, bSlaveID, bCmd);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }
        public int MultiRW(ref SPMITranscationPack[] packs)
        {
            // Each pack is copied into a wrapper struct and the batch is sent. Results are then
            // copied back into the same pack objects, so the caller sees the updated RW, RC,
            // address fields and data. Every pack needs a non-null Trans.
            Wrapper.Bridgeboard.SSpmiTransactionPack[] wrapperPacks = new Wrapper.Bridgeboard.SSpmiTransactionPack[packs.Length];
            for (int i = 0; i < packs.Length; i++)
            {
                wrapperPacks[i].rw = packs[i].RW;
                wrapperPacks[i].rc = packs[i].RC;
                wrapperPacks[i].sTrans.nSlaveAddr = packs[i].Trans.SlaveAddr;
                wrapperPacks[i].sTrans.nAddr = packs[i].Trans.Addr;
                wrapperPacks[i].sTrans.nAddrSize = packs[i].Trans.AddrSize;
                wrapperPacks[i].sTrans.nDataLength = packs[i].Trans.DataLength;
                // A fresh struct array holds null data, so each element gets its 16-byte array
                // before all 16 bytes are copied.
                wrapperPacks[i].sTrans.data = new byte[16];
                packs[i].Trans.Data.CopyTo(wrapperPacks[i].sTrans.data, 0);
            }
            Status = boardref.bridgeboard.SPMIMultiRW(BusIndex, ref wrapperPacks);
            // With Throwable set, a failure throws before anything is copied back. Otherwise the
            // copy-back runs whatever the status.
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            for (int i = 0; i < wrapperPacks.Length; i++)
            {
                packs[i].RW = wrapperPacks[i].rw;
                packs[i].RC = wrapperPacks[i].rc;
                packs[i].Trans.SlaveAddr = wrapperPacks[i].sTrans.nSlaveAddr;
                packs[i].Trans.Addr = wrapperPacks[i].sTrans.nAddr;
                packs[i].Trans.AddrSize = wrapperPacks[i].sTrans.nAddrSize;
                packs[i].Trans.DataLength = wrapperPacks[i].sTrans.nDataLength;
                wrapperPacks[i].sTrans.data.CopyTo(packs[i].Trans.Data, 0);
            }
            return Status;
        }
        public int RegZeroWrite(byte bSlaveID, in byte write)
        {
            Status = boardref.bridgeboard.SPMIRegZeroWrite(BusIndex, bSlaveID, write);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int RegReadExLong(byte bSlaveID, ushort wAddr, byte bDataLength, out byte[] read)
        {
            Status = boardref.bridgeboard.SPMIRegReadExLong(BusIndex, bSlaveID, wAddr, bDataLength, out read);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int RegWriteExLong(byte bSlaveID, ushort wAddr, in byte[] write)
        {
            // More than 8 bytes throws BridgeboardException with RT_BB_BAD_PARAMETER even when
            // Throwable is false, and Status is not updated.
            if (write.Length > 8)
            {
                throw new BridgeboardException((int)ReturnErrorCode.RT_BB_BAD_PARAMETER);
            }
            Status = boardref.bridgeboard.SPMIRegWriteExLong(BusIndex, bSlaveID, wAddr, write);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int RegReadEx(byte bSlaveID, byte bAddr, byte bDataLength, out byte[] read)
        {
            Status = boardref.bridgeboard.SPMIRegReadEx(BusIndex, bSlaveID, bAddr, bDataLength, out read);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int RegWriteEx(byte bSlaveID, byte bAddr, in byte[] write)
        {
            // The limit here is 16 bytes, and it throws the same way whatever Throwable says.
            if (write.Length > 16)
            {
                throw new BridgeboardException((int)ReturnErrorCode.RT_BB_BAD_PARAMETER);
            }
            Status = boardref.bridgeboard.SPMIRegWriteEx(BusIndex, bSlaveID, bAddr, write);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int RegRead(byte bSlaveID, byte bAddr, out byte read)
        {
            // Only addresses 0-31 are accepted. A larger address throws whatever Throwable says,
            // before any board call.
            if (bAddr > 31)
            {
                throw new BridgeboardException((int)ReturnErrorCode.RT_BB_BAD_PARAMETER);
            }
            Status = boardref.bridgeboard.SPMIRegRead(BusIndex, bSlaveID, bAddr, out read);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int RegWrite(byte bSlaveID, byte bAddr, in byte write)
        {
            // Same 0-31 address limit as RegRead.
            if (bAddr > 31)
            {
                throw new BridgeboardException((int)ReturnErrorCode.RT_BB_BAD_PARAMETER);
            }
            Status = boardref.bridgeboard.SPMIRegWrite(BusIndex, bSlaveID, bAddr, write);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int HLRead(byte bSlaveID, ushort wAddr, byte bAddrSize, ushort wDataLength, out byte[] read)
        {
            Status = boardref.bridgeboard.SPMIHLRead(BusIndex, bSlaveID, wAddr, bAddrSize, wDataLength, out read);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int HLWrite(byte bSlaveID, ushort wAddr, byte bAddrSize, in byte[] write)
        {
            Status = boardref.bridgeboard.SPMIHLWrite(BusIndex, bSlaveID, wAddr, bAddrSize, write);
            if (Status < 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }
        public int RequestIRQ(uint nGpioPin)
        {
            Status = boardref.bridgeboard.SPMIRequestIRQ(BusIndex, nGpioPin);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }
        public int CheckIRQPending(out byte pending)
        {

            Status = boardref.bridgeboard.SPMICheckIRQPending(BusIndex, out pending);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }
        public int ReadIRQ(out SpmiIrqSlot[] slot)
        {
            Status = boardref.bridgeboard.SPMIReadIRQ(BusIndex, out Wrapper.Bridgeboard.SSpmiIRQSlot[] sslot);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            // Each wrapper slot becomes a new SpmiIrqSlot holding its slave id, address and data,
            // one entry per returned slot.
            slot = new SpmiIrqSlot[sslot.Length];
            for (int i = 0; i < sslot.Length; i++)
                slot[i] = new SpmiIrqSlot() { Addr = sslot[i].nAddr, SlaveID = sslot[i].nSlaveId, DataValue = sslot[i].nData };
            return Status;
        }
    }
}
