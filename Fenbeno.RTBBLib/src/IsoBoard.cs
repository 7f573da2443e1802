// File: dotnetwrapper_i3c/IsoBoard.cs
using System;

namespace Fenbeno.RTBBLib
{
    public class IsoBoard
    {
        private Fenbeno.RTBBLib.Wrapper.Isoboard isoboard;

        private IsoboardInfo info;

        internal IsoBoard(Fenbeno.RTBBLib.Wrapper.Isoboard isoboard, IsoboardInfo info)
        {
            this.isoboard = isoboard;
            this.info = info;
        }

        public IsoboardInfo IsoboardInfo
        {
            get { return info; }
        }

        /// <summary>
        /// True: Throw exception when error.
        /// </summary>
        public bool Throwable { get; set; } = false;

        /// <summary>
        /// The status of the isoboard.
        /// </summary>
        public int Status { get; private set; }

        /// <summary>
        /// Check if an isoboard is connected.
        /// Ping will always work regardless of communication status.
        /// </summary>
        public bool Connected
        {
            get
            {
                // The board is pinged on every read; nothing is cached.
                return isoboard.Ping();
            }
        }

        /// <summary>
        /// Transact command from isoboard.
        /// Warning: You have to check the length of read buffer,
        /// because read is created directly by Isoboard::Transact with max size 4032.
        /// </summary>
        /// <param name="cmd">I2C command.</param>
        /// <param name="write">Data to transact.</param>
        /// <param name="read">Reply from the transaction.</param>
        /// <returns>Value less than 0 indicates an error.</returns>
        public int Transact(ref int cmd, in byte[] write, out byte[] read)
        {
            // The reply array is produced by the board call. A Status below zero is an error; zero
            // or above counts as success.
            read = null;
            Status = isoboard.Transact(ref cmd, write, ref read);
            if (Status < 0 && Throwable)
            {
                throw new BridgeboardException(Status);
            }
            return Status;
        }

        /// <summary>
        /// Transact command from isoboard with CFW_Transcation packet
        /// </summary>
        /// <param name="transcation"> CFW_Transcation packaged rawData </param>
        /// <returns>Value less than 0 indicates an error.</returns>
        public int Transact(CFWTranscation transcation)
        {
            byte[] read;
            // The write array is sized to exactly DataLength, so only the valid part of Data is
            // sent. A length of zero sends an empty array.
            byte[] writeData = new byte[transcation.DataLength];
            int cmd = transcation.Cmd;

            if (transcation.DataLength > 0)
            {
                Array.Copy(transcation.Data, writeData, transcation.DataLength);
            }
            
            Status = Transact(ref cmd, in writeData, out read);
            // On error the transaction object is left untouched.
            if (Status < 0)
            {
                if (Throwable)
                {
                    throw new BridgeboardException(Status);
                }
                return Status;
            }
            
            // On success DataLength becomes the reply length and the reply overwrites the start of
            // Data, which must hold at least that many bytes. Cmd takes the value the board
            // returned.
            transcation.DataLength = read.Length;
            if (read.Length > 0)
            {
                Array.Copy(read, transcation.Data, read.Length);
            }
            
            transcation.Cmd = cmd; 

            return Status;
        }
    }
}
