using System;
using System.Runtime.InteropServices;

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		public unsafe int SMBusGetPecEnable(int bus, out bool enable)
		{
			int nEnable = 0;
			int nRes = NativeMethods.SMBusGetPecEnable(m_Instance, bus, &nEnable);
			GC.KeepAlive(this);
			enable = nEnable != 0;
			return nRes;
		}

		public unsafe int SMBusSetPecEnable(int bus, bool enable)
		{
			int nRes = NativeMethods.SMBusSetPecEnable(m_Instance, bus, enable ? 1 : 0);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int ExtPMBusGetExtCmdSetting(int bus, out bool enable, out byte extCmd)
		{
			int nEnable = 0;
			byte nExtCmd = 0;
			int nRes = NativeMethods.ExtPMBusGetExtCmdSetting(m_Instance, bus, &nEnable, &nExtCmd);
			GC.KeepAlive(this);
			enable = nEnable != 0;
			extCmd = nExtCmd;
			return nRes;
		}

		public unsafe int ExtPMBusSetExtCmdSetting(int bus, bool enable, byte extCmd)
		{
			int nRes = NativeMethods.ExtPMBusSetExtCmdSetting(m_Instance, bus, enable ? 1 : 0, extCmd);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// en is the R/W bit sent with the address.
		/// </summary>
		public unsafe int SMBusQuickCommand(int bus, byte slv, bool en)
		{
			int nRes = NativeMethods.SMBusQuickCommand(m_Instance, bus, slv, en ? 1 : 0);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SMBusSendByte(int bus, byte slv, byte data)
		{
			int nRes = NativeMethods.SMBusSendByte(m_Instance, bus, slv, data);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SMBusReceiveByte(int bus, byte slv, out byte data)
		{
			byte nData = 0;
			int nRes = NativeMethods.SMBusReceiveByte(m_Instance, bus, slv, &nData);
			GC.KeepAlive(this);
			data = nData;
			return nRes;
		}

		/// <summary>
		/// Writes the len bytes at pData (a little-endian value) with the command byte.
		/// </summary>
		private unsafe int SMBusWriteValue(int bus, byte slv, byte cmd, void* pData, int len)
		{
			int nRes = NativeMethods.SMBusWrite(m_Instance, bus, slv, cmd, (byte*)pData, len);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// Reads len bytes (a little-endian value) into pData, which the caller zeroed.
		/// </summary>
		private unsafe int SMBusReadValue(int bus, byte slv, byte cmd, void* pData, int len)
		{
			int nRes = NativeMethods.SMBusRead(m_Instance, bus, slv, cmd, (byte*)pData, len);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int SMBusWriteByte(int bus, byte slv, byte cmd, byte data) => SMBusWriteValue(bus, slv, cmd, &data, 1);

		public unsafe int SMBusWriteWord(int bus, byte slv, byte cmd, ushort data) => SMBusWriteValue(bus, slv, cmd, &data, 2);

		public unsafe int SMBusWrite32(int bus, byte slv, byte cmd, uint data) => SMBusWriteValue(bus, slv, cmd, &data, 4);

		public unsafe int SMBusWrite64(int bus, byte slv, byte cmd, ulong data) => SMBusWriteValue(bus, slv, cmd, &data, 8);

		public unsafe int SMBusReadByte(int bus, byte slv, byte cmd, out byte data)
		{
			byte nData = 0;
			int nRes = SMBusReadValue(bus, slv, cmd, &nData, 1);
			data = nData;
			return nRes;
		}

		public unsafe int SMBusReadWord(int bus, byte slv, byte cmd, out ushort data)
		{
			ushort nData = 0;
			int nRes = SMBusReadValue(bus, slv, cmd, &nData, 2);
			data = nData;
			return nRes;
		}

		public unsafe int SMBusRead32(int bus, byte slv, byte cmd, out uint data)
		{
			uint nData = 0;
			int nRes = SMBusReadValue(bus, slv, cmd, &nData, 4);
			data = nData;
			return nRes;
		}

		public unsafe int SMBusRead64(int bus, byte slv, byte cmd, out ulong data)
		{
			ulong nData = 0;
			int nRes = SMBusReadValue(bus, slv, cmd, &nData, 8);
			data = nData;
			return nRes;
		}

		/// <summary>
		/// data is sent and replaced by the slave's answer.
		/// </summary>
		public unsafe int SMBusProcessCall(int bus, byte slv, byte cmd, ref ushort data)
		{
			ushort nData = data;
			int nRes = NativeMethods.SMBusProcessCall(m_Instance, bus, slv, cmd, &nData);
			GC.KeepAlive(this);
			data = nData;
			return nRes;
		}

		public unsafe int SMBusBlockWrite(int bus, byte slv, byte cmd, byte[] data)
		{
			if (data == null)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			int nRes;
			fixed (byte* pData = data)
			{
				nRes = NativeMethods.SMBusBlockWrite(m_Instance, bus, slv, cmd, pData, data.Length);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// data gets the block's bytes (without the count byte), or an empty array on failure.
		/// </summary>
		public unsafe int SMBusBlockRead(int bus, byte slv, byte cmd, out byte[] data)
		{
			byte* pBlock = stackalloc byte[255];
			int nLen = 0;
			int nRes = NativeMethods.SMBusBlockRead(m_Instance, bus, slv, cmd, pBlock, &nLen);
			GC.KeepAlive(this);
			data = new byte[nRes < 0 ? 0 : nLen];
			Marshal.Copy((IntPtr)pBlock, data, 0, data.Length);
			return nRes;
		}

		/// <summary>
		/// data is sent as a block and replaced by the block the slave answers.
		/// </summary>
		public unsafe int SMBusBlockWriteReadProcessCall(int bus, byte slv, byte cmd, ref byte[] data)
		{
			if (data == null || data.Length > 255)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			byte* pBlock = stackalloc byte[255];
			Marshal.Copy(data, 0, (IntPtr)pBlock, data.Length);
			int nLen = data.Length;
			int nRes = NativeMethods.SMBusBlockWriteReadProcessCall(m_Instance, bus, slv, cmd, pBlock, &nLen);
			GC.KeepAlive(this);
			if (nRes >= 0)
			{
				data = new byte[nLen];
				Marshal.Copy((IntPtr)pBlock, data, 0, nLen);
			}
			return nRes;
		}

		public unsafe int SMBusGetAlertResponseAddress(int bus, out byte devAdr)
		{
			byte nAdr = 0;
			int nRes = NativeMethods.SMBusGetAlertResponseAddress(m_Instance, bus, &nAdr);
			GC.KeepAlive(this);
			devAdr = nAdr;
			return nRes;
		}

		/// <summary>
		/// Each item is marshaled into the native item array, so each data array must have exactly
		/// 256 elements (see PMBusGrpCmdItem).
		/// </summary>
		public unsafe int PMBusGroupCommand(int bus, PMBusGrpCmdItem[] trans)
		{
			if (trans == null)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			PMBUS_GRP_CMD_ITEM* pItems = stackalloc PMBUS_GRP_CMD_ITEM[trans.Length];
			for (int i = 0; i < trans.Length; i++)
				Marshal.StructureToPtr(trans[i], (IntPtr)(pItems + i), false);
			int nRes = NativeMethods.PMBusGroupCommand(m_Instance, bus, pItems, trans.Length);
			GC.KeepAlive(this);
			return nRes;
		}
	}
}
