// Stand-in for the native RTBridgeBoard core library's batch-command calls (BatchCmd*). The Put
// calls check their arguments and store the command on the board's batch engine, which runs the
// script on Trigger (see SimBoard.Batch.cs for the model: sizes, pc, memory, status).
// Put errors: RT_BB_NO_DATA for a missing data array, RT_BB_BAD_PARAMETER for mismatched data and
// mask lengths or an unknown operand, RT_BB_MEMORY_ACCESS_ERROR for a memory range outside batch
// memory, RT_BB_BUFFER_OVERFLOW when the script is full.
using System;

public static unsafe partial class NativeMethods
{
	private static byte[] BatchBytes(byte* p, int len)
	{
		if (p == null || len <= 0)
			return null;
		var a = new byte[len];
		for (int i = 0; i < len; i++)
			a[i] = p[i];
		return a;
	}

	public static int BatchCmdReset(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		b.BatchReset();
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int BatchCmdTrigger(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Trigger();
	}

	public static int BatchCmdGetStatus(IRTBridgeBoard* board, sbyte* status)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*status = b.Batch.Status;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int BatchCmdGetInfo(IRTBridgeBoard* board, uint* pc, sbyte* err, uint* totalCmdLen)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*pc = b.Batch.Pc;
		*err = b.Batch.Err;
		*totalCmdLen = (uint)b.Batch.Total;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int BatchCmdReadMemory(IRTBridgeBoard* board, ushort memAdr, byte* data, ushort length)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (length > 0 && (rc = b.Batch.Range(memAdr, length)) != 0)
			return rc;
		for (int i = 0; i < length; i++)
			data[i] = b.Batch.Mem[memAdr + i];
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int BatchCmdSetPause(IRTBridgeBoard* board, bool pause)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		b.Batch.SetPause(pause);
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int BatchCmdAllocMemory(IRTBridgeBoard* board, ushort len, ushort* memAdr)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		rc = b.Batch.Alloc(len, out ushort adr);
		*memAdr = adr;
		return rc;
	}

