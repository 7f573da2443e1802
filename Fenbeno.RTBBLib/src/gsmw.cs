/*
 * Drives the board's GSMW output. It reports pin count, pin mask and data capacity, sets the base
 * clock and its mode, and sends ushort data words under a pin mask. Query properties treat a
 * non-negative handle return as the value itself, store it, then set Status to 0. A negative
 * return stays in Status and throws only when Throwable is set. baseClk and allPinMask hold -1
 * until known, and BaseClkMode and SendData refill them from the board when needed. GSTranscation
 * bundles a length, a mask and a 4096-word buffer for the overload that sets the mask before
 * sending.
 */
using System;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class GSTranscation
    {
        public int Length { get; set; }

        public ushort Mask { get; set; }

        /// <summary>
        /// Fixed at 4096 words; a Length larger than this is rejected by SendData with
        /// BAD_PARAMETER, or an exception when Throwable is set.
        /// </summary>
        private readonly ushort[] data = new ushort[4096];
        public ushort[] Data => data;
    }

    public class GSMW
    {
        private Bridgeboard boardref;
        private GSBaseClkMode baseClkMode = GSBaseClkMode.AboveEqual;
        private int baseClk = -1;
        /// <summary>
        /// -1 means not yet known; SendData fetches the mask on demand, and the setter stores any
        /// value without contacting the board.
        /// </summary>
        private int allPinMask = -1;

        internal GSMW(Bridgeboard boardref, bool throwable = false)
        {
            this.boardref = boardref;
            this.Throwable = throwable;
        }
        public bool Throwable { get; set; }
        public int Status { get; private set; }

        public int PinCount
        {
            get
            {
                // Returns -1 when the query fails and Throwable is off.
                int pinCount = -1;
                Status = boardref.bridgeboard.GSMWGetPinCount();
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    if (Throwable)
                    {
                        throw new BridgeboardException(Status);
                    }
                }
                else
                {
                    pinCount = Status;
                    Status = 0;
                }

                return pinCount;
            }
        }

        public int AllPinMask
        {
            get
            {
                Status = boardref.bridgeboard.GSMWGetAllPinMask();
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    if (Throwable)
                    {
                        throw new BridgeboardException(Status);
                    }

                    // On failure the error code itself is cached, so it stays negative and the
                    // next SendData queries the board again.
                    allPinMask = Status;
                }
                else
                {
                    allPinMask = Status;
                    Status = 0;
                }
                return allPinMask;
            }

            set
            {
                // Only caches the mask locally; it reaches the board with the next SendData call,
                // cast to ushort.
                allPinMask = value;
            }
        }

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

                // With no clock cached, reads it first so that the mode change keeps the current
                // frequency. If that read fails, the mode stays unchanged, and BaseClk has already
                // thrown if Throwable is set.
                if (baseClk < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    baseClk = BaseClk;
                    if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                    {
                        return;
                    }
                }

                // For example, with 1000 cached, this calls GSMWSetBaseClk(1000, newMode); only on
                // success is the mode field updated.
                Status = boardref.bridgeboard.GSMWSetBaseClk(baseClk, (int)value);
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS)
                {
                    if (Throwable)
                    {
                        throw new BridgeboardException(Status);
                    }

                    return;
                }

                // Caches the clock the board applied in the new mode.
                baseClk = Status;
                Status = 0;
                baseClkMode = value;
            }
        }

        public int BaseClk
        {
            get
            {
                // Clears the cache first, so a failed read leaves -1 and the next mode change
                // reads again.
                baseClk = -1;
                Status = boardref.bridgeboard.GSMWGetBaseClk();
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
                // Uses the current mode and caches the clock value returned by the board rather
                // than the requested one.
                Status = boardref.bridgeboard.GSMWSetBaseClk(value, (int)baseClkMode);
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
                int dataMaxCount = -1;
                Status = boardref.bridgeboard.GSMWGetDataMaxCount();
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

            // Lengths above the array size are rejected before -1 is replaced by the full length,
            // so the default always passes this check.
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

            // Fetches the mask only when none is cached; a negative query result is returned as
            // the status.
            if (allPinMask < 0)
            {
                if((Status = AllPinMask) < 0)
                {
                    return Status;
                }
            }

            // The mask is narrowed to ushort, so only its low 16 bits reach the board; for
            // example, 0x1FFFF is sent as 0xFFFF.
            Status = boardref.bridgeboard.GSMWSendData(data, (ushort)allPinMask, length, isCheckAck);
            if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int SendData(GSTranscation transcation, bool isCheckAck = false)
        {
            // Overwrites the cached mask, so later SendData(ushort[]) calls keep using this
            // transaction's mask.
            AllPinMask = transcation.Mask;
            
            return SendData(transcation.Data, transcation.Length, isCheckAck);
        }

    }
}
