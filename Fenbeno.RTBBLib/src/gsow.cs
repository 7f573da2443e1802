/*
 * Drives the board's GSOW output with the same pattern as GSMW, but with no pin mask: base clock
 * and mode, data capacity, and sending ushort words. Successful queries store the returned value
 * and reset Status to 0; negative returns stay in Status and throw only when Throwable is set.
 * baseClk caches the last known clock, or -1 when unknown, and BaseClkMode relies on it so that a
 * mode change re-applies the current clock.
 */
using System;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class GSOW
    {
        private Bridgeboard boardref;
        private GSBaseClkMode baseClkMode = GSBaseClkMode.AboveEqual;
        /// <summary>
        /// -1 until the clock has been read or set successfully.
        /// </summary>
        private int baseClk = -1;

        internal GSOW(Bridgeboard boardref, bool throwable = false)
        {
            this.boardref = boardref;
            this.Throwable = throwable;
        }
        public bool Throwable { get; set; }
        public int Status { get; private set; }

        public GSBaseClkMode BaseClkMode
        {
            get
            {
                return baseClkMode;
            }
            set
            {
                if (baseClkMode == value)
                {
                    return;
                }

                // Reads the clock when none is cached; if the read fails, the mode is left
                // unchanged.
                if (baseClk < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    baseClk = BaseClk;
                    if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                    {
                        if (Throwable)
                        {
                            throw new BridgeboardException(Status);
                        }

                        return;
                    }
                }

                Status = boardref.bridgeboard.GSOWSetBaseClk(baseClk, (int)value);
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    if (Throwable)
                    {
                        throw new BridgeboardException(Status);
                    }
                    return;
                }

                // Stores the applied clock and records the new mode only after success, so a
                // failed set leaves the old mode in place.
                baseClk = Status;
                Status = 0;
                baseClkMode = value;
            }
        }

        public int BaseClk
        {
            get
            {
                // Clears the cache first, so a failed read leaves -1.
                baseClk = -1;
                Status = boardref.bridgeboard.GSOWGetBaseClk();
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    if (Throwable)
                    {
                        throw new BridgeboardException(Status);
                    }
                }
                else
                {
                    baseClk = Status;
                    Status = 0;
                }

                return baseClk;
            }
            set
            {
                // Applies the requested clock under the current mode and caches the value the
                // board returns.
                Status = boardref.bridgeboard.GSOWSetBaseClk(value, (int)baseClkMode);
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    if (Throwable)
                    {
                        throw new BridgeboardException(Status);
                    }
                    return;
                }

                baseClk = Status;
                Status = 0;
            }
        }

        public int DataMaxCount
        {
            get
            {
                // Returns -1 when the query fails and Throwable is off.
                int dataMaxCount = -1;
                Status = boardref.bridgeboard.GSOWGetDataMaxCount();
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    if (Throwable)
                    {
                        throw new BridgeboardException(Status);
                    }
                }
                else
                {
                    dataMaxCount = Status;
                    Status = 0;
                }

                return dataMaxCount;
            }
        }

        public int SendData(in ushort[] data, int length = -1, bool isCheckAck = false)
        {
            if (data == null)
            {
                if (Throwable)
                {
                    throw new ArgumentNullException(nameof(data));
                }
                else
                {
                    Status = (int)ReturnErrorCode.RT_BB_NO_DATA;
                    return Status;
                }
            }

            // As in GSMW, a length of -1 stands for the whole array; any other negative value is
            // passed to the board unchanged.
            if (length > data.Length)
            {
                if (Throwable)
                {
                    throw new ArgumentOutOfRangeException(nameof(length));
                }
                else
                {
                    Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER;
                    return Status;
                }
            }

            if (length == -1)
            {
                length = data.Length;
            }

            // Sends the words without any pin mask, unlike the GSMW call.
            Status = boardref.bridgeboard.GSOWSendData(data, length, isCheckAck);
            if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// The transaction's Mask is ignored here; only Data and Length are used.
        /// </summary>
        public int SendData(GSTranscation transcation, bool isCheckAck = false)
        {
            return SendData(transcation.Data, transcation.Length, isCheckAck);
        }
    }
}