	public static int BatchCmdPutTimeoutEnable(IRTBridgeBoard* board, uint miliSec, bool throwable)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.TimeoutEnable, 5, null, null, miliSec, throwable ? 1 : 0);
	}

	public static int BatchCmdPutTimeoutDisable(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.TimeoutDisable, 0, null, null);
	}

	public static int BatchCmdPutI2CWriteFromData(IRTBridgeBoard* board, byte slave, byte* data, int len, bool throwable, ushort retry, uint retryUs, byte nBus)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		byte[] bytes = BatchBytes(data, len);
		if (bytes == null)
			return SimBoard.RT_BB_NO_DATA;
		return b.Batch.Add(SimBoard.BatchOp.I2CWriteFromData, 11, bytes, null, slave, nBus, throwable ? 1 : 0, retry, retryUs);
	}

	public static int BatchCmdPutI2CWriteFromMemory(IRTBridgeBoard* board, byte slave, ushort memAddr, ushort length, bool throwable, ushort retry, uint retryUs, byte nBus)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.Batch.Range(memAddr, length)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.I2CWriteFromMemory, 13, null, null, slave, nBus, throwable ? 1 : 0, retry, retryUs, memAddr, length);
	}

	public static int BatchCmdPutI2CRead2Memory(IRTBridgeBoard* board, byte slave, ushort memAddr, ushort length, bool throwable, ushort retry, uint retryUs, byte nBus)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.Batch.Range(memAddr, length)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.I2CRead2Memory, 13, null, null, slave, nBus, throwable ? 1 : 0, retry, retryUs, memAddr, length);
	}

	/// <summary>
	/// Allocates len bytes of batch memory for the read and returns their address in *memAdr.
	/// </summary>
	public static int BatchCmdPutHLI2CRead2Memory(IRTBridgeBoard* board, byte slave, uint reg, byte regLen, ushort* memAdr, ushort len, bool throwable, ushort retry, uint retryUs, byte nBus)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*memAdr = 0;
		if (regLen > 4)
			return SimBoard.RT_BB_BAD_PARAMETER;
		if ((rc = b.Batch.Alloc(len, out ushort adr)) != 0)
			return rc;
		*memAdr = adr;
		return b.Batch.Add(SimBoard.BatchOp.HLI2CRead2Memory, 18, null, null, slave, nBus, throwable ? 1 : 0, retry, retryUs, adr, len, reg, regLen);
	}

	public static int BatchCmdPutHLI2CReadUntilMatch(IRTBridgeBoard* board, byte slave, uint reg, byte regLen, byte* data, int len, byte* mask, int maskLen, uint timeoutMilisec, byte nBus)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		byte[] bytes = BatchBytes(data, len), masks = BatchBytes(mask, maskLen);
		if (bytes == null)
			return SimBoard.RT_BB_NO_DATA;
		if (regLen > 4 || maskLen != len)
			return SimBoard.RT_BB_BAD_PARAMETER;
		return b.Batch.Add(SimBoard.BatchOp.I2CReadUntilMatch, 13, bytes, masks, slave, nBus, reg, regLen, timeoutMilisec);
	}

	public static int BatchCmdPutWriteMemory(IRTBridgeBoard* board, ushort memAddr, byte* data, int len)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		byte[] bytes = BatchBytes(data, len);
		if (bytes == null)
			return SimBoard.RT_BB_NO_DATA;
		if ((rc = b.Batch.Range(memAddr, len)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.WriteMemory, 4, bytes, null, memAddr);
	}

	/// <summary>
	/// Each memory byte keeps the bits its mask byte leaves clear and takes the data's bits where
	/// the mask is set.
	/// </summary>
	public static int BatchCmdPutUpdateMemory(IRTBridgeBoard* board, ushort memAddr, byte* data, int len, byte* mask, int maskLen)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		byte[] bytes = BatchBytes(data, len), masks = BatchBytes(mask, maskLen);
		if (bytes == null)
			return SimBoard.RT_BB_NO_DATA;
		if (maskLen != len)
			return SimBoard.RT_BB_BAD_PARAMETER;
		if ((rc = b.Batch.Range(memAddr, len)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.UpdateMemory, 4, bytes, masks, memAddr);
	}

	public static int BatchCmdPutSpiRWFromData(IRTBridgeBoard* board, byte* inData, int len, ushort rmemAddr, byte nBus)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		byte[] bytes = BatchBytes(inData, len);
		if (bytes == null)
			return SimBoard.RT_BB_NO_DATA;
		if ((rc = b.Batch.Range(rmemAddr, len)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.SpiRWFromData, 5, bytes, null, nBus, rmemAddr);
	}

	public static int BatchCmdPutSpiRWFromMemory(IRTBridgeBoard* board, ushort wmemAddr, ushort rmemAddr, ushort len, byte nBus)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.Batch.Range(wmemAddr, len)) != 0 || (rc = b.Batch.Range(rmemAddr, len)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.SpiRWFromMemory, 7, null, null, nBus, rmemAddr, wmemAddr, len);
	}

	public static int BatchCmdPutGpioSetValue(IRTBridgeBoard* board, int nPort, uint nMask, uint nValue)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.GpioSetValue, 12, null, null, nPort, nMask, nValue);
	}

	public static int BatchCmdPutGpioSetDir(IRTBridgeBoard* board, int nPort, uint nMask, uint nDir)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.GpioSetDir, 12, null, null, nPort, nMask, nDir);
	}

	public static int BatchCmdPutGpioReadValue2Memory(IRTBridgeBoard* board, int port, ushort memAddr)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.Batch.Range(memAddr, 4)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.GpioReadValue2Memory, 6, null, null, port, memAddr);
	}

	public static int BatchCmdPutHLGpioReadUntilMatch(IRTBridgeBoard* board, int nPort, uint data, uint mask, uint timeoutMilisec)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.GpioReadUntilMatch, 16, null, null, nPort, data, mask, timeoutMilisec);
	}

	private static int BatchPutBranch(IRTBridgeBoard* board, SimBoard.BatchOp op, int memAddr, byte mask, byte value, ushort pc)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (memAddr < 0)
			return b.Batch.Add(op, 4, null, null, mask, value, pc);
		if ((rc = b.Batch.Range(memAddr, 1)) != 0)
			return rc;
		return b.Batch.Add(op, 6, null, null, mask, value, pc, memAddr);
	}

	public static int BatchCmdPutBeq(IRTBridgeBoard* board, ushort memAddr, byte mask, byte value, ushort pc) => BatchPutBranch(board, SimBoard.BatchOp.Beq, memAddr, mask, value, pc);

	public static int BatchCmdPutBneq(IRTBridgeBoard* board, ushort memAddr, byte mask, byte value, ushort pc) => BatchPutBranch(board, SimBoard.BatchOp.Bneq, memAddr, mask, value, pc);

	public static int BatchCmdPutSbeq(IRTBridgeBoard* board, byte mask, byte value, ushort pc) => BatchPutBranch(board, SimBoard.BatchOp.Sbeq, -1, mask, value, pc);

	public static int BatchCmdPutSbneq(IRTBridgeBoard* board, byte mask, byte value, ushort pc) => BatchPutBranch(board, SimBoard.BatchOp.Sbneq, -1, mask, value, pc);

	public static int BatchCmdPutSMov(IRTBridgeBoard* board, ushort memAddr)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.Batch.Range(memAddr, 1)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.SMov, 2, null, null, memAddr);
	}

	public static int BatchCmdPutJump(IRTBridgeBoard* board, ushort pc)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.Jump, 2, null, null, pc);
	}

	public static int BatchCmdPutExit(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.Exit, 0, null, null);
	}

	public static int BatchCmdPutDelayMs(IRTBridgeBoard* board, uint ms)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.DelayMs, 4, null, null, ms);
	}

	public static int BatchCmdPutNopLoop(IRTBridgeBoard* board, uint count)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.Batch.Add(SimBoard.BatchOp.NopLoop, 4, null, null, count);
	}

	/// <summary>
	/// Puts a NOP loop of the count nearest to predUs and returns the delay that count gives.
	/// </summary>
	public static int BatchCmdPutNopDelayUs(IRTBridgeBoard* board, double predUs, double* realUs)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*realUs = 0;
		if (!(predUs >= 0 && predUs / b.Batch.NopUs <= uint.MaxValue))
			return SimBoard.RT_BB_BAD_PARAMETER;
		uint count = (uint)Math.Round(predUs / b.Batch.NopUs, MidpointRounding.AwayFromZero);
		if ((rc = b.Batch.Add(SimBoard.BatchOp.NopLoop, 4, null, null, count)) == 0)
			*realUs = count * b.Batch.NopUs;
		return rc;
	}

	/// <summary>
	/// op: 0 = NOT, 1 = INC, 2 = DEC (wrapping) on the byte at memAddr.
	/// </summary>
	public static int BatchCmdPutUnaryOp(IRTBridgeBoard* board, ushort memAddr, byte op)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (op > 2)
			return SimBoard.RT_BB_BAD_PARAMETER;
		if ((rc = b.Batch.Range(memAddr, 1)) != 0)
			return rc;
		return b.Batch.Add(SimBoard.BatchOp.UnaryOp, 3, null, null, memAddr, op);
	}
}
