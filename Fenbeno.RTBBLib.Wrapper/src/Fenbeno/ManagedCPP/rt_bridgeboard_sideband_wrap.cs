using System;

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		public unsafe int SidebandGetPecEnable(int bus, ref bool enabled)
		{
			int nEnabled = enabled ? 1 : 0;
			int ret = NativeMethods.SidebandGetPecEnable(m_Instance, bus, &nEnabled);
			GC.KeepAlive(this);
			enabled = nEnabled != 0;
			return ret;
		}

		public unsafe int SidebandSetPecEnable(int bus, bool enable)
		{
			int ret = NativeMethods.SidebandSetPecEnable(m_Instance, bus, enable ? 1 : 0);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandGetIbiHeaderEnable(int bus, ref bool enabled)
		{
			int nEnabled = enabled ? 1 : 0;
			int ret = NativeMethods.SidebandGetIbiHeaderEnable(m_Instance, bus, &nEnabled);
			GC.KeepAlive(this);
			enabled = nEnabled != 0;
			return ret;
		}

		public unsafe int SidebandSetIbiHeaderEnable(int bus, bool enable)
		{
			int ret = NativeMethods.SidebandSetIbiHeaderEnable(m_Instance, bus, enable ? 1 : 0);
			GC.KeepAlive(this);
			return ret;
		}

		/// <summary>
		/// arg goes out as the native ccc_arg (control bytes, offset, length, 16 data bytes) and the
		/// board's answer is copied back into it the same way; a null arg sends zeros.
		/// </summary>
		public unsafe int SidebandSendCcc(int bus, byte cmd, byte devId, ref SidebandCCCArg arg)
		{
			ccc_arg nArg = default;
			if (arg != null)
			{
				nArg.devCtrlB0 = arg.devCtrlB0;
				nArg.devCtrlB1 = arg.devCtrlB1;
				nArg.devCtrl1AdrOfs = arg.devCtrl1AdrOfs;
				nArg.devCtrl1DataLen = arg.devCtrl1DataLen;
				for (int i = 0; arg.devCtrl1Data != null && i < arg.devCtrl1Data.Length && i < 16; i++)
				{
					nArg.devCtrl1Data[i] = arg.devCtrl1Data[i];
				}
			}
			int ret = NativeMethods.SidebandSendCcc(m_Instance, bus, cmd, devId, &nArg);
			GC.KeepAlive(this);
			if (arg != null)
			{
				if (arg.devCtrl1Data == null || arg.devCtrl1Data.Length < 16)
					arg.devCtrl1Data = new byte[16];
				arg.UnmanagedPtr2ManagedStru((IntPtr)(&nArg));
			}
			return ret;
		}

		public unsafe int SidebandSendCCCEnecB(int bus, byte en)
		{
			int ret = NativeMethods.SidebandSendCCCEnecB(m_Instance, bus, en);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCEnecD(int bus, byte slvAdr, byte en)
		{
			int ret = NativeMethods.SidebandSendCCCEnecD(m_Instance, bus, slvAdr, en);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCDisecB(int bus, byte dis)
		{
			int ret = NativeMethods.SidebandSendCCCDisecB(m_Instance, bus, dis);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCDisecD(int bus, byte slvAdr, byte dis)
		{
			int ret = NativeMethods.SidebandSendCCCDisecD(m_Instance, bus, slvAdr, dis);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCRstDaaB(int bus)
		{
			int ret = NativeMethods.SidebandSendCCCRstDaaB(m_Instance, bus);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCRstDaaD(int bus, byte slvAdr)
		{
			int ret = NativeMethods.SidebandSendCCCRstDaaD(m_Instance, bus, slvAdr);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCSetAasaB(int bus)
		{
			int ret = NativeMethods.SidebandSendCCCSetAasaB(m_Instance, bus);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCGetStatusD(int bus, byte slvAdr, out ushort status)
		{
			ushort nStatus = 0;
			int ret = NativeMethods.SidebandSendCCCGetStatusD(m_Instance, bus, slvAdr, &nStatus);
			GC.KeepAlive(this);
			status = nStatus;
			return ret;
		}

		public unsafe int SidebandSendCCCDevCapD(int bus, byte slvAdr, out ushort cap)
		{
			ushort nCap = 0;
			int ret = NativeMethods.SidebandSendCCCDevCapD(m_Instance, bus, slvAdr, &nCap);
			GC.KeepAlive(this);
			cap = nCap;
			return ret;
		}

		public unsafe int SidebandSendCCCSetHidB(int bus, byte hid)
		{
			int ret = NativeMethods.SidebandSendCCCSetHidB(m_Instance, bus, hid);
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCDevCtrlReg0(int bus, byte cmd0, byte cmd1, byte[] data)
		{
			int ret;
			fixed (byte* pData = data)
			{
				ret = NativeMethods.SidebandSendCCCDevCtrlReg0(m_Instance, bus, cmd0, cmd1, pData, data == null ? 0 : data.Length);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandSendCCCDevCtrlReg1(int bus, byte cmd0, byte cmd1, byte addrOfs, byte[] data)
		{
			int ret;
			fixed (byte* pData = data)
			{
				ret = NativeMethods.SidebandSendCCCDevCtrlReg1(m_Instance, bus, cmd0, cmd1, addrOfs, pData, data == null ? 0 : data.Length);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandWriteCommandData(int bus, byte slv, byte adr, byte[] buffer)
		{
			int ret;
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.SidebandWriteCommandData(m_Instance, bus, slv, adr, pBuffer, buffer == null ? 0 : buffer.Length);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandReadCommandData(int bus, byte slv, byte adr, int len, out byte[] buffer)
		{
			int ret;
			buffer = new byte[len > 0 ? len : 0];
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.SidebandReadCommandData(m_Instance, bus, slv, adr, pBuffer, len);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandWriteCommandDataTwoByteAddressMode(int bus, byte slv, ushort adr, byte[] buffer)
		{
			int ret;
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.SidebandWriteCommandDataTwoByteAddressMode(m_Instance, bus, slv, adr, pBuffer, buffer == null ? 0 : buffer.Length);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandReadCommandDataTwoByteAddressMode(int bus, byte slv, ushort adr, int len, out byte[] buffer)
		{
			int ret;
			buffer = new byte[len > 0 ? len : 0];
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.SidebandReadCommandDataTwoByteAddressMode(m_Instance, bus, slv, adr, pBuffer, len);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int SidebandReadCommandDataInAddressPointerMode(int bus, byte slv, int len, out byte[] buffer)
		{
			int ret;
			buffer = new byte[len > 0 ? len : 0];
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.SidebandReadCommandDataInAddressPointerMode(m_Instance, bus, slv, pBuffer, len);
			}
			GC.KeepAlive(this);
			return ret;
		}

		/// <summary>
		/// adrBuffer must hold at least adrLen bytes, else nothing is sent and -1 is returned.
		/// </summary>
		public unsafe int SidebandReadCommandDataNByteAddressMode(int bus, byte slv, byte[] adrBuffer, int adrLen, out byte[] buffer, int dataLen)
		{
			int ret;
			buffer = new byte[dataLen > 0 ? dataLen : 0];
			if (adrBuffer == null || adrBuffer.Length < adrLen)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			fixed (byte* pAdr = adrBuffer)
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.SidebandReadCommandDataNByteAddressMode(m_Instance, bus, slv, pAdr, adrLen, pBuffer, dataLen);
			}
			GC.KeepAlive(this);
			return ret;
		}

		/// <summary>
		/// buffer holds the IBI data the board returned (up to 256 bytes), empty when it returned none.
		/// </summary>
		public unsafe int SidebandGetIbiData(int bus, out byte slv, out byte[] buffer)
		{
			byte nSlv = 0;
			int len = 0;
			byte[] data = new byte[256];
			int ret;
			fixed (byte* pData = data)
			{
				ret = NativeMethods.SidebandGetIbiData(m_Instance, bus, &nSlv, pData, data.Length, &len);
			}
			GC.KeepAlive(this);
			Array.Resize(ref data, len);
			slv = nSlv;
			buffer = data;
			return ret;
		}
	}
}
