using System;
using System.Collections.Generic;
using Fenbeno.RTBBLib.Wrapper;
using System.Linq;


namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// Interface for controlling I3C communication,
    /// starting from I2C/SMBUS HL to standard I3C, IBI, SDR, HDR-DDR,
    /// </summary>
    public class I3C
    {
        /// <summary>
        /// Each instance drives one bus of one board. Every property read or write and every
        /// transfer overwrites Status with that call's result, and Throwable decides whether a
        /// nonzero result also throws.
        /// </summary>
        private readonly Bridgeboard boardref;
        private readonly int bus;

        internal I3C(Bridgeboard board, int bus)
        {
            this.boardref = board;
            this.bus = bus;
        }

        /// <summary>
        /// True: Throw exception when error.
        /// </summary>
        public bool Throwable { get; set; } = false;

        /// <summary>
        /// Return the status of I3C interface
        /// </summary>
        public int Status { get; private set; }

        /// <summary>
        /// Bus index of this I3C instance
        /// </summary>
        public int BusIndex => bus;

        /// <summary>
        /// Frequency Mode.
        /// </summary>
        public I3CFrequencyMode FreqMode
        {
            get
            {
                int mode = 0;
                Wrapper.Bridgeboard.SI3CFreqSetting freqSetting = default;
                // Only the mode is returned and the baud values filled alongside it are dropped.
                // mode starts at 0, so a failed read that does not throw returns whatever the
                // board call left there, which is 0 if it left mode untouched.
                Status = boardref.bridgeboard.I3CGetFrequency(bus, ref mode, ref freqSetting);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
                return (I3CFrequencyMode)mode;
            }
            set
            {
                int mode = (int)value;
                Wrapper.Bridgeboard.SI3CFreqSetting freqSetting = new Wrapper.Bridgeboard.SI3CFreqSetting
                {
                    i2cBaud = 0,
                    i3cOpenDrainBaud = 0,
                    i3cPushPullBaud = 0
                };

                // Any mode with bit 0x80 set, for example 0x81, is refused with -1 before the
                // board is contacted. Status keeps its previous value, and nothing is reported
                // when Throwable is false.
                if ((mode & (int)I3CFrequencyMode.Customize) != 0)
                {
                    if (Throwable) throw new BridgeboardException((int)ReturnErrorCode.RT_BB_BAD_PARAMETER);
                    return;
                }

                // All baud fields go out as zero together with the mode.
                Status = boardref.bridgeboard.I3CSetFrequency(bus, mode, freqSetting);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }

        /// <summary>
        /// Frequency setting: baud rate of I2C, I3C OD, I3C PP
        /// </summary>
        public I3CFreqSetting Frequency
        {
            get
            {
                I3CFreqSetting setting = new I3CFreqSetting();
                Wrapper.Bridgeboard.SI3CFreqSetting freqSetting = default;
                // This overload takes no mode. freqSetting starts zeroed, so a failed read that
                // does not throw yields a setting with all bauds 0.
                Status = boardref.bridgeboard.I3CGetFrequency(bus, ref freqSetting);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);

                setting.I2cBaud = freqSetting.i2cBaud;
                setting.I3cOpenDrainBaud = freqSetting.i3cOpenDrainBaud;
                setting.I3cPushPullBaud = freqSetting.i3cPushPullBaud;
                return setting;
            }
            set
            {
                Wrapper.Bridgeboard.SI3CFreqSetting freqSetting = new Wrapper.Bridgeboard.SI3CFreqSetting
                {
                    i2cBaud = value.I2cBaud,
                    i3cOpenDrainBaud = value.I3cOpenDrainBaud,
                    i3cPushPullBaud = value.I3cPushPullBaud
                };
                Status = boardref.bridgeboard.I3CSetFrequency(bus, freqSetting);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }

        /// <summary>
        /// I3C IBI rule (e.g. expect N bytes, ignore length, use pec...)
        /// </summary>
        public I3CIbiRuleSetting IbiRule
        {
            get
            {
                I3CIbiRuleSetting setting = new I3CIbiRuleSetting();
                Wrapper.Bridgeboard.SI3CIbiRuleSetting ibiRule = default;
                byte mask = default;
                Status = boardref.bridgeboard.I3CGetIbiRule(bus, ref ibiRule, ref mask);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);

                setting.HasPayload = ibiRule.ibiHasPayload;
                // Exactly five addresses are copied into the setting's own Address array, which
                // must already hold at least five entries. The mask comes from the separate out
                // value.
                for (int i = 0; i < 5; i++)
                {
                    setting.Address[i] = ibiRule.address[i];
                }
                setting.AddressMask = mask;
                return setting;
            }
            set
            {
                Wrapper.Bridgeboard.SI3CIbiRuleSetting ibiRule = new Wrapper.Bridgeboard.SI3CIbiRuleSetting
                {
                    ibiHasPayload = value.HasPayload,
                    address = new byte[5]
                };
                
                // A null list or one with more than five addresses throws -1 even when Throwable
                // is false, and the board is not called.
                if (value.Address == null)
                {
                     throw new BridgeboardException((int)ReturnErrorCode.RT_BB_BAD_PARAMETER);
                }
                if (value.Address.Length > 5) {
                     throw new BridgeboardException((int)ReturnErrorCode.RT_BB_BAD_PARAMETER);
                }

                // Shorter lists leave the remaining slots zero. For example, two addresses fill
                // slots 0 and 1, and slots 2 to 4 stay 0.
                for (int i = 0; i < value.Address.Length; i++)
                {
                    ibiRule.address[i] = value.Address[i];
                }

                Status = boardref.bridgeboard.I3CSetIbiRule(bus, ibiRule);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }
        /// <summary>
        /// I3C transfer
        /// </summary>
        /// <param name="transfers">I3C transfers</param>
        /// <returns>0: Transfer Pass, Others: Fail</returns>
        public int Transfer(IEnumerable<I3CTransferItem> transfers)
        {
            // Each item becomes one native transfer, kept in the order of the sequence. An empty
            // sequence passes an empty array to the board.
            Wrapper.Bridgeboard.SI3CTransferItem[] nativeItems = new Wrapper.Bridgeboard.SI3CTransferItem[transfers.Count()];

            for (int i = 0; i < transfers.Count(); ++i)
            {
                nativeItems[i].isRead = transfers.ElementAt(i).IsRead;
                nativeItems[i].slv = transfers.ElementAt(i).Slave;
                if (nativeItems[i].isRead)
                {
                    // A read item sends a zero-filled buffer of ReadLen bytes and its own Buffer
                    // is not sent. A write item sends its Buffer as it is.
                    nativeItems[i].data = new byte[transfers.ElementAt(i).ReadLen];
                }
                else
                {
                    nativeItems[i].data = transfers.ElementAt(i).Buffer;
                }
            }

            Status = boardref.bridgeboard.I3CTransfer(bus, nativeItems);

            // Received bytes are assigned back only on success. On failure the read items keep
            // their old Buffer.
            if (Status == 0)
            {
                for (int i = 0; i < transfers.Count(); ++i)
                {
                    if (nativeItems[i].isRead)
                    {
                        transfers.ElementAt(i).Buffer = nativeItems[i].data;
                    }
                }
            }
            else if (Throwable)
            {
                throw new BridgeboardException(Status);
            }

            return Status;
        }

        /// <summary>
        /// I2C legacy register high level write
        /// </summary>
        /// <param name="slv">I2C 7-bit target address</param>
        /// <param name="cmd">Address</param>
        /// <param name="buffer">Data bytes. If is empty, this function will change to read high-level legacy.</param>
        /// <param name="cmd_len">Length of cmd, 1: 8-bit mode, 2: 16-bit mode</param>
        /// <returns>0: transfer pass, others (-1) fail</returns>
        public int I2CHLWrite(byte slv, uint cmd, byte[] buffer, byte cmd_len = 1)
        {
            Status = boardref.bridgeboard.I3CLegacyI2CRegisterHLWrite(bus, slv, cmd, cmd_len, buffer);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);

            return Status;
        }

        /// <summary>
        /// I2C legacy register high level read
        /// </summary>
        /// <param name="slv">I2C 7-bit target address</param>
        /// <param name="cmd">Address</param>
        /// <param name="len">Length that host expected to receive</param>
        /// <param name="buffer">Received data</param>
        /// <param name="cmd_len">Length of cmd, 1: 8-bit mode, 2: 16-bit mode</param>
        /// <returns>0: Transfer pass, others (-1) fail</returns>
        public int I2CHLRead(byte slv, uint cmd, int len, out byte[] buffer, byte cmd_len = 1)
        {
            // When the read fails without throwing, callers get an empty array and never the
            // native output.
            buffer = new byte[0]; // Ensure buffer is not null on failure
            byte[] tempBuffer;
            Status = boardref.bridgeboard.I3CLegacyI2CRegisterHLRead(bus, slv, cmd, cmd_len, len, out tempBuffer);

            if (Status == 0)
            {
                buffer = tempBuffer;
            }
            else if (Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }
    }
}
