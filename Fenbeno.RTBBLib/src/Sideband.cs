// File: dotnetwrapper_i3c/Sideband.cs
using System;

using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// Interface for implementing management functions through I3C or I2C to SBRMI,
    /// including legacy I2C operations, and Common Command Codes (CCCs).
    /// </summary>
    public class Sideband
    {
        /// <summary>
        /// One bus of one board. Every property read or write and every command overwrites Status
        /// with its result, and Throwable decides whether a nonzero result also throws.
        /// </summary>
        private readonly Bridgeboard boardref;
        private readonly int bus;

        internal Sideband(Bridgeboard board, int bus)
        {
            this.boardref = board;
            this.bus = bus;
        }

        /// <summary>
        /// True: Throw exception when error.
        /// </summary>
        public bool Throwable { get; set; } = false;

        /// <summary>
        /// Return the status of Sideband interface
        /// </summary>
        public int Status { get; private set; }

        /// <summary>
        /// Bus index of this Sideband instance
        /// </summary>
        public int BusIndex => bus;

        /// <summary>
        /// PEC for all SBRMI message.
        /// </summary>
        public bool PecEnable
        {
            get
            {
                bool enabled = false;
                // Each read queries the board and nothing is cached. A failed read that does not
                // throw returns false.
                Status = boardref.bridgeboard.SidebandGetPecEnable(bus, ref enabled);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
                return enabled;
            }
            set
            {
                Status = boardref.bridgeboard.SidebandSetPecEnable(bus, value);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }
        /// <summary>
        /// If the generated IBI does not have an accompanying mandatory data byte,
        /// this function enable I3C I2C target of device to respond with an Endpoint ID
        /// (the dynamic device address) in the broadcast address frame.
        /// </summary>
        public bool IbiHeaderEnable
        {
            get
            {
                bool enabled = false;
                // This is read from the board on every access, and a failed read that does not
                // throw reports false.
                Status = boardref.bridgeboard.SidebandGetIbiHeaderEnable(bus, ref enabled);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
                return enabled;
            }
            set
            {
                Status = boardref.bridgeboard.SidebandSetIbiHeaderEnable(bus, value);
                if (Status != 0 && Throwable)
                    throw new BridgeboardException(Status);
            }
        }

        public enum CccCode : byte
        {
            // https://www.mipi.org/specifications/improved-inter-integrated-circuit-specification
            Enec = 0b00000000 | 0b00000000,  //Broardcast or Direct 0x00, 0x80
            Disec = 0b00000001 | 0b00000000,  //Broardcast or Direct 0x01, 0x81
            RstDaa = 0b00000110 | 0b00000000,  //Boardcast 0x06

            // https://www.mipi.org/specifications/mipi-virtual-i3c-to-i2c-sideband-bridge
            SetAasa = 0b00101001 | 0b00000000,  //Broardcast 0x29
            /// <summary>
            /// The direct-only codes are stored without the 0x80 bit; adding Direct gives the value
            /// in the trailing comment.
            /// </summary>
            GetStatus = 0b00010000 | 0b00000000,  //Direct 0x90
            DevCap = 0b01100000 | 0b00000000,  //Direct 0xE0
            SetHid = 0b01100001 | 0b00000000,  //Direct 0xE1
            DevCtrl = 0b01100010 | 0b00000000,  //Direct 0xE2

            /// <summary>
            /// Mask, Boardcast and Direct are bit helpers, not commands. Boardcast is 0, so OR-ing
            /// it in changes nothing.
            /// </summary>
            Mask = 0b01111111,
            Boardcast = 0b00000000,
            Direct = 0b10000000
        }
        public enum DevCtrlAddrMask : byte // Should be unsigned 3-bit
        {
            /// <summary>
            /// This 3-bit value is shifted into bits 7:5 of the first command byte by
            /// SendCCCDevCtrlReg0 and SendCCCDevCtrlReg1.
            /// </summary>
            Unicast = 0b000,       //0x0
            Multicast = 0b011,     //0x3
            Boardcast = 0b111      //0x7
        }

        /// <summary>
        /// CCC Design
        /// </summary>
        /// <param name="cmd">CCC command</param>
        /// <param name="devID">Target dynamic address of this i3c device (7 bits, exclude R/W bit)</param>
        /// <param name="arg">Content of Payload (Single Direct Byte, Payload with Single or multi-byte)</param>
        /// <returns></returns>
        public int SendCCC(byte cmd, byte devID, Wrapper.SidebandCCCArg arg)
        {
            // cmd is passed through unchanged, and no Direct bit is added here.
            Status = boardref.bridgeboard.SidebandSendCcc(bus, cmd, devID, ref arg);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC ENEC B
        /// </summary>
        /// <param name="en">Events to be enabled CommandCode::Enec</param>
        /// <returns></returns>
        public int SendCCCEnecB(byte en)
        {
            // Broadcast ENEC. en is the set of event bits and goes to the board unchanged.
            Status = boardref.bridgeboard.SidebandSendCCCEnecB(bus, en);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC ENEC D
        /// </summary>
        /// <param name="slvAdr">I2C 7 bits address of the SBRMI target</param>
        /// <param name="en">Events to be enabled CommandCode::Enec</param>
        /// <returns></returns>
        public int SendCCCEnecD(byte slvAdr, byte en)
        {
            // The D forms address one target by its 7-bit address; the B forms are broadcast and
            // take no address.
            Status = boardref.bridgeboard.SidebandSendCCCEnecD(bus, slvAdr, en);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC DISEC B
        /// </summary>
        /// <param name="dis">Events to be disabled CommandCode::Disec</param>
        /// <returns></returns>
        public int SendCCCDisecB(byte dis)
        {
            Status = boardref.bridgeboard.SidebandSendCCCDisecB(bus, dis);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC DISEC D
        /// </summary>
        /// <param name="slvAdr">I2C 7 bits address of the SBRMI target</param>
        /// <param name="dis">Events to be disabled CommandCode::Disec</param>
        /// <returns></returns>
        public int SendCCCDisecD(byte slvAdr, byte dis)
        {
            Status = boardref.bridgeboard.SidebandSendCCCDisecD(bus, slvAdr, dis);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC RSTDAA function in Broadcast addressing mode.
        /// </summary>
        /// <returns></returns>
        public int SendCCCRstDaaB()
        {
            // Broadcast RSTDAA takes neither an address nor a payload.
            Status = boardref.bridgeboard.SidebandSendCCCRstDaaB(bus);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC RSTDAA function in directly to addressed command code mode.
        /// </summary>
        /// <param name="slvAdr">I2C 7 bits address of the SBRMI target</param>
        /// <returns></returns>
        public int SendCCCRstDaaD(byte slvAdr)
        {
            Status = boardref.bridgeboard.SidebandSendCCCRstDaaD(bus, slvAdr);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC SETAASA function to assign device address.
        /// </summary>
        /// <returns></returns>
        public int SendCCCSetAasaB()
        {
            // SETAASA is sent as broadcast only and takes no arguments.
            Status = boardref.bridgeboard.SidebandSendCCCSetAasaB(bus);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC GetStatus
        /// </summary>
        /// <param name="slvAdr">I2C 7 bits address of the SBRMI target</param>
        /// <param name="status">16-bit fields to represent the configurable features provided by a MIPI SBRMI Target for the MIPI SBRMI.</param>
        /// <returns></returns>
        public int SendCCCGetStatusD(byte slvAdr, out ushort status)
        {
            // Use status only when the call returns 0.
            Status = boardref.bridgeboard.SidebandSendCCCGetStatusD(bus, slvAdr, out status);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC DEVCAP function allowing the SBRMI fast mode plus support to be discovered.
        /// </summary>
        /// <param name="slvAdr">I2C 7 bits address of the SBRMI target</param>
        /// <param name="cap">16-bit field to represent the capabilities supported by a target for the MIPI SBRMI</param>
        /// <returns></returns>
        public int SendCCCDevCapD(byte slvAdr, out ushort cap)
        {
            Status = boardref.bridgeboard.SidebandSendCCCDevCapD(bus, slvAdr, out cap);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC SETHID
        /// </summary>
        /// <param name="hid">A hardware identifier</param>
        /// <returns></returns>
        public int SendCCCSetHidB(byte hid)
        {
            Status = boardref.bridgeboard.SidebandSendCCCSetHidB(bus, hid);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC DEVCTRL about control data for reg0, use the start address.
        /// </summary>
        /// <param name="addrMask">I2C Addressing, see Sideband.DevCtrlAddrMask</param>
        /// <param name="startOfs">Start address offset (Bit 4:3), maximum offset is 3.</param>
        /// <param name="devId">I2C 7 bits address that need to be set</param>
        /// <param name="data">Data need to be set, maximum length is 16</param>
        /// <returns></returns>
        public int SendCCCDevCtrlReg0(DevCtrlAddrMask addrMask, byte startOfs, byte devId, byte[] data)
        {
            // A null or empty array, or one over 16 bytes, sets Status to -1 and sends nothing. The
            // Throwable check below then applies.
            if (data == null || data.Length == 0)
            {
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER; // Input error
            }
            else if (data.Length > 16) // MaxReg0Size
            {
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER; // Input error
            }
            else
            {
                // The length field carries the byte count minus one, so 4 bytes give 3, which is
                // 0x06 once shifted.
                byte lengthField = (byte)(data.Length - 1);
                
                byte addressingMask = (byte)((byte)addrMask << 5);
                byte startOffsetBits = (byte)(startOfs << 3);
                byte lengthBits = (byte)(lengthField << 1);

                // Example: Multicast (3), startOfs 2 and 4 bytes give 0x60 | 0x10 | 0x06 = 0x76.
                // Bit 0 stays 0 here, whereas Reg1 sets it to 1.
                byte cmd0 = (byte)(addressingMask | startOffsetBits | lengthBits);
                // The address moves into bits 7:1 with bit 0 (R/W) clear, so devId 0x3C gives
                // 0x78. Bit 7 of devId is shifted out, so only 7-bit addresses fit.
                byte cmd1 = (byte)(devId << 1); // Just to shift R/W bit
                
                Status = boardref.bridgeboard.SidebandSendCCCDevCtrlReg0(bus, cmd0, cmd1, data);
            }
            
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// CCC DEVCTRL about control data for reg1, use the specified address.
        /// </summary>
        /// <param name="addrMask">I2C Addressing, see Sideband.DevCtrlAddrMask</param>
        /// <param name="devId">I2C 7 bits address that need to be set</param>
        /// <param name="addrOfs">Address offset</param>
        /// <param name="data">Data need to be set, maximum length is 16</param>
        /// <returns></returns>
        public int SendCCCDevCtrlReg1(DevCtrlAddrMask addrMask, byte devId, byte addrOfs, byte[] data)
        {
            // As in Reg0, a null array or one over 16 bytes sets -1 and sends nothing.
            if (data == null)
            {
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER; // Input error
            }
            else if (data.Length > 16) // MaxReg1Size
            {
                Status = (int)ReturnErrorCode.RT_BB_BAD_PARAMETER; // Input error
            }
            else
            {
                byte addressingMask = (byte)((byte)addrMask << 5);
                // Reg1 puts no offset or length bits in cmd0, so Broadcast (7) gives 0xE1 and
                // Unicast gives 0x01. The register offset is sent separately as addrOfs.
                byte cmd0 = (byte)(addressingMask | 0x01); // _REG1_ADDRESS is 0x01
                byte cmd1 = (byte)(devId << 1); // Just to shift R/W bit
                
                Status = boardref.bridgeboard.SidebandSendCCCDevCtrlReg1(bus, cmd0, cmd1, addrOfs, data);
            }
            
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        // --- Legacy I2C operations on Sideband ---

        /// <summary>
        /// MIPI Legacy I2C high-level register write
        /// </summary>
        /// <param name="slv">I2C 7-bit targeting address</param>
        /// <param name="adr">Data address</param>
        /// <param name="buffer">Data buffer to be wrote</param>
        /// <returns>0: Transfer Pass, Others: Fail</returns>
        public int WriteCommandData(byte slv, byte adr, byte[] buffer)
        {
            // The register address is one byte; for 16-bit addresses use
            // WriteCommandDataTwoByteAddressMode.
            Status = boardref.bridgeboard.SidebandWriteCommandData(bus, slv, adr, buffer);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// MIPI Legacy I2C high-level register read
        /// </summary>
        /// <param name="slv">I2C 7-bit targeting address</param>
        /// <param name="adr">Address that need to read</param>
        /// <param name="len">Length that host expected to receive</param>
        /// <param name="buffer">Received data</param>
        /// <returns>0: Transfer Pass, non-zero: Fail</returns>
        public int ReadCommandData(byte slv, byte adr, int len, out byte[] buffer)
        {
            // When the read fails without throwing, buffer is an empty array rather than the
            // native output.
            buffer = new byte[0]; // Ensure buffer is not null on failure
            byte[] tempBuffer;
            Status = boardref.bridgeboard.SidebandReadCommandData(bus, slv, adr, len, out tempBuffer);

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

        /// <summary>
        /// MIPI Legacy I2C high-level register write with two byte address mode
        /// </summary>
        /// <param name="slv">I2C 7-bit targeting address</param>
        /// <param name="adr">Data address (16-bit)</param>
        /// <param name="buffer">Data buffer to be wrote</param>
        /// <returns>0: Transfer Pass, non-zero: Fail</returns>
        public int WriteCommandDataTwoByteAddressMode(byte slv, ushort adr, byte[] buffer)
        {
            Status = boardref.bridgeboard.SidebandWriteCommandDataTwoByteAddressMode(bus, slv, adr, buffer);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// MIPI Legacy I2C high-level register read with two byte address mode
        /// </summary>
        /// <param name="slv">I2C 7-bit targeting address</param>
        /// <param name="adr">Address that need to read (16-bit)</param>
        /// <param name="len">Length that host expected to receive</param>
        /// <param name="buffer">Received data</param>
        /// <returns>0: Transfer Pass, non-zero: Fail</returns>
        public int ReadCommandDataTwoByteAddressMode(byte slv, ushort adr, int len, out byte[] buffer)
        {
            buffer = new byte[0]; // Ensure buffer is not null on failure
            byte[] tempBuffer;
            Status = boardref.bridgeboard.SidebandReadCommandDataTwoByteAddressMode(bus, slv, adr, len, out tempBuffer);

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

        /// <summary>
        /// MIPI Legacy I2C high-level register read when RMI in address pointer mode
        /// </summary>
        /// <param name="slv">I2C 7-bit targeting address</param>
        /// <param name="len">Length that host expected to receive</param>
        /// <param name="buffer">Received data</param>
        /// <returns>0: Transfer Pass, non-zero: Fail</returns>
        public int ReadCommandDataInAddressPointerMode(byte slv, int len, out byte[] buffer)
        {
            buffer = new byte[0]; // Ensure buffer is not null on failure
            byte[] tempBuffer;
            // No register address is passed, so the read relies on the target being in address
            // pointer mode.
            Status = boardref.bridgeboard.SidebandReadCommandDataInAddressPointerMode(bus, slv, len, out tempBuffer);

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

        /// <summary>
        /// MIPI Legacy I2C high-level register read when RMI into loop back mode
        /// </summary>
        /// <param name="slv">Responded I2C 7-bit targeting address</param>
        /// <param name="buffer">The trigger data. The response will not be available for read if sideband is not in loop back mode.</param>
        /// <returns>0: Transfer Pass, non-zero: Fail</returns>
        public int GetIbiData(out byte slv, out byte[] buffer)
        {
            // Unlike the read methods, slv and buffer get no defaults here. On failure they hold
            // whatever the board call returned.
            Status = boardref.bridgeboard.SidebandGetIbiData(bus, out slv, out buffer);
            if (Status != 0 && Throwable)
                throw new BridgeboardException(Status);
            return Status;
        }

        /// <summary>
        /// MIPI Legacy I2C high-level register write with N byte address mode
        /// The number of address write bytes is fill in the first byte. ex, 000: 1 byte, 001: 2 byte, ...111: 8 byte.
        /// </summary>
        /// <param name="slv">I2C 7-bit targeting address</param>
        /// <param name="adr_buffer">Data address buffer in big-endian format</param>
        /// <param name="adr_len">Length of address buffer</param>
        /// <param name="buffer">Respond data buffer</param>
        /// <param name="data_len">Length of respond buffer</param>
        /// <returns>0: Transfer Pass, non-zero: Fail</returns>
        public int ReadCommandDataNByteAddressMode(byte slv, in byte[] adr_buffer, int adr_len, out byte[] buffer, int data_len)
        {
            buffer = new byte[0]; // Ensure buffer is not null on failure
            byte[] tempBuffer;
            // adr_buffer holds the address most significant byte first, and adr_len says how many
            // of its bytes form the address.
            Status = boardref.bridgeboard.SidebandReadCommandDataNByteAddressMode(bus, slv, adr_buffer, adr_len, out tempBuffer, data_len);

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
