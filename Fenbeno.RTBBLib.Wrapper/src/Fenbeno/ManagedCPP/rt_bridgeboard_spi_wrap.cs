using System;

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		/// <summary>
		/// Bit i of capabilities is the i-th entry of the board's frequency table; bit 30 means any
		/// frequency up to maxFreq can be set.
		/// </summary>
		public unsafe int SPIGetFrequencyCapability(int bus, out int capabilities, out int maxFreq)
		{
			int nCaps = 0, nMaxFreq = 0;
			int nRes = NativeMethods.SPIGetFrequencyCapability(m_Instance, bus, &nCaps, &nMaxFreq);
			GC.KeepAlive(this);
			capabilities = nCaps;
			maxFreq = nMaxFreq;
			return nRes;
		}

		public unsafe int SPIGetFrequency(int bus, out int freq)
		{
			int nFreq = 0;
			int nRes = NativeMethods.SPIGetFrequency(m_Instance, bus, &nFreq);
			GC.KeepAlive(this);
			freq = nFreq;
			return nRes;
		}

		/// <summary>
		/// freqEnum is one capability bit, or 1 &lt;&lt; 30 to run at freq Hz.
		/// </summary>
		public unsafe int SPISetFrequency(int bus, int freqEnum, int freq)
		{
			int nRes = NativeMethods.SPISetFrequency(m_Instance, bus, freqEnum, freq);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SPIGetMode(int bus, out int mode)
		{
			int nMode = 0;
			int nRes = NativeMethods.SPIGetMode(m_Instance, bus, &nMode);
			GC.KeepAlive(this);
			mode = nMode;
			return nRes;
		}

		public unsafe int SPISetMode(int bus, int mode)
		{
			int nRes = NativeMethods.SPISetMode(m_Instance, bus, mode);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SPISetCSDelay(int bus, int nanoSeconds)
		{
			int nRes = NativeMethods.SPISetCSDelay(m_Instance, bus, nanoSeconds);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SPISetFrameDelay(int bus, int nanoSeconds)
		{
			int nRes = NativeMethods.SPISetFrameDelay(m_Instance, bus, nanoSeconds);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SPIGetCSPinCount(int bus, out int csPinCount)
		{
			int nCount = 0;
			int nRes = NativeMethods.SPIGetCSPinCount(m_Instance, bus, &nCount);
			GC.KeepAlive(this);
			csPinCount = nCount;
			return nRes;
		}

		public unsafe int SPIGetCSPinNumber(int bus, int csIndex, out int pinNumber)
		{
			int nPin = 0;
			int nRes = NativeMethods.SPIGetCSPinNumber(m_Instance, bus, csIndex, &nPin);
			GC.KeepAlive(this);
			pinNumber = nPin;
			return nRes;
		}

		public unsafe int SPIChipSelect(int bus, int csPin, bool activeLow)
		{
			int nRes = NativeMethods.SPIChipSelect(m_Instance, bus, csPin, activeLow ? 1 : 0);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// Releases the pin with the polarity it was selected with.
		/// </summary>
		public unsafe int SPIChipUnselect(int bus, int csPin)
		{
			int nRes = NativeMethods.SPIChipUnselect(m_Instance, bus, csPin, -1);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SPIChipUnselect(int bus, int csPin, bool activeLow)
		{
			int nRes = NativeMethods.SPIChipUnselect(m_Instance, bus, csPin, activeLow ? 1 : 0);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// The overloads without a pin pass -1, which leaves chip select to the board. length must fit
		/// the arrays, since the native side moves length bytes through the pinned buffers.
		/// </summary>
		public int SPIRead(int bus, int cmd, int cmdLen, byte[] data, int length)
		{
			return SPIRead(bus, cmd, cmdLen, data, length, -1, true);
		}

		public unsafe int SPIRead(int bus, int cmd, int cmdLen, byte[] data, int length, int csPin, bool activeLow)
		{
			if (data == null || length < 0 || length > data.Length)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			fixed (byte* pData = data)
			{
				int nRes = NativeMethods.SPIRead(m_Instance, bus, cmd, cmdLen, pData, length, csPin, activeLow ? 1 : 0);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public int SPIWrite(int bus, int cmd, int cmdLen, byte[] data, int length)
		{
			return SPIWrite(bus, cmd, cmdLen, data, length, -1, true);
		}

		public unsafe int SPIWrite(int bus, int cmd, int cmdLen, byte[] data, int length, int csPin, bool activeLow)
		{
			if (data == null || length < 0 || length > data.Length)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			fixed (byte* pData = data)
			{
				int nRes = NativeMethods.SPIWrite(m_Instance, bus, cmd, cmdLen, pData, length, csPin, activeLow ? 1 : 0);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public int SPIReadWrite(int bus, int cmd, int cmdLen, byte[] writeData, byte[] readData, int length)
		{
			return SPIReadWrite(bus, cmd, cmdLen, writeData, readData, length, -1, true);
		}

		/// <summary>
		/// writeData and readData may be the same array.
		/// </summary>
		public unsafe int SPIReadWrite(int bus, int cmd, int cmdLen, byte[] writeData, byte[] readData, int length, int csPin, bool activeLow)
		{
			if (writeData == null || readData == null || length < 0 || length > writeData.Length || length > readData.Length)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			fixed (byte* pWrite = writeData, pRead = readData)
			{
				int nRes = NativeMethods.SPIReadWrite(m_Instance, bus, cmd, cmdLen, pWrite, pRead, length, csPin, activeLow ? 1 : 0);
				GC.KeepAlive(this);
				return nRes;
			}
		}
	}
}
