using System;

namespace Fenbeno.RTBBLib.Wrapper
{
	/// <summary>
	/// Batch-command members. The Put members append one command to the script kept on the board;
	/// Trigger runs it there. A pc is a byte offset into the script: a command starts at the
	/// total_cmd_len that BatchCmdGetInfo reports just before it is put. Every member returns the
	/// board's status, 0 on success.
	/// </summary>
	public partial class Bridgeboard
	{
		public unsafe int BatchCmdReset()
		{
			int nRes = NativeMethods.BatchCmdReset(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdTrigger()
		{
			int nRes = NativeMethods.BatchCmdTrigger(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// status is written even when the call fails (then it is 0).
		/// </summary>
		public unsafe int BatchCmdGetStatus(out sbyte status)
		{
			sbyte nStatus = 0;
			int nRes = NativeMethods.BatchCmdGetStatus(m_Instance, &nStatus);
			GC.KeepAlive(this);
			status = nStatus;
			return nRes;
		}

		public unsafe int BatchCmdGetInfo(ref SBatchInfo info)
		{
			int nRes;
			fixed (SBatchInfo* pInfo = &info)
			{
				nRes = NativeMethods.BatchCmdGetInfo(m_Instance, &pInfo->pc, &pInfo->err, &pInfo->total_cmd_len);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// data always comes back with length bytes; they are zero when the read fails.
		/// </summary>
		public unsafe int BatchCmdReadMemory(ushort memAdr, out byte[] data, ushort length)
		{
			data = new byte[length];
			int nRes;
			fixed (byte* pData = data)
			{
				nRes = NativeMethods.BatchCmdReadMemory(m_Instance, memAdr, pData, length);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdSetPause(bool pause)
		{
			int nRes = NativeMethods.BatchCmdSetPause(m_Instance, pause);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdAllocMemory(ushort len, out ushort memAdr)
		{
			ushort nAdr = 0;
			int nRes = NativeMethods.BatchCmdAllocMemory(m_Instance, len, &nAdr);
			GC.KeepAlive(this);
			memAdr = nAdr;
			return nRes;
		}

		public unsafe int BatchCmdPutTimeoutEnable(uint miliSec, bool throwable)
		{
			int nRes = NativeMethods.BatchCmdPutTimeoutEnable(m_Instance, miliSec, throwable);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutTimeoutDisable()
		{
			int nRes = NativeMethods.BatchCmdPutTimeoutDisable(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutI2CWriteFromData(byte slave, byte[] data, bool throwable, ushort retry, uint retryUs, byte nBus)
		{
			int nRes;
			fixed (byte* pData = data)
			{
				nRes = NativeMethods.BatchCmdPutI2CWriteFromData(m_Instance, slave, pData, data == null ? 0 : data.Length, throwable, retry, retryUs, nBus);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutI2CWriteFromMemory(byte slave, ushort memAddr, ushort length, bool throwable, ushort retry, uint retryUs, byte nBus)
		{
			int nRes = NativeMethods.BatchCmdPutI2CWriteFromMemory(m_Instance, slave, memAddr, length, throwable, retry, retryUs, nBus);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutI2CRead2Memory(byte slave, ushort memAddr, ushort length, bool throwable, ushort retry, uint retryUs, byte nBus)
		{
			int nRes = NativeMethods.BatchCmdPutI2CRead2Memory(m_Instance, slave, memAddr, length, throwable, retry, retryUs, nBus);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutWriteMemory(ushort memAddr, byte[] data)
		{
			int nRes;
			fixed (byte* pData = data)
			{
				nRes = NativeMethods.BatchCmdPutWriteMemory(m_Instance, memAddr, pData, data == null ? 0 : data.Length);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// data and mask must have the same length; the board refuses them otherwise.
		/// </summary>
		public unsafe int BatchCmdPutUpdateMemory(ushort memAddr, byte[] data, byte[] mask)
		{
			int nRes;
			fixed (byte* pData = data, pMask = mask)
			{
				nRes = NativeMethods.BatchCmdPutUpdateMemory(m_Instance, memAddr, pData, data == null ? 0 : data.Length, pMask, mask == null ? 0 : mask.Length);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutSpiRWFromData(byte[] inData, ushort rmemAddr, byte nBus)
		{
			int nRes;
			fixed (byte* pData = inData)
			{
				nRes = NativeMethods.BatchCmdPutSpiRWFromData(m_Instance, pData, inData == null ? 0 : inData.Length, rmemAddr, nBus);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutSpiRWFromMemory(ushort wmemAddr, ushort rmemAddr, ushort len, byte nBus)
		{
			int nRes = NativeMethods.BatchCmdPutSpiRWFromMemory(m_Instance, wmemAddr, rmemAddr, len, nBus);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutGpioSetValue(int nPort, uint nMask, uint nValue)
		{
			int nRes = NativeMethods.BatchCmdPutGpioSetValue(m_Instance, nPort, nMask, nValue);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutGpioSetDir(int nPort, uint nMask, uint nDir)
		{
			int nRes = NativeMethods.BatchCmdPutGpioSetDir(m_Instance, nPort, nMask, nDir);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutGpioReadValue2Memory(int port, ushort memAddr)
		{
			int nRes = NativeMethods.BatchCmdPutGpioReadValue2Memory(m_Instance, port, memAddr);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutBeq(ushort memAddr, byte mask, byte value, ushort pc)
		{
			int nRes = NativeMethods.BatchCmdPutBeq(m_Instance, memAddr, mask, value, pc);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutBneq(ushort memAddr, byte mask, byte value, ushort pc)
		{
			int nRes = NativeMethods.BatchCmdPutBneq(m_Instance, memAddr, mask, value, pc);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// Sbeq and Sbneq compare the value the last SMov loaded.
		/// </summary>
		public unsafe int BatchCmdPutSbeq(byte mask, byte value, ushort pc)
		{
			int nRes = NativeMethods.BatchCmdPutSbeq(m_Instance, mask, value, pc);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutSbneq(byte mask, byte value, ushort pc)
		{
			int nRes = NativeMethods.BatchCmdPutSbneq(m_Instance, mask, value, pc);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutSMov(ushort memAddr)
		{
			int nRes = NativeMethods.BatchCmdPutSMov(m_Instance, memAddr);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutJump(ushort pc)
		{
			int nRes = NativeMethods.BatchCmdPutJump(m_Instance, pc);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutExit()
		{
			int nRes = NativeMethods.BatchCmdPutExit(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutDelayMs(uint ms)
		{
			int nRes = NativeMethods.BatchCmdPutDelayMs(m_Instance, ms);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutNopLoop(uint count)
		{
			int nRes = NativeMethods.BatchCmdPutNopLoop(m_Instance, count);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// realUs is the delay of the NOP count the board picked for predUs.
		/// </summary>
		public unsafe int BatchCmdPutNopDelayUs(double predUs, out double realUs)
		{
			double dReal = 0;
			int nRes = NativeMethods.BatchCmdPutNopDelayUs(m_Instance, predUs, &dReal);
			GC.KeepAlive(this);
			realUs = dReal;
			return nRes;
		}

		/// <summary>
		/// op: 0 = NOT, 1 = INC, 2 = DEC on the byte at memAddr.
		/// </summary>
		public unsafe int BatchCmdPutUnaryOp(ushort memAddr, byte op)
		{
			int nRes = NativeMethods.BatchCmdPutUnaryOp(m_Instance, memAddr, op);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// The board allocates len bytes of batch memory for the read; memAdr is their address.
		/// </summary>
		public unsafe int BatchCmdPutHLI2CRead2Memory(byte slave, uint reg, byte regLen, out ushort memAdr, ushort len, bool throwable, ushort retry, uint retryUs, byte nBus)
		{
			ushort nAdr = 0;
			int nRes = NativeMethods.BatchCmdPutHLI2CRead2Memory(m_Instance, slave, reg, regLen, &nAdr, len, throwable, retry, retryUs, nBus);
			GC.KeepAlive(this);
			memAdr = nAdr;
			return nRes;
		}

		public unsafe int BatchCmdPutHLI2CReadUntilMatch(byte slave, uint reg, byte regLen, byte[] data, byte[] mask, uint timeoutMilisec, byte nBus)
		{
			int nRes;
			fixed (byte* pData = data, pMask = mask)
			{
				nRes = NativeMethods.BatchCmdPutHLI2CReadUntilMatch(m_Instance, slave, reg, regLen, pData, data == null ? 0 : data.Length, pMask, mask == null ? 0 : mask.Length, timeoutMilisec, nBus);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int BatchCmdPutHLGpioReadUntilMatch(int nPort, uint data, uint mask, uint timeoutMilisec)
		{
			int nRes = NativeMethods.BatchCmdPutHLGpioReadUntilMatch(m_Instance, nPort, data, mask, timeoutMilisec);
			GC.KeepAlive(this);
			return nRes;
		}
	}
}
