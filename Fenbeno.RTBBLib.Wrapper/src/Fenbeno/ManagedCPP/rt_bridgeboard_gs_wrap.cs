using System;

namespace Fenbeno.RTBBLib.Wrapper
{
	/// <summary>
	/// GSOW and GSMW members. The getters return the value itself (clock, count, mask) when it is
	/// zero or more, and a negative error code otherwise. The clock setters return the clock the
	/// board applied, which follows from the request and the GSBaseClkMode passed in mode.
	/// </summary>
	public partial class Bridgeboard
	{
		public unsafe int GSOWSetBaseClk(int baseClk, int mode)
		{
			int nRes = NativeMethods.GSOWSetBaseClk(m_Instance, baseClk, mode);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GSOWGetBaseClk()
		{
			int nRes = NativeMethods.GSOWGetBaseClk(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GSOWGetDataMaxCount()
		{
			int nRes = NativeMethods.GSOWGetDataMaxCount(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// length goes to the board as given; only a length beyond the array is refused here, so
		/// the board never reads past the pinned data.
		/// </summary>
		public unsafe int GSOWSendData(ushort[] data, int length, bool isCheckAck)
		{
			if (data != null && length > data.Length)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			int nRes;
			fixed (ushort* pData = data)
			{
				nRes = NativeMethods.GSOWSendData(m_Instance, pData, length, isCheckAck);
			}
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GSMWGetPinCount()
		{
			int nRes = NativeMethods.GSMWGetPinCount(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GSMWGetAllPinMask()
		{
			int nRes = NativeMethods.GSMWGetAllPinMask(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GSMWSetBaseClk(int baseClk, int mode)
		{
			int nRes = NativeMethods.GSMWSetBaseClk(m_Instance, baseClk, mode);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GSMWGetBaseClk()
		{
			int nRes = NativeMethods.GSMWGetBaseClk(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GSMWGetDataMaxCount()
		{
			int nRes = NativeMethods.GSMWGetDataMaxCount(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// A pin mask with a pin the board does not have gives RT_BB_GSMW_PIN_MASK_ERROR.
		/// </summary>
		public unsafe int GSMWSendData(ushort[] data, ushort pinMask, int length, bool isCheckAck)
		{
			if (data != null && length > data.Length)
				return (int)RT_ERROR_CODE._RT_BB_BAD_PARAMETER;
			int nRes;
			fixed (ushort* pData = data)
			{
				nRes = NativeMethods.GSMWSendData(m_Instance, pData, pinMask, length, isCheckAck);
			}
			GC.KeepAlive(this);
			return nRes;
		}
	}
}
