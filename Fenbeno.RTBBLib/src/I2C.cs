/*
 * Wraps one I2C bus of a Bridgeboard: each instance keeps a bus index and forwards writes, reads,
 * scans and frequency changes to boardref.bridgeboard, storing every native result in Status and
 * throwing BridgeboardException for a negative one only when Throwable is true. Construction
 * queries the bus's frequency capability once and turns its bit mask into two parallel lists of
 * enum bits and rates, which the Frequency setter uses to map a requested rate onto an exact,
 * custom or approximated setting. I2CTranscation bundles address, command and a fixed buffer for
 * the transaction overloads, and the PEC variants append or check a CRC-8 byte built by
 * CalculatePEC.
 */
using Fenbeno.RTBBLib.Wrapper;
using System;
using System.Collections.Generic;

namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// Reusable transfer description whose Data buffer is allocated once at 256 bytes; DataLength
    /// says how many of those bytes a transfer uses, and the PEC methods also use the byte at index
    /// DataLength.
    /// </summary>
    public class I2CTranscation
    {
        private readonly byte[] data = new byte[256];
        /// <summary>
        /// CmdLen starts at 1, so a new transaction sends a one-byte command unless the caller
        /// changes it.
        /// </summary>
        public I2CTranscation() => CmdLen = 1;
        public int SlaveAddr { get; set; }
        public int Cmd { get; set; }
        public int CmdLen { get; set; }
        public int DataLength { get; set; }
        public byte[] Data => data;
    }

    public class I2C
    {
        private readonly Bridgeboard boardref;
        private readonly int bus;
        private int maxFrequency;
        private bool supportCustomizedFrequency;
        /// <summary>
        /// Bit 30 of the capability mask; it marks support for arbitrary rates and is also passed
        /// to I2CSetFrequency as the selector when a rate outside the table is requested.
        /// </summary>
        private const int customizedFreq = 0x4000_0000;
        /// <summary>
        /// supportedFreqEnum[i] is the capability bit (1 &lt;&lt; table index) for the rate at
        /// supportedFrequency[i]; both lists are filled together in InitFreq and must stay
        /// index-aligned.
        /// </summary>
        private readonly List<int> supportedFreqEnum = new List<int>();
        private readonly List<int> supportedFrequency = new List<int>();
        private byte hsMasterCode = 0x08;

        internal I2C(Bridgeboard board, int bus)
        {
            boardref = board;
            this.bus = bus;
            // InitFreq runs during construction, so Status right after creation holds the
            // capability query's result; if that query fails both lists stay empty and
            // MaxFrequency reads 0.
            InitFreq();
        }

        /// <summary>
        /// Target of the Write and Read overloads that take no slave address; the overloads that
        /// take one overwrite it, so later calls reuse the last address given.
        /// </summary>
        public int DefaultSlaveAddress { get; set; }

        public int BusIndex => bus;

        public bool SupportedHS => false;

        public byte HSModeMasterCode { get => hsMasterCode; set => hsMasterCode = value; }

        public bool HSModeEnabled
        {
            get => false;
            set 
            {
                // Any assignment fails: it throws when Throwable is set, otherwise it only records
                // -9 in Status, and the getter keeps returning false.
                if (Throwable) throw new NotSupportedException();
                Status = -9;
            }
        }

        /// <summary>
        /// Left unset it is BelowEqual, the enum's zero value, so an unsupported rate rounds down
        /// by default.
        /// </summary>
        public ApproximatingMode FrequencyMode { get; set; }

        public int Frequency 
        { 
            get
            {
                // When Throwable is false a failure shows only in Status, so callers should check
                // it before trusting the returned rate.
                Status = boardref.bridgeboard.I2CGetFrequency(bus, out int freq);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return freq;
            }
            set
            {
                // With supported rates {400, 100}, setting 100 matches index 1 and sends enum bit
                // 2; setting 300 goes to the custom selector if bit 30 was reported, otherwise to
                // FindNearestFreq.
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
                    // FindNearestFreq returns an enum bit or -1; in this branch the requested
                    // value itself, not the chosen table rate, is still passed as the third
                    // argument.
                    int freqEnum = FindNearestFreq(value);
                    if (freqEnum < 0)
                    {
                        // A -1 from FindNearestFreq, reached for example when no rate is
                        // supported, becomes the status and no hardware call is made.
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
        /// Returns a new array on each read, so changing it does not affect the lists the Frequency
        /// setter uses.
        /// </summary>
        public int[] SupportedFrequency => supportedFrequency.ToArray();

        /// <summary>
        /// When false, failures are reported only through return values and Status; when true,
        /// negative native results and argument errors throw instead.
        /// </summary>
        public bool Throwable { get; set; }
        /// <summary>
        /// Result of the most recent call on this instance, including property reads; negative
        /// values are failures.
        /// </summary>
        public int Status { get; private set; }

        /// <summary>
        /// The client is a separate instance on the same board and bus: it repeats the capability
        /// query and starts with Throwable false, BelowEqual mode and its own Status.
        /// </summary>
        public I2C NewI2CClient(int slaveAddr) => new I2C(boardref, bus) { DefaultSlaveAddress = slaveAddr };

        /// <summary>
        /// Synchronously write some bytes with start cmd.
        /// </summary>
        /// <param name="slaveAddr">Slave address of the target</param>
        /// <param name="cmd">Command for target</param>
        /// <param name="data">Data to bet written</param>
        /// <param name="cmdLen">The length of command. unit: byte</param>
        /// <param name="writeLen">
        /// The length of data to be written. unit: byte 
        /// if writeLen is -1, write all bytes of data.
        /// </param>
        /// <returns>Status</returns>
        public int Write(int slaveAddr, int cmd, in byte[] data, 
            int cmdLen = 1, int writeLen = -1)
        {
            if (data == null)
            {
                if (Throwable) throw new ArgumentNullException(nameof(data));
                Status = (int)ReturnErrorCode.RT_BB_NO_DATA;
                return Status;
            }
            // -1 means the whole array, e.g. a 4-byte array with writeLen -1 sends 4 bytes.
            if (writeLen == -1) writeLen = data.Length;
            if (writeLen > data.Length)
            {
                if (Throwable) throw new ArgumentOutOfRangeException(nameof(writeLen));
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            // Stored before the transfer, so it changes even if the write then fails.
            DefaultSlaveAddress = slaveAddr;
            Status = boardref.bridgeboard.I2CWrite(bus, slaveAddr,
                cmd, cmdLen, data, writeLen);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }


        public int Write(int cmd, in byte[] data,
            int cmdLen = 1, int writeLen = -1)
        {
            return Write(DefaultSlaveAddress, cmd, data, cmdLen, writeLen);
        }

        public int Write(I2CTranscation transcation)
        {
            // The limit matches the 256-byte Data buffer; the transaction overloads neither read
            // nor update DefaultSlaveAddress.
            if (transcation.DataLength > 256)
            {
                if (Throwable)
                    throw new OutOfMemoryException();
                else
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            Status = boardref.bridgeboard.I2CWrite(bus, transcation.SlaveAddr,
                transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        public int WriteWithPEC(I2CTranscation transcation)
        {
            // 255 leaves room for the PEC byte, stored at Data[DataLength] and sent as one extra
            // byte; e.g. DataLength 4 sends Data[0..3] plus the PEC in Data[4].
            if (transcation.DataLength > 255)
            {
                if (Throwable)
                    throw new OutOfMemoryException();
                else
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            // Overwrites whatever the caller had at that index before the send.
            transcation.Data[transcation.DataLength] = CalculatePEC(transcation);
            Status = boardref.bridgeboard.I2CWrite(bus, transcation.SlaveAddr,
                transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength + 1);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// Synchronously read some bytes with start cmd.
        /// </summary>
        /// <param name="slaveAddr">Slave address of the target.</param>
        /// <param name="cmd">Command for target.</param>
        /// <param name="data">
        /// Buffer of Data to be read.</br>
        /// It will be allocated if it is NULL and readLen is not -1.</br>
        /// </param>
        /// <param name="cmdLen">The length of command. unit: byte</param>
        /// <param name="readLen">The length of data to be read. unit: byte.</br>
        /// if readLen is -1. read all bytes of data. 
        /// </param>
        /// <returns>Status</returns>
        public int Read(int slaveAddr, int cmd, 
            ref byte[] data, int cmdLen = 1, int readLen = -1)
        {
            // Only the null-and-unsized case is rejected; a null buffer with an explicit readLen
            // is allocated below and handed back through ref.
            if (data == null && readLen == -1)
            {
                if (Throwable) throw new ArgumentNullException(nameof(data));
                Status = (int)ReturnErrorCode.RT_BB_NO_DATA;
                return Status;
            }
            if (readLen == -1) readLen = data.Length;
            // e.g. data null and readLen 8 gives a fresh 8-byte array that the caller receives
            // after the call.
            if (data == null) data = new byte[readLen];
            // A larger buffer is allowed; only the first readLen bytes are requested.
            if (data.Length < readLen)
            {
                if (Throwable)
                    throw new InsufficientMemoryException(
                        $"data.Length = {data.Length}, readLen = {readLen}");
                else
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            DefaultSlaveAddress = slaveAddr;
            Status = boardref.bridgeboard.I2CRead(bus, DefaultSlaveAddress,
                cmd, cmdLen, data, readLen);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        public int Read(int cmd, ref byte[] data, int cmdLen = 1, int readLen = -1)
        {
            return Read(DefaultSlaveAddress, cmd, ref data, cmdLen, readLen);
        }

        public int Read(I2CTranscation transcation)
        {
            if (transcation.DataLength > 256)
            {
                if (Throwable)
                    throw new OutOfMemoryException();
                else
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            Status = boardref.bridgeboard.I2CRead(bus, transcation.SlaveAddr,
                transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        public int ReadWithPEC(I2CTranscation transcation)
        {
            if (transcation.DataLength > 255)
            {
                if (Throwable)
                    throw new OutOfMemoryException();
                else
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            // One byte more than DataLength is requested so the device's PEC lands at
            // Data[DataLength].
            Status = boardref.bridgeboard.I2CRead(bus, transcation.SlaveAddr,
                transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength + 1);
            // The check runs only on a zero status, and a mismatch replaces it with -43 so it is
            // thrown like any other failure when Throwable is set.
            if (Status == 0)
            {
                byte pec = CalculatePEC(transcation, false);
                if (transcation.Data[transcation.DataLength] != pec)
                    Status = -43;
            }
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        public int ScanSlaveDevice(out byte[] address)
        {
            Status = boardref.bridgeboard.I2CScan(bus, out address);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        #region private members
        private void InitFreq()
        {
            // Index i of this table is the rate for capability bit i; e.g. mask 0x403 (bits 0, 1
            // and 10) yields enums {1, 2, 1024} and rates {400, 100, 1000}.
            int[] freqTable = { 400, 100, 83, 71, 62, 50, 25, 10, 5, 2, 1000, 3400 };
            // max is stored unchanged as MaxFrequency and is not compared with the table.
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

        /// <summary>
        /// SMBus-style PEC, a CRC-8 over the bytes of the transfer: a header of the address shifted
        /// left one bit (masked to a byte, so address bit 7 is lost) and CmdLen command bytes,
        /// least significant first, whose CRC is then fed into the CRC over the DataLength data
        /// bytes; the PEC byte itself is excluded.
        /// </summary>
        private byte CalculatePEC(I2CTranscation transcation, bool write = true)
        {
            byte[] crcBuff;
            int cmd = transcation.Cmd;
            byte addrRW = (byte)((transcation.SlaveAddr << 1) & 0xFF);
            if (write)
            {
                // Write form, e.g. SlaveAddr 0x50, Cmd 0x1234, CmdLen 2 gives header {0xA0, 0x34,
                // 0x12}; with CmdLen 1 only 0x34 is used.
                crcBuff = new byte[1 + transcation.CmdLen];
                crcBuff[0] = addrRW;
                for (int i = 1; i <= transcation.CmdLen; i++)
                {
                    crcBuff[i] = (byte)(cmd & 0xFF);
                    cmd >>= 8;
                }
                byte crcCmd = CRC.Crc8(in crcBuff);
                return CRC.Crc8(transcation.Data, transcation.DataLength, crcCmd);
            }
            else
            {
                // With no command the read starts directly, so the header is only the address with
                // the read bit, e.g. 0xA1 for 0x50.
                if (transcation.CmdLen == 0)
                {
                    crcBuff = new byte[1];
                    crcBuff[0] = (byte)(addrRW | 1);
                }
                else
                {
                    // Combined read: address, command bytes, then the address again with the read
                    // bit, e.g. {0xA0, 0x05, 0xA1} for address 0x50 and command 0x05.
                    crcBuff = new byte[2 + transcation.CmdLen];
                    crcBuff[0] = addrRW;
                    for (int i = 1; i <= transcation.CmdLen; i++)
                    {
                        crcBuff[i] = (byte)(cmd & 0xFF);
                        cmd >>= 8;
                    }
                    crcBuff[transcation.CmdLen + 1] = (byte)(addrRW | 1);
                }
                byte crcCmd = CRC.Crc8(in crcBuff);
                return CRC.Crc8(transcation.Data, transcation.DataLength, crcCmd);
            }
        }

        /// <summary>
        /// Maps an unsupported rate onto a supported one per FrequencyMode and returns its enum
        /// bit, or -1. With rates {400, 100, 1000} and a request of 300, AboveEqual picks 400 (enum
        /// 1), BelowEqual picks 100 (enum 2), and Nearest picks 400 because it is 100 away against
        /// 200; equal distances keep the earlier entry, so 250 gives 400.
        /// </summary>
        private int FindNearestFreq(int freq)
        {
            int idx = -1, minDelta = int.MaxValue, minFreq = int.MaxValue, maxFreq = 0, minIdx = -1, maxIdx = -1;
            for (int i = 0; i < supportedFrequency.Count; i++)
            {
                switch (FrequencyMode)
                {
                    // maxFreq and maxIdx track the highest rate so a request above every rate can
                    // fall back to it.
                    case ApproximatingMode.AboveEqual:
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
            // Fallbacks: AboveEqual with 2000 gets the highest rate, 1000 (enum 1024); BelowEqual
            // with 50 gets the lowest, 100. Nearest, and any mode with an empty list, yields -1.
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
        #endregion

        #region types
        /// <summary>
        /// BelowEqual comes first and so is value 0, the default of FrequencyMode.
        /// </summary>
        public enum ApproximatingMode
        {
            BelowEqual,
            Nearest,
            AboveEqual,
        }
        #endregion
    }
}
