/*
 * Exchanges commands and byte payloads with the board's customized firmware and reads the
 * firmware's vendor and version. Every call stores the handle's return code in Status and throws
 * BridgeboardException only when Throwable is set and the code is negative; otherwise the caller
 * checks Status or the returned value. CFWTranscation carries a command and a fixed 1024-byte
 * buffer, which Transact(CFWTranscation) sends from and then overwrites with the reply.
 */
using System;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class CFWTranscation
    {
        /// <summary>
        /// The command sent; after a successful Transact it holds the command value that came back
        /// from the handle.
        /// </summary>
        public int Cmd
        {
            get;
            set;
        }

        /// <summary>
        /// Number of valid bytes in Data: the payload length before Transact and the reply length
        /// after it.
        /// </summary>
        public int DataLength
        {
            get;
            set;
        }

        // used to save read data or write data, prepare a max 1024 bytes for users.
        private readonly byte[] data = new byte[1024]; 
        public byte[] Data
        {
            get => data;
        }
    }

    public class CFW
    {
        private Bridgeboard boardref;

        internal CFW(Bridgeboard board)
        {
            boardref = board;
        }

        public string FirmwareVendor
        {
            get
            {
                Status = boardref.bridgeboard.CFWGetFWVendor(out string vendor);
                // When the call fails and Throwable is off, the vendor string returned is whatever
                // the handle left in the out parameter.
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return vendor;
            }
        }

        public int FirmwareVersion
        {
            get
            {
                Status = boardref.bridgeboard.CFWGetFWVersion(out int ver);
                if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS && Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return ver;
            }
        }

        public bool Throwable { get; set; }

        public int Status { get; private set; }

        public int CheckFirmwareVendor(string Vendor)
        {
            Status = boardref.bridgeboard.CFWCheckFWVendor(Vendor);
            if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// Transact bytes to/from customized firmware.
        /// </summary>
        /// <param name="cmd">Command to transact.</param>
        /// <param name="write">Byte buffer to transmit to firmware.</param>
        /// <param name="read">Byte buffer to receive from firmware. </param>
        public int Transact(ref int cmd, in byte[] write, out byte[] read)
        {
            // A ref argument must be assigned before the call, so read starts as null.
            read = null;
            Status = boardref.bridgeboard.CFWTransact(ref cmd, write, ref read);
            if (Status < (int)ReturnErrorCode.RT_BB_SUCCESS && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        public int Transact(CFWTranscation transcation)
        {
            byte[] output;
            // Only the first DataLength bytes are sent. A length of 0 sends an empty array, and a
            // length above 1024 makes Array.Copy throw an ArgumentException.
            byte[] wdata = new byte[transcation.DataLength];

            int cmd = transcation.Cmd;
            if (transcation.DataLength > 0)
            {
                Array.Copy(transcation.Data, wdata, transcation.DataLength);
            }

            Status = Transact(ref cmd, wdata, out output);
            // On failure the transaction object is left unchanged.
            if (Status < 0)
            {
                if (Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                else
                {
                    return Status;
                }
            }

            // The reply replaces the input: DataLength becomes the reply size, and Array.Copy
            // throws if the reply is longer than the 1024-byte buffer.
            transcation.DataLength = output.Length;
            if (output.Length != 0)
            {
                Array.Copy(output, transcation.Data, output.Length);
            }

            transcation.Cmd = cmd;

            return Status;
        }

    }
}
