using System;

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		/// <summary>
		/// True when data holds at least len bytes (a null or empty array only for len 0), so the
		/// native call cannot run past the pinned array.
		/// </summary>
		private static bool I2CBufferFits(byte[] data, int len)
		{
			return len >= 0 && len <= (data == null ? 0 : data.Length);
		}

		public unsafe int I2CGetFrequencyCapability(int bus, out int freqCapa, out int maxFreq)
		{
			int nCapa = 0, nMax = 0;
			int nRes = NativeMethods.I2CGetFrequencyCapability(m_Instance, bus, &nCapa, &nMax);
			GC.KeepAlive(this);
			freqCapa = nCapa;
			maxFreq = nMax;
			return nRes;
		}

		public unsafe int I2CGetFrequency(int bus, out int freq)
		{
			int nFreq = 0;
			int nRes = NativeMethods.I2CGetFrequency(m_Instance, bus, &nFreq);
			GC.KeepAlive(this);
			freq = nFreq;
			return nRes;
		}

		/// <summary>
		/// freqEnum is a capability bit, or 0x4000_0000 for a customized rate given by freq (kHz).
		/// </summary>
		public unsafe int I2CSetFrequency(int bus, int freqEnum, int freq)
		{
			int nRes = NativeMethods.I2CSetFrequency(m_Instance, bus, freqEnum, freq);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int I2CWrite(int bus, int slaveAddr, int cmd, int cmdLen, byte[] data, int writeLen)
		{
			if (!I2CBufferFits(data, writeLen))
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			int nRes;
			fixed (byte* pData = data)
			{
				nRes = NativeMethods.I2CWrite(m_Instance, bus, slaveAddr, cmd, cmdLen, pData, writeLen);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// Reads straight into the caller's array.
		/// </summary>
		public unsafe int I2CRead(int bus, int slaveAddr, int cmd, int cmdLen, byte[] data, int readLen)
		{
			if (!I2CBufferFits(data, readLen))
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			int nRes;
			fixed (byte* pData = data)
			{
				nRes = NativeMethods.I2CRead(m_Instance, bus, slaveAddr, cmd, cmdLen, pData, readLen);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// address gets the 7-bit addresses that answered, or an empty array when the scan fails.
		/// </summary>
		public unsafe int I2CScan(int bus, out byte[] address)
		{
			byte* pAddr = stackalloc byte[128];
			int nCount = 0;
			int nRes = NativeMethods.I2CScan(m_Instance, bus, pAddr, &nCount);
			GC.KeepAlive(this);
			address = new byte[nRes < 0 ? 0 : nCount];
			for (int i = 0; i < address.Length; i++)
				address[i] = pAddr[i];
			return nRes;
		}

		public unsafe int I2CAbnormalGetFrqeuencyCapability(out int freqCapa)
		{
			int nCapa = 0;
			int nRes = NativeMethods.I2CAbnormalGetFrequencyCapability(m_Instance, &nCapa);
			GC.KeepAlive(this);
			freqCapa = nCapa;
			return nRes;
		}

		public unsafe int I2CAbnormalGetFrequency(out int freq)
		{
			int nFreq = 0;
			int nRes = NativeMethods.I2CAbnormalGetFrequency(m_Instance, &nFreq);
			GC.KeepAlive(this);
			freq = nFreq;
			return nRes;
		}

		/// <summary>
		/// freqEnum 1 is 400 kHz, 2 is 100 kHz.
		/// </summary>
		public unsafe int I2CAbnormalSetFrequency(int freqEnum)
		{
			int nRes = NativeMethods.I2CAbnormalSetFrequency(m_Instance, freqEnum);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int I2CAbnormalWriteHold(int slaveAddr, int cmd, int cmdLen, byte[] data, int writeLen, uint holdStartBit, uint holdTime, int holdEnableSDA, int holdEnableSCL, int holdDirectionSDA, int holdDirectionSCL)
		{
			return I2CAbnormalHoldTransfer(false, slaveAddr, cmd, cmdLen, data, writeLen, holdStartBit, holdTime, holdEnableSDA, holdEnableSCL, holdDirectionSDA, holdDirectionSCL);
		}

		public unsafe int I2CAbnormalReadHold(int slaveAddr, int cmd, int cmdLen, byte[] data, int readLen, uint holdStartBit, uint holdTime, int holdEnableSDA, int holdEnableSCL, int holdDirectionSDA, int holdDirectionSCL)
		{
			return I2CAbnormalHoldTransfer(true, slaveAddr, cmd, cmdLen, data, readLen, holdStartBit, holdTime, holdEnableSDA, holdEnableSCL, holdDirectionSDA, holdDirectionSCL);
		}

		/// <summary>
		/// The hold settings go to the board in the shared m_pHoldParam block, so the lock keeps two
		/// threads from filling it at once.
		/// </summary>
		private unsafe int I2CAbnormalHoldTransfer(bool read, int slaveAddr, int cmd, int cmdLen, byte[] data, int len, uint holdStartBit, uint holdTime, int holdEnableSDA, int holdEnableSCL, int holdDirectionSDA, int holdDirectionSCL)
		{
			if (!I2CBufferFits(data, len))
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			int nRes;
			lock (m_mLock)
			{
				m_pHoldParam->nHoldStartBit = holdStartBit;
				m_pHoldParam->nHoldTime = holdTime;
				m_pHoldParam->bHoldEnableSDA = holdEnableSDA;
				m_pHoldParam->bHoldEnableSCL = holdEnableSCL;
				m_pHoldParam->nHoldDirectionSDA = holdDirectionSDA;
				m_pHoldParam->nHoldDirectionSCL = holdDirectionSCL;
				fixed (byte* pData = data)
				{
					nRes = read
						? NativeMethods.I2CAbnormalReadHold(m_Instance, slaveAddr, cmd, cmdLen, pData, len, m_pHoldParam)
						: NativeMethods.I2CAbnormalWriteHold(m_Instance, slaveAddr, cmd, cmdLen, pData, len, m_pHoldParam);
				}
			}
			GC.KeepAlive(this);
			return nRes;
		}
	}
}
