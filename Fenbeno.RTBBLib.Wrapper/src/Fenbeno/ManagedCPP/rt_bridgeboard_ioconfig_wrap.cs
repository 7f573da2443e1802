using System;

namespace Fenbeno.RTBBLib.Wrapper
{
	/// <summary>
	/// I/O voltage members. type is one RT_IOCONFIG_TYPE bit; voltages are in millivolts.
	/// </summary>
	public partial class Bridgeboard
	{
		/// <summary>
		/// The board fills a buffer of up to 32 levels; voltages gets exactly the levels it
		/// reports, and is empty when the call fails.
		/// </summary>
		public unsafe int IOConfigGetIOVoltageList(int type, int ioPort, out int[] voltages)
		{
			int* pList = stackalloc int[32];
			int nCount = 32;
			int nRes = NativeMethods.IOConfigGetIOVoltageList(m_Instance, type, ioPort, pList, &nCount);
			GC.KeepAlive(this);
			voltages = new int[nRes == 0 ? nCount : 0];
			for (int i = 0; i < voltages.Length; i++)
				voltages[i] = pList[i];
			return nRes;
		}

		public unsafe int IOConfigGetIOVoltage(int type, int ioPort, out int voltage)
		{
			int nVoltage = 0;
			int nRes = NativeMethods.IOConfigGetIOVoltage(m_Instance, type, ioPort, &nVoltage);
			GC.KeepAlive(this);
			voltage = nVoltage;
			return nRes;
		}

		public unsafe int IOConfigSetIOVoltage(int type, int ioPort, int mv)
		{
			int nRes = NativeMethods.IOConfigSetIOVoltage(m_Instance, type, ioPort, mv);
			GC.KeepAlive(this);
			return nRes;
		}
	}
}
