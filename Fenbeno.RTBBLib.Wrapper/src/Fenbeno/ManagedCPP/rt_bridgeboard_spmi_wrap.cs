using System;
using System.Runtime.InteropServices;

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		/// <summary>
		/// An empty name is returned when the call fails.
		/// </summary>
		public unsafe int SPMIGetMasterName(int bus, out string name)
		{
			sbyte* sName = stackalloc sbyte[64];
			sName[0] = 0;
			int nRes = NativeMethods.SPMIGetMasterName(m_Instance, bus, sName, 64);
			GC.KeepAlive(this);
			name = Marshal.PtrToStringAnsi((IntPtr)sName);
			return nRes;
		}

		public unsafe int SPMIGetMasterAddr(int bus, out byte addr)
		{
			byte bAddr = 0;
			int nRes = NativeMethods.SPMIGetMasterAddr(m_Instance, bus, &bAddr);
			GC.KeepAlive(this);
			addr = bAddr;
			return nRes;
		}

		public unsafe int SPMISetMasterAddr(int bus, byte addr)
		{
			int nRes = NativeMethods.SPMISetMasterAddr(m_Instance, bus, addr);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// caps holds SpmiFreqMode bits; maxFreq is in kHz.
		/// </summary>
		public unsafe int SPMIGetFreqCap(int bus, out ushort caps, out uint maxFreq)
		{
			ushort wCaps = 0;
			uint nMaxFreq = 0;
			int nRes = NativeMethods.SPMIGetFreqCap(m_Instance, bus, &wCaps, &nMaxFreq);
			GC.KeepAlive(this);
			caps = wCaps;
			maxFreq = nMaxFreq;
			return nRes;
		}

		public unsafe int SPMIGetFreq(int bus, out int mode, out int freq)
		{
			int nMode = 0, nFreq = 0;
			int nRes = NativeMethods.SPMIGetFreq(m_Instance, bus, &nMode, &nFreq);
			GC.KeepAlive(this);
			mode = nMode;
			freq = nFreq;
			return nRes;
		}

		public unsafe int SPMISetFreq(int bus, int mode, int freq)
		{
			int nRes = NativeMethods.SPMISetFreq(m_Instance, bus, mode, freq);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// Bit n of availAddr is set when slave id n answers.
		/// </summary>
		public unsafe int SPMIScanSlaveDevice(int bus, out uint availAddr)
		{
			uint nAvail = 0;
			int nRes = NativeMethods.SPMIScanSlaveDevice(m_Instance, bus, &nAvail);
			GC.KeepAlive(this);
			availAddr = nAvail;
			return nRes;
		}

		public unsafe int SPMICommand(int bus, byte slaveId, byte cmd)
		{
			int nRes = NativeMethods.SPMICommand(m_Instance, bus, slaveId, cmd);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// Each pack is copied into the native pack array (at most 16 data bytes each), the batch
		/// runs, and every pack, its rc and its data are copied back, even on failure. A pack whose
		/// data array is null gets a new 16-byte array.
		/// </summary>
		public unsafe int SPMIMultiRW(int bus, ref SSpmiTransactionPack[] packs)
		{
			if (packs == null)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			__SPMITRANSACTIONPACK[] pPacks = new __SPMITRANSACTIONPACK[packs.Length];
			for (int i = 0; i < packs.Length; i++)
			{
				pPacks[i].rw = packs[i].rw;
				pPacks[i].rc = packs[i].rc;
				pPacks[i].sTrans.nSlaveAddr = packs[i].sTrans.nSlaveAddr;
				pPacks[i].sTrans.nAddrSize = packs[i].sTrans.nAddrSize;
				pPacks[i].sTrans.nDataLength = packs[i].sTrans.nDataLength;
				pPacks[i].sTrans.nAddr = packs[i].sTrans.nAddr;
				for (int j = 0; packs[i].sTrans.data != null && j < packs[i].sTrans.data.Length && j < 16; j++)
					pPacks[i].sTrans.data[j] = packs[i].sTrans.data[j];
			}
			int nRes;
			fixed (__SPMITRANSACTIONPACK* pPack = pPacks)
			{
				nRes = NativeMethods.SPMIMultiRW(m_Instance, bus, pPack, pPacks.Length);
				GC.KeepAlive(this);
			}
			for (int i = 0; i < packs.Length; i++)
			{
				packs[i].rw = pPacks[i].rw;
				packs[i].rc = pPacks[i].rc;
				packs[i].sTrans.nSlaveAddr = pPacks[i].sTrans.nSlaveAddr;
				packs[i].sTrans.nAddrSize = pPacks[i].sTrans.nAddrSize;
				packs[i].sTrans.nDataLength = pPacks[i].sTrans.nDataLength;
				packs[i].sTrans.nAddr = pPacks[i].sTrans.nAddr;
				if (packs[i].sTrans.data == null)
					packs[i].sTrans.data = new byte[16];
				for (int j = 0; j < packs[i].sTrans.data.Length && j < 16; j++)
					packs[i].sTrans.data[j] = pPacks[i].sTrans.data[j];
			}
			return nRes;
		}

		public unsafe int SPMIRegZeroWrite(int bus, byte slaveId, byte data)
		{
			int nRes = NativeMethods.SPMIRegZeroWrite(m_Instance, bus, slaveId, data);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SPMIRegRead(int bus, byte slaveId, byte addr, out byte read)
		{
			byte bData = 0;
			int nRes = NativeMethods.SPMIRegRead(m_Instance, bus, slaveId, addr, &bData);
			GC.KeepAlive(this);
			read = bData;
			return nRes;
		}

		public unsafe int SPMIRegWrite(int bus, byte slaveId, byte addr, byte write)
		{
			int nRes = NativeMethods.SPMIRegWrite(m_Instance, bus, slaveId, addr, write);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// read always gets a dataLength-byte array; its bytes are valid only on success.
		/// </summary>
		public unsafe int SPMIRegReadEx(int bus, byte slaveId, byte addr, byte dataLength, out byte[] read)
		{
			read = new byte[dataLength];
			fixed (byte* pData = read)
			{
				int nRes = NativeMethods.SPMIRegReadEx(m_Instance, bus, slaveId, addr, pData, dataLength);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public unsafe int SPMIRegWriteEx(int bus, byte slaveId, byte addr, byte[] write)
		{
			if (write == null)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			fixed (byte* pData = write)
			{
				int nRes = NativeMethods.SPMIRegWriteEx(m_Instance, bus, slaveId, addr, pData, write.Length);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public unsafe int SPMIRegReadExLong(int bus, byte slaveId, ushort addr, byte dataLength, out byte[] read)
		{
			read = new byte[dataLength];
			fixed (byte* pData = read)
			{
				int nRes = NativeMethods.SPMIRegReadExLong(m_Instance, bus, slaveId, addr, pData, dataLength);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public unsafe int SPMIRegWriteExLong(int bus, byte slaveId, ushort addr, byte[] write)
		{
			if (write == null)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			fixed (byte* pData = write)
			{
				int nRes = NativeMethods.SPMIRegWriteExLong(m_Instance, bus, slaveId, addr, pData, write.Length);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		/// <summary>
		/// addrSize is the address width in bytes (1 or 2).
		/// </summary>
		public unsafe int SPMIHLRead(int bus, byte slaveId, ushort addr, byte addrSize, ushort dataLength, out byte[] read)
		{
			read = new byte[dataLength];
			fixed (byte* pData = read)
			{
				int nRes = NativeMethods.SPMIHLRead(m_Instance, bus, slaveId, addr, addrSize, pData, dataLength);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public unsafe int SPMIHLWrite(int bus, byte slaveId, ushort addr, byte addrSize, byte[] write)
		{
			if (write == null)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			fixed (byte* pData = write)
			{
				int nRes = NativeMethods.SPMIHLWrite(m_Instance, bus, slaveId, addr, addrSize, pData, write.Length);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public unsafe int SPMIRequestIRQ(int bus, uint gpioPin)
		{
			int nRes = NativeMethods.SPMIRequestIRQ(m_Instance, bus, gpioPin);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SPMICheckIRQPending(int bus, out byte pending)
		{
			byte bPending = 0;
			int nRes = NativeMethods.SPMICheckIRQPending(m_Instance, bus, &bPending);
			GC.KeepAlive(this);
			pending = bPending;
			return nRes;
		}

		/// <summary>
		/// Reads up to 16 waiting IRQ slots. slots is null when the call fails.
		/// </summary>
		public unsafe int SPMIReadIRQ(int bus, out SSpmiIRQSlot[] slots)
		{
			__SPMIIRQSLOT* pSlots = stackalloc __SPMIIRQSLOT[16];
			int nCount = 0;
			int nRes = NativeMethods.SPMIReadIRQ(m_Instance, bus, pSlots, 16, &nCount);
			GC.KeepAlive(this);
			slots = null;
			if (nRes < 0)
				return nRes;
			slots = new SSpmiIRQSlot[nCount];
			for (int i = 0; i < nCount; i++)
			{
				slots[i].nSlaveId = pSlots[i].nSlaveId;
				slots[i].nAddr = pSlots[i].nAddr;
				slots[i].nData = pSlots[i].nData;
			}
			return nRes;
		}
	}
}
