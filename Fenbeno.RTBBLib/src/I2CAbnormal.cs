/*
 * Drives the board's abnormal-I2C path, which takes no bus index and can hold SDA or SCL at a
 * level during a transfer. WriteHold and ReadHold forward address, command and data together with
 * hold settings (start bit, time, line enables and directions) to the wrapper, with the same null
 * and length checks, DefaultSlaveAddress updates and Status/Throwable handling as the plain I2C
 * class. Frequency is limited to two settings, and the constructor's capability query fills
 * SupportedFrequency. I2CAbnormalHoldParam carries the hold settings for the overloads that take
 * an I2CTranscation.
 */
using Fenbeno.RTBBLib.Wrapper;
using System;
using System.Collections.Generic;

namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// Plain settings holder; the transaction overloads convert it exactly as the loose parameters
    /// are converted: HoldStartBit and HoldTime cast to uint, the four flags to 1 or 0.
    /// </summary>
    public class I2CAbnormalHoldParam
    {
        public I2CAbnormalHoldParam() { }
        public int HoldStartBit { get; set; }
        public int HoldTime { get; set; }
        public bool holdEnable_SDA { get; set; }
        public bool holdEnable_SCL { get; set; }
        public bool HoldDirection_SDA { get; set; }
        public bool HoldDirection_SCL { get; set; }
    }

    public class I2CAbnormal
    {
        private readonly Bridgeboard boardref;
        private readonly List<int> supportedFreqEnum = new List<int>();
        private readonly List<int> supportedFrequency = new List<int>();

        /// <summary>
        /// Unlike I2C there is no bus argument, and Status after construction holds the capability
        /// query's result.
        /// </summary>
        internal I2CAbnormal(Bridgeboard board)
        {
            boardref = board;
            InitFreq();
        }

        /// <summary>
        /// Overwritten by the WriteHold and ReadHold overloads that take a slave address.
        /// </summary>
        public int DefaultSlaveAddress { get; set; }

        public int Frequency
        {
            get
            {
                Status = boardref.bridgeboard.I2CAbnormalGetFrequency(out int freq);
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return freq;
            }
            set
            {
                // Chooses one of two settings by distance: 300 is 100 from 400 and 200 from 100,
                // so Fast; a tie such as 250 goes to Std because the test is strict.
                // SupportedFrequency is not consulted here.
                if (Math.Abs(value - 400) < Math.Abs(value - 100))
                {
                    Status = boardref.bridgeboard.I2CAbnormalSetFrequency((int)I2CAbnormalFrequency.Fast);
                }
                else
                {
                    Status = boardref.bridgeboard.I2CAbnormalSetFrequency((int)I2CAbnormalFrequency.Std);
                }
                if (Status < 0 && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
            }
        }

        /// <summary>
        /// Fixed value, not read from the board.
        /// </summary>
        public int MaxFrequency => 400;

        public bool SupportCustomizedFrequency => false;

        public int[] SupportedFrequency => supportedFrequency.ToArray();

        public bool Throwable { get; set; }
        public int Status { get; private set; }

        /// <summary>
        /// Separate instance on the same board with its own DefaultSlaveAddress, Status and
        /// Throwable (false); it repeats the capability query.
        /// </summary>
        public I2CAbnormal NewI2CAbnormalClient(int slaveAddr) => new I2CAbnormal(boardref) { DefaultSlaveAddress = slaveAddr };

        /// <summary>
        /// Synchronously write some bytes with start cmd.
        /// </summary>
        /// <param name="slaveAddr">Slave address of the target</param>
        /// <param name="cmd">Command for target</param>
        /// <param name="data">Data to bet written</param>
        /// <param name="cmdLen">The length of command. unit: byte</param>
        /// <param name="writeLen">The length of data to be written. unit: byte 
        /// if writeLen is -1, write all bytes of data.
        /// </param>
        /// <param name="holdStartBit">The starting bit index of data to be holding</param>
        /// <param name="holdTime">The length of time signals maintain the same level(unit:us)</param>
        /// <param name="holdEnable_SDA">Enable holding time on SDA line</param>
        /// <param name="holdEnable_SCL">Enable holding time on SCL line</param>
        /// <param name="holdDirection_SDA">
        /// 0: hold time starts at the falling edge of the previous cycle</br>
        /// 1: hold time starts at the falling edge of the current cycle</br>
        /// </param>
        /// <param name="holdDirection_SCL">
        /// 0: hold time starts at the falling edge of the current cycle</br>
        /// 1: hold time starts at the rising edge of the current cycle</br>
        /// </param>
        /// <returns>Status</returns>
        public int WriteHold(int slaveAddr, int cmd, in byte[] data, int cmdLen, int writeLen, int holdStartBit, int holdTime, bool holdEnable_SDA, bool holdEnable_SCL, bool holdDirection_SDA, bool holdDirection_SCL)
        {
            if (data == null)
            {
                if (Throwable) throw new ArgumentNullException(nameof(data));
                Status = (int)ReturnErrorCode.RT_BB_NO_DATA;
                return Status;
            }
            // -1 stands for the whole array.
            if (writeLen == -1) writeLen = data.Length;
            if (writeLen > data.Length)
            {
                if (Throwable) throw new ArgumentOutOfRangeException(nameof(writeLen));
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            DefaultSlaveAddress = slaveAddr;
            // The casts to uint turn a negative holdStartBit or holdTime into a large value, e.g.
            // -1 becomes 4294967295; the bools become 1 or 0.
            Status = boardref.bridgeboard.I2CAbnormalWriteHold(slaveAddr,
                cmd, cmdLen, data, writeLen, (uint)holdStartBit, (uint)holdTime, holdEnable_SDA ? 1 : 0, holdEnable_SCL ? 1 : 0, holdDirection_SDA ? 1 : 0, holdDirection_SCL ? 1 : 0);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        
        public int WriteHold(int cmd, in byte[] data, int cmdLen, int writeLen, int holdStartBit, int holdTime, bool holdEnable_SDA, bool holdEnable_SCL, bool holdDirection_SDA, bool holdDirection_SCL)
        {
            return WriteHold(DefaultSlaveAddress, cmd, data, cmdLen, writeLen, holdStartBit, holdTime, holdEnable_SDA, holdEnable_SCL, holdDirection_SDA, holdDirection_SCL);
        }

        public int WriteHold(I2CTranscation transcation, I2CAbnormalHoldParam i2CAbnormalHoldParam)
        {
            // 256 is the size of I2CTranscation.Data; no PEC byte is added on this path.
            if (transcation.DataLength > 256)
            {
                if (Throwable)
                    throw new OutOfMemoryException();
                else
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            Status = boardref.bridgeboard.I2CAbnormalWriteHold(transcation.SlaveAddr,
                transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength, (uint)i2CAbnormalHoldParam.HoldStartBit, (uint)i2CAbnormalHoldParam.HoldTime, i2CAbnormalHoldParam.holdEnable_SDA ? 1 : 0, i2CAbnormalHoldParam.holdEnable_SCL ? 1 : 0,  i2CAbnormalHoldParam.HoldDirection_SDA ? 1 : 0,  i2CAbnormalHoldParam.HoldDirection_SCL ? 1 : 0);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        public int ReadHold(int slaveAddr, int cmd, ref byte[] data, int cmdLen, int readLen, int holdStartBit, int holdTime, bool holdEnable_SDA, bool holdEnable_SCL, bool holdDirection_SDA, bool holdDirection_SCL)
        {
            // As in I2C.Read, a null buffer is accepted when readLen is given, then allocated and
            // returned through ref.
            if (data == null && readLen == -1)
            {
                if (Throwable) throw new ArgumentNullException(nameof(data));
                Status = (int)ReturnErrorCode.RT_BB_NO_DATA;
                return Status;
            }
            if (readLen == -1) readLen = data.Length;
            if (data == null) data = new byte[readLen];
            // A longer buffer is fine; only readLen bytes are requested.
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
            Status = boardref.bridgeboard.I2CAbnormalReadHold(slaveAddr,
                cmd, cmdLen, data, readLen, (uint)holdStartBit, (uint)holdTime, holdEnable_SDA ? 1 : 0, holdEnable_SCL ? 1 : 0, holdDirection_SDA ? 1 : 0, holdDirection_SCL ? 1 : 0);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        public int ReadHold(int cmd, ref byte[] data, int cmdLen, int readLen, int holdStartBit, int holdTime, bool holdEnable_SDA, bool holdEnable_SCL, bool holdDirection_SDA, bool holdDirection_SCL)
        {
            return ReadHold(DefaultSlaveAddress, cmd, ref data, cmdLen, readLen, holdStartBit, holdTime, holdEnable_SDA, holdEnable_SCL, holdDirection_SDA, holdDirection_SCL);
        }

        public int ReadHold(I2CTranscation transcation, I2CAbnormalHoldParam i2CAbnormalHoldParam)
        {
            if (transcation.DataLength > 256)
            {
                if (Throwable)
                    throw new OutOfMemoryException();
                else
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                return Status;
            }
            Status = boardref.bridgeboard.I2CAbnormalReadHold(transcation.SlaveAddr,
                transcation.Cmd, transcation.CmdLen, transcation.Data, transcation.DataLength, (uint)i2CAbnormalHoldParam.HoldStartBit, (uint)i2CAbnormalHoldParam.HoldTime, i2CAbnormalHoldParam.holdEnable_SDA ? 1 : 0, i2CAbnormalHoldParam.holdEnable_SCL ? 1 : 0, i2CAbnormalHoldParam.HoldDirection_SDA ? 1 : 0, i2CAbnormalHoldParam.HoldDirection_SCL ? 1 : 0);
            if (Status < 0 && Throwable) throw new BridgeboardException(Status);
            return Status;
        }

        #region private members
        private void InitFreq()
        {
            // Bit 0 of the capability mask enables 400 and bit 1 enables 100; other bits are
            // ignored, and a failed query leaves the list empty.
            int[] freqTable = { 400, 100 };
            Status = boardref.bridgeboard.I2CAbnormalGetFrqeuencyCapability(out int freqCapa);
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
            }
        }
        #endregion
    }
}
