/*
 * Exposes a board's batch-command functions to .NET callers: BATCHCMD keeps the Bridgeboard it was
 * built for and forwards every call to that board's wrapper object, boardref.bridgeboard.
 * Arguments pass through unchanged, except in the two single-pin GPIO helpers, which build a mask
 * first. Each wrapper function returns an int status, and zero is the only value treated as
 * success; any other value is thrown as a BridgeboardException holding that code. PutCommand is a
 * second entry point: it takes a BatchCommandCode plus a matching ...Arg object and dispatches to
 * the typed Put method. BatchCmdInfo carries GetInfo's result out of the wrapper's SBatchInfo.
 */
using System;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    #region Return Information

    /// <summary>
    /// Managed copy of the three values GetInfo reads from the wrapper's SBatchInfo. A fresh
    /// instance is made on every GetInfo call, so a held instance does not follow later changes on
    /// the board.
    /// </summary>
    public class BatchCmdInfo
    {
        public uint PC { get; set; }
        public sbyte Error { get; set; }
        public uint TotalCmdLength { get; set; }
    }

    #endregion
    /// <summary>
    /// Keeps no record of what was put and has no buffer or reordering, so Put... calls reach the
    /// wrapper in exactly the order they are made.
    /// </summary>
    public class BATCHCMD
    {
        /// <summary>
        /// Readonly and set once in the constructor, so one BATCHCMD always talks to the same
        /// board.
        /// </summary>
        private readonly Bridgeboard boardref;

        /// <summary>
        /// Internal, so instances are created only inside this assembly, each tied to the board
        /// passed in.
        /// </summary>
        internal BATCHCMD(Bridgeboard board)
        {
            this.boardref = board;
        }

        #region BASIC
        /// <summary>
        /// Takes no arguments and returns nothing, so a normal return is the only sign of success.
        /// </summary>
        public void Reset()
        {
            int err = boardref.bridgeboard.BatchCmdReset();
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        public void Trigger()
        {
            int err = boardref.bridgeboard.BatchCmdTrigger();
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// status is whatever the wrapper writes. It is not checked or translated here; only err
        /// decides whether to throw.
        /// </summary>
        public void GetStatus(out sbyte status)
        {
            int err = boardref.bridgeboard.BatchCmdGetStatus(out status);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Fills an empty SBatchInfo by reference and copies its fields across only after a zero
        /// status. On failure the exception leaves the copy step unreached.
        /// </summary>
        public void GetInfo(out BatchCmdInfo info)
        {
            info = new BatchCmdInfo();
            // Passed by ref so the wrapper writes into this instance; until then its values are
            // the type defaults.
            Wrapper.Bridgeboard.SBatchInfo batchInfo = new Wrapper.Bridgeboard.SBatchInfo();
            int err = boardref.bridgeboard.BatchCmdGetInfo(ref batchInfo);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
            // Reached only after a zero status, so these three copies come from a successful call.
            info.PC = batchInfo.pc;
            info.Error = batchInfo.err;
            info.TotalCmdLength = batchInfo.total_cmd_len;
        }

        /// <summary>
        /// length comes after the out parameter here, unlike the Put methods where a length sits
        /// among the inputs. data is taken as the wrapper returns it, with no check against length.
        /// Example: ReadMemory(0x10, out d, 4) passes 0x10 and 4 straight through.
        /// </summary>
        public void ReadMemory(ushort memAdr, out byte[] data, ushort length)
        {
            int err = boardref.bridgeboard.BatchCmdReadMemory(memAdr, out data, length);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        #endregion

        #region COMMAND
        /// <summary>
        /// Both true and false reach the same wrapper call unchanged.
        /// </summary>
        public void SetPause(bool pause)
        {
            int err = boardref.bridgeboard.BatchCmdSetPause(pause);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Both values pass through unchanged. Zero is not rejected here, so the wrapper alone
        /// decides what a zero timeout does.
        /// </summary>
        public void PutTimeoutEnable(UInt32 mili_sec, bool throwable)
        {
            int err = boardref.bridgeboard.BatchCmdPutTimeoutEnable(mili_sec, throwable);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Has no arguments, so PutCommand's TimeoutDisable case needs no Arg object.
        /// </summary>
        public void PutTimeoutDisable()
        {
            int err = boardref.bridgeboard.BatchCmdPutTimeoutDisable();
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// data is handed to the wrapper with no null or length check here. retry and retry_us are
        /// forwarded as given; for example, 3 and 500 arrive as 3 and 500.
        /// </summary>
        public void PutI2CWriteFromData(byte slave, byte[] data, bool throwable, UInt16 retry, UInt32 retry_us, byte nBus)
        {
            int err = boardref.bridgeboard.BatchCmdPutI2CWriteFromData(slave, data, throwable, retry, retry_us, nBus);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Takes mem_addr and length in place of a data array. Both are ushort, so neither can
        /// exceed 65535.
        /// </summary>
        public void PutI2CWriteFromMemory(byte slave, ushort mem_addr, ushort length, bool throwable, UInt16 retry, UInt32 retry_us, byte nBus)
        {
            int err = boardref.bridgeboard.BatchCmdPutI2CWriteFromMemory(slave, mem_addr, length, throwable, retry, retry_us, nBus);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Has the same parameter list as PutI2CWriteFromMemory, so calling one in place of the
        /// other still compiles; check the method name when editing.
        /// </summary>
        public void PutI2CRead2Memory(byte slave, ushort mem_addr, ushort length, bool throwable, UInt16 retry, UInt32 retry_us, byte nBus)
        {
            int err = boardref.bridgeboard.BatchCmdPutI2CRead2Memory(slave, mem_addr, length, throwable, retry, retry_us, nBus);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Has no length parameter; the wrapper receives only the address and the array.
        /// </summary>
        public void PutWriteMemory(ushort mem_addr, byte[] data)
        {
            int err = boardref.bridgeboard.BatchCmdPutWriteMemory(mem_addr, data);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// data and mask are two separate arrays. Nothing here checks that they are the same length
        /// or that either is non-null.
        /// </summary>
        public void PutUpdateMemory(ushort mem_addr, byte[] data, byte[] mask)
        {
            int err = boardref.bridgeboard.BatchCmdPutUpdateMemory(mem_addr, data, mask);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// inData is the only buffer passed. The read side is given only as rmem_addr, with no
        /// separate read length.
        /// </summary>
        public void PutSpiRWFromData(byte[] inData, ushort rmem_addr, byte nBus)
        {
            int err = boardref.bridgeboard.BatchCmdPutSpiRWFromData(inData, rmem_addr, nBus);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// wmem_addr and rmem_addr share the single len, and equal addresses are not rejected here.
        /// </summary>
        public void PutSpiRWFromMemory(ushort wmem_addr, ushort rmem_addr, ushort len, byte nBus)
        {
            int err = boardref.bridgeboard.BatchCmdPutSpiRWFromMemory(wmem_addr, rmem_addr, len, nBus);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// nMask and nValue are raw bit patterns forwarded unchanged. For example, nMask 0x05 with
        /// nValue 0x01 arrives as those two numbers. PutHLGpioSetSingleValue builds such a pair for
        /// one pin.
        /// </summary>
        public void PutGpioSetValue(int nPort, uint nMask, uint nValue)
        {
            int err = boardref.bridgeboard.BatchCmdPutGpioSetValue(nPort, nMask, nValue);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Same mask-and-bits shape as PutGpioSetValue, with nDir in place of nValue.
        /// </summary>
        public void PutGpioSetDir(int nPort, uint nMask, uint nDir)
        {
            int err = boardref.bridgeboard.BatchCmdPutGpioSetDir(nPort, nMask, nDir);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Only a port and a target address are given, with no mask or length.
        /// </summary>
        public void PutGpioReadValue2Memory(int port, ushort mem_addr)
        {
            int err = boardref.bridgeboard.BatchCmdPutGpioReadValue2Memory(port, mem_addr);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// mask and value are single bytes and pc is a ushort, all forwarded unchanged. pc is not
        /// checked here against the commands put so far.
        /// </summary>
        public void PutBeq(ushort mem_addr, byte mask, byte value, ushort pc)
        {
            int err = boardref.bridgeboard.BatchCmdPutBeq(mem_addr, mask, value, pc);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Same parameters as PutBeq; only the wrapper function called differs.
        /// </summary>
        public void PutBneq(ushort mem_addr, byte mask, byte value, ushort pc)
        {
            int err = boardref.bridgeboard.BatchCmdPutBneq(mem_addr, mask, value, pc);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Takes no mem_addr, unlike PutBeq; only mask, value and pc are forwarded.
        /// </summary>
        public void PutSbeq(byte mask, byte value, ushort pc)
        {
            int err = boardref.bridgeboard.BatchCmdPutSbeq(mask, value, pc);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Same parameters as PutSbeq; only the wrapper function called differs.
        /// </summary>
        public void PutSbneq(byte mask, byte value, ushort pc)
        {
            int err = boardref.bridgeboard.BatchCmdPutSbneq(mask, value, pc);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// The only argument is the address.
        /// </summary>
        public void PutSMov(ushort mem_addr)
        {
            int err = boardref.bridgeboard.BatchCmdPutSMov(mem_addr);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// pc is forwarded as given, with no range check here.
        /// </summary>
        public void PutJump(ushort pc)
        {
            int err = boardref.bridgeboard.BatchCmdPutJump(pc);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Has no arguments, so PutCommand's Exit case ignores arg.
        /// </summary>
        public void PutExit()
        {
            int err = boardref.bridgeboard.BatchCmdPutExit();
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// ms is unsigned, so a negative delay cannot be passed; zero is forwarded as is.
        /// </summary>
        public void PutDelayMs(uint ms)
        {
            int err = boardref.bridgeboard.BatchCmdPutDelayMs(ms);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// count is forwarded unchanged. BatchCommandCode has no member for this call, so it is
        /// reached only by calling it directly.
        /// </summary>
        public void PutNopLoop(UInt32 count)
        {
            int err = boardref.bridgeboard.BatchCmdPutNopLoop(count);

            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// predUs goes in and realUs comes back from the wrapper. This method does not compare the
        /// two values.
        /// </summary>
        public void PutNopDelayUs(double predUs, out double realUs)
        {
            int err = boardref.bridgeboard.BatchCmdPutNopDelayUs(predUs, out realUs);

            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// op is a raw byte; this class defines no named values for it and does no validation.
        /// </summary>
        public void PutUnaryOp(ushort mem_addr, byte op)
        {
            int err = boardref.bridgeboard.BatchCmdPutUnaryOp(mem_addr, op);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }

        #endregion

        #region HELPER
        /// <summary>
        /// The wrapper picks mem_adr and returns it through out. A len of 0 is not rejected here.
        /// </summary>
        public void AllocMemory(ushort len, out ushort mem_adr)
        {
            int err = boardref.bridgeboard.BatchCmdAllocMemory(len, out mem_adr);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Unlike PutI2CRead2Memory, the caller supplies no address. The wrapper returns one in
        /// mem_adr, and PutCommand hands that address back as its result. reg and reg_len are
        /// forwarded as given.
        /// </summary>
        public void PutHLI2CRead2Memory(byte slave, uint reg, byte reg_len, out ushort mem_adr, ushort len, bool throwable, UInt16 retry, UInt32 retry_us, byte nBus)
        {
            int err = boardref.bridgeboard.BatchCmdPutHLI2CRead2Memory(slave, reg, reg_len, out mem_adr, len, throwable, retry, retry_us, nBus);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// data and mask are arrays forwarded as-is, and their lengths are not compared here. Takes
        /// no retry parameters, only timeout_milisec.
        /// </summary>
        public void PutHLI2CReadUntilMatch(byte slave, uint reg, byte reg_len, byte[] data, byte[] mask, UInt32 timeout_milisec, byte nBus)
        {
            int err = boardref.bridgeboard.BatchCmdPutHLI2CReadUntilMatch(slave, reg, reg_len, data, mask, timeout_milisec, nBus);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Unlike the I2C variant, data and mask are single uint words rather than arrays.
        /// </summary>
        public void PutHLGpioReadUntilMatch(int nPort, uint data, uint mask, UInt32 timeout_milisec)
        {
            int err = boardref.bridgeboard.BatchCmdPutHLGpioReadUntilMatch(nPort, data, mask, timeout_milisec);
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Looks up pin in boardref.GPIO.Pins and builds a one-bit mask from its Position on its
        /// Port, so only that pin changes. Example: Position 3 gives mask 1&lt;&lt;3 = 8; true then
        /// sends value 8 and false sends 0. Because C# masks an int shift count to five bits, a
        /// Position of 32 would shift by 0. The wrapper is called directly rather than through
        /// PutGpioSetValue, so the status check is repeated here.
        /// </summary>
        public void PutHLGpioSetSingleValue(int pin, bool value)
        {
            int err = boardref.bridgeboard.BatchCmdPutGpioSetValue(boardref.GPIO.Pins[pin].Port, (uint)(1 << boardref.GPIO.Pins[pin].Position), (uint)((value) ? (1 << boardref.GPIO.Pins[pin].Position) : 0));
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        /// <summary>
        /// Same one-bit mask as PutHLGpioSetSingleValue. dir true sets the pin's bit in nDir and
        /// false clears it, and no other pin is touched.
        /// </summary>
        public void PutHLGpioSetSingleDir(int pin, bool dir)
        {
            int err = boardref.bridgeboard.BatchCmdPutGpioSetDir(boardref.GPIO.Pins[pin].Port, (uint)(1 << boardref.GPIO.Pins[pin].Position), (uint)((dir) ? (1 << boardref.GPIO.Pins[pin].Position) : 0));
            if (err != 0)
            {
                throw new BridgeboardException(err);
            }
        }
        #endregion


        #region PUT_COMMAND

        /// <summary>
        /// No member has an explicit value, so the numbers run from 0 in declaration order.
        /// Inserting or reordering members changes the number of every later one. Every member has
        /// a case in PutCommand.
        /// </summary>
        public enum BatchCommandCode
        {
            /* 001 */
            TimeoutEnable,
            TimeoutDisable,
            /* 003 */
            I2CWriteFromData,
            I2CWriteFromMemory,
            I2CRead2Memory,
            /* 006 */
            WriteMemory,
            UpdateMemory,
            /* 008 */
            SpiRWFromData,
            SpiRWFromMemory,
            GpioSetValue,
            GpioSetDir,
            GpioReadValue2Memory,
            /* 013 */
            Beq,
            Bneq,
            Sbeq,
            Sbneq,
            SMov,
            /* 018 */
            Jump,
            Exit,
            DelayMs,
            HLI2CRead2Memory,
            HLI2CReadUntilMatch,
            HLGpioReadUntilMatch,
            HLGpioSetSingleValue,
            HLGpioSetSingleDir
        }

        /* 001 */
        public class TimeoutEnableArg
        {
            /// <summary>
            /// Like the other ...Arg classes, this holds public fields with no defaults. Unset
            /// numbers reach the wrapper as 0, bools as false and arrays as null when PutCommand
            /// forwards them.
            /// </summary>
            public uint MiliSec;
            public bool throwable;
        }

        /* 003 */
        public class I2CWriteFromDataArg
        {
            public byte slave;
            /// <summary>
            /// Forwarded by PutCommand without a null check.
            /// </summary>
            public byte[] data;
            public bool throwable;
            public UInt16 retry;
            public UInt32 retry_us;
            public byte nBus;
        }

        public class I2CWriteFromMemoryArg
        {
            public byte slave;
            public ushort mem_addr;
            public ushort length;
            public bool throwable;
            public UInt16 retry;
            public UInt32 retry_us;
            public byte nBus;
        }

        public class I2CRead2MemoryArg
        {
            public byte slave;
            public ushort mem_addr;
            public ushort length;
            public bool throwable;
            public UInt16 retry;
            public UInt32 retry_us;
            public byte nBus;
        }

        /* 006 */
        public class WriteMemoryArg
        {
            public ushort mem_addr;
            public byte[] data;
        }

        public class UpdateMemoryArg
        {
            public ushort mem_addr;
            public byte[] data;
            public byte[] mask;
        }

        /* 008 */
        public class SpiRWFromDataArg
        {
            public byte[] inData;
            public ushort rmem_addr;
            public byte nBus;
        }

        public class SpiRWFromMemoryArg
        {
            public ushort wmem_addr;
            public ushort rmem_addr;
            public ushort len;
            public byte nBus;
        }

        public class GpioSetValueArg
        {
            public int nPort;
            public uint nMask;
            public uint nValue;
        }

        public class GpioSetDirArg
        {
            public int nPort;
            public uint nMask;
            public uint nDir;
        }

        public class GpioReadValue2MemoryArg
        {
            public int port;
            public ushort mem_addr;
        }

        /* 013 */
        public class BeqArg
        {
            public ushort mem_addr;
            public byte mask;
            public byte value;
            public ushort pc;
        }

        public class BneqArg
        {
            public ushort mem_addr;
            public byte mask;
            public byte value;
            public ushort pc;
        }

        public class SbeqArg
        {
            public byte mask;
            public byte value;
            public ushort pc;
        }

        public class SbneqArg
        {
            public byte mask;
            public byte value;
            public ushort pc;
        }

        public class SMovArg
        {
            public ushort mem_addr;
        }
        /* 018 */
        public class JumpArg
        {
            public ushort pc;
        }

        public class DelayMsArg
        {
            public uint ms;
        }

        /// <summary>
        /// Has no mem_adr field, because the address is an output; PutCommand returns it instead.
        /// </summary>
        public class HLI2CRead2MemoryArg
        {
            public byte slave;
            public uint reg;
            public byte reg_len;
            public ushort len;
            public bool throwable;
            public UInt16 retry;
            public UInt32 retry_us;
            public byte nBus;
        }

        public class HLI2CReadUntilMatchArg
        {
            public byte slave;
            public uint reg;
            public byte reg_len;
            public byte[] data;
            public byte[] mask;
            public UInt32 timeout_milisec;
            public byte nBus;
        }

        public class HLGpioReadUntilMatchArg
        {
            public int nPort;
            public uint data;
            public uint mask;
            public UInt32 timeout_milisec;
        }

        /// <summary>
        /// pin is an index into boardref.GPIO.Pins, not a bit position.
        /// </summary>
        public class HLGpioSetSingleDirArg
        {
            public int pin;
            public bool dir;
        }

        /// <summary>
        /// pin is an index into boardref.GPIO.Pins; value true sets the pin's bit and false clears
        /// it.
        /// </summary>
        public class HLGpioSetSingleValueArg
        {
            public int pin;
            public bool value;
        }

        /// <summary>
        /// arg must be the Arg class that matches cmd. The as cast gives null for any other type or
        /// for null, and the first field read then throws NullReferenceException. A cmd value with
        /// no case falls through the switch and returns null without calling the wrapper.
        /// </summary>
        public object PutCommand(BatchCommandCode cmd, object arg)
        {
            object ret = null;

            // Exceptions from the Put methods propagate out unchanged, since nothing here catches
            // them.
            switch (cmd)
            {
                case BatchCommandCode.TimeoutEnable:
                    {
                        TimeoutEnableArg newArg = arg as TimeoutEnableArg;
                        PutTimeoutEnable(newArg.MiliSec, newArg.throwable);
                        break;
                    }
                // No arg is needed, and any value passed is ignored.
                case BatchCommandCode.TimeoutDisable:
                    {
                        PutTimeoutDisable();
                        break;
                    }
                case BatchCommandCode.I2CWriteFromData:
                    {
                        I2CWriteFromDataArg newArg = arg as I2CWriteFromDataArg;
                        PutI2CWriteFromData(newArg.slave, newArg.data, newArg.throwable, newArg.retry, newArg.retry_us, newArg.nBus);
                        break;
                    }
                case BatchCommandCode.I2CWriteFromMemory:
                    {
                        I2CWriteFromMemoryArg newArg = arg as I2CWriteFromMemoryArg;
                        PutI2CWriteFromMemory(newArg.slave, newArg.mem_addr, newArg.length, newArg.throwable, newArg.retry, newArg.retry_us, newArg.nBus);
                        break;
                    }
                case BatchCommandCode.I2CRead2Memory:
                    {
                        I2CRead2MemoryArg newArg = arg as I2CRead2MemoryArg;
                        PutI2CRead2Memory(newArg.slave, newArg.mem_addr, newArg.length, newArg.throwable, newArg.retry, newArg.retry_us, newArg.nBus);
                        break;
                    }
                case BatchCommandCode.WriteMemory:
                    {
                        WriteMemoryArg newArg = arg as WriteMemoryArg;
                        PutWriteMemory(newArg.mem_addr, newArg.data);
                        break;
                    }
                case BatchCommandCode.UpdateMemory:
                    {
                        UpdateMemoryArg newArg = arg as UpdateMemoryArg;
                        PutUpdateMemory(newArg.mem_addr, newArg.data, newArg.mask);
                        break;
                    }
                case BatchCommandCode.SpiRWFromData:
                    {
                        SpiRWFromDataArg newArg = arg as SpiRWFromDataArg;
                        PutSpiRWFromData(newArg.inData, newArg.rmem_addr, newArg.nBus);
                        break;
                    }
                case BatchCommandCode.SpiRWFromMemory:
                    {
                        SpiRWFromMemoryArg newArg = arg as SpiRWFromMemoryArg;
                        PutSpiRWFromMemory(newArg.wmem_addr, newArg.rmem_addr, newArg.len, newArg.nBus);
                        break;
                    }
                case BatchCommandCode.GpioSetValue:
                    {
                        GpioSetValueArg newArg = arg as GpioSetValueArg;
                        PutGpioSetValue(newArg.nPort, newArg.nMask, newArg.nValue);
                        break;
                    }
                case BatchCommandCode.GpioSetDir:
                    {
                        GpioSetDirArg newArg = arg as GpioSetDirArg;
                        PutGpioSetDir(newArg.nPort, newArg.nMask, newArg.nDir);
                        break;
                    }
                case BatchCommandCode.GpioReadValue2Memory:
                    {
                        GpioReadValue2MemoryArg newArg = arg as GpioReadValue2MemoryArg;
                        PutGpioReadValue2Memory(newArg.port, newArg.mem_addr);
                        break;
                    }
                case BatchCommandCode.Beq:
                    {
                        BeqArg newArg = arg as BeqArg;
                        PutBeq(newArg.mem_addr, newArg.mask, newArg.value, newArg.pc);
                        break;
                    }
                case BatchCommandCode.Bneq:
                    {
                        BneqArg newArg = arg as BneqArg;
                        PutBneq(newArg.mem_addr, newArg.mask, newArg.value, newArg.pc);
                        break;
                    }
                case BatchCommandCode.Sbeq:
                    {
                        SbeqArg newArg = arg as SbeqArg;
                        PutSbeq(newArg.mask, newArg.value, newArg.pc);
                        break;
                    }
                case BatchCommandCode.Sbneq:
                    {
                        SbneqArg newArg = arg as SbneqArg;
                        PutSbneq(newArg.mask, newArg.value, newArg.pc);
                        break;
                    }
                case BatchCommandCode.SMov:
                    {
                        SMovArg newArg = arg as SMovArg;
                        PutSMov(newArg.mem_addr);
                        break;
                    }
                case BatchCommandCode.Jump:
                    {
                        JumpArg newArg = arg as JumpArg;
                        PutJump(newArg.pc);
                        break;
                    }
                case BatchCommandCode.Exit:
                    {
                        PutExit();
                        break;
                    }
                case BatchCommandCode.DelayMs:
                    {
                        DelayMsArg newArg = arg as DelayMsArg;
                        PutDelayMs(newArg.ms);
                        break;
                    }
                case BatchCommandCode.HLI2CRead2Memory:
                    {
                        HLI2CRead2MemoryArg newArg = arg as HLI2CRead2MemoryArg;
                        ushort mem_adr;
                        // mem_adr is filled by this call before the next line reads it.
                        PutHLI2CRead2Memory(newArg.slave, newArg.reg, newArg.reg_len, out mem_adr, newArg.len, newArg.throwable, newArg.retry, newArg.retry_us, newArg.nBus);
                        // Boxed as ushort, so callers must unbox with (ushort)ret; casting the
                        // object straight to int throws InvalidCastException.
                        ret = mem_adr;
                        break;
                    }
                case BatchCommandCode.HLI2CReadUntilMatch:
                    {
                        HLI2CReadUntilMatchArg newArg = arg as HLI2CReadUntilMatchArg;
                        PutHLI2CReadUntilMatch(newArg.slave, newArg.reg, newArg.reg_len, newArg.data, newArg.mask, newArg.timeout_milisec, newArg.nBus);
                        break;
                    }
                case BatchCommandCode.HLGpioReadUntilMatch:
                    {
                        HLGpioReadUntilMatchArg newArg = arg as HLGpioReadUntilMatchArg;
                        PutHLGpioReadUntilMatch(newArg.nPort, newArg.data, newArg.mask, newArg.timeout_milisec);
                        break;
                    }
                case BatchCommandCode.HLGpioSetSingleValue:
                    {
                        HLGpioSetSingleValueArg newArg = arg as HLGpioSetSingleValueArg;
                        PutHLGpioSetSingleValue(newArg.pin, newArg.value);
                        break;
                    }
                case BatchCommandCode.HLGpioSetSingleDir:
                    {
                        HLGpioSetSingleDirArg newArg = arg as HLGpioSetSingleDirArg;
                        PutHLGpioSetSingleDir(newArg.pin, newArg.dir);
                        break;
                    }
            }
            // Null for every command except HLI2CRead2Memory.
            return ret;
        }
        #endregion
    }
}
