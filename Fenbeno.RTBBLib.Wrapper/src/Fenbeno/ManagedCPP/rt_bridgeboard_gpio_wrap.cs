using System;
using System.Runtime.InteropServices;

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		/// <summary>
		/// Returns the pin count, or a negative error.
		/// </summary>
		public unsafe int GPIOGetPinCount()
		{
			int nRes = NativeMethods.GPIOGetPinCount(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// Returns the port count, or a negative error.
		/// </summary>
		public unsafe int GPIOGetPortCount()
		{
			int nRes = NativeMethods.GPIOGetPortCount(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GPIOSingleRead(int pin, out bool value)
		{
			int nValue = 0;
			int nRes = NativeMethods.GPIOSingleRead(m_Instance, pin, &nValue);
			GC.KeepAlive(this);
			value = nValue != 0;
			return nRes;
		}

		public unsafe int GPIOSingleWrite(int pin, bool value)
		{
			int nRes = NativeMethods.GPIOSingleWrite(m_Instance, pin, value ? 1 : 0);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GPIOSingleGetOutput(int pin, out bool isOutput)
		{
			int nOutput = 0;
			int nRes = NativeMethods.GPIOSingleGetOutput(m_Instance, pin, &nOutput);
			GC.KeepAlive(this);
			isOutput = nOutput != 0;
			return nRes;
		}

		public unsafe int GPIOSingleSetOutput(int pin, bool isOutput)
		{
			int nRes = NativeMethods.GPIOSingleSetOutput(m_Instance, pin, isOutput ? 1 : 0);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GPIOGetOpenDrain(int pin, out bool openDrain)
		{
			int nOpenDrain = 0;
			int nRes = NativeMethods.GPIOGetOpenDrain(m_Instance, pin, &nOpenDrain);
			GC.KeepAlive(this);
			openDrain = nOpenDrain != 0;
			return nRes;
		}

		public unsafe int GPIOSetOpenDrain(int pin, bool openDrain)
		{
			int nRes = NativeMethods.GPIOSetOpenDrain(m_Instance, pin, openDrain ? 1 : 0);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// An empty name is returned when the call fails.
		/// </summary>
		public unsafe int GPIOGetPinNameAndSel(int pin, out int selection, out string name)
		{
			sbyte* sName = stackalloc sbyte[64];
			sName[0] = 0;
			int nSel = 0;
			int nRes = NativeMethods.GPIOGetPinNameAndSel(m_Instance, pin, &nSel, sName, 64);
			GC.KeepAlive(this);
			selection = nSel;
			name = Marshal.PtrToStringAnsi((IntPtr)sName);
			return nRes;
		}

		public unsafe int GPIOGetPinSel(int pin, out int selection)
		{
			int nSel = 0;
			int nRes = NativeMethods.GPIOGetPinSel(m_Instance, pin, &nSel);
			GC.KeepAlive(this);
			selection = nSel;
			return nRes;
		}

		public unsafe int GPIOSetPinSel(int pin, int selection)
		{
			int nRes = NativeMethods.GPIOSetPinSel(m_Instance, pin, selection);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GPIOGetPinMode(int pin, out int mode)
		{
			int nMode = 0;
			int nRes = NativeMethods.GPIOGetPinMode(m_Instance, pin, &nMode);
			GC.KeepAlive(this);
			mode = nMode;
			return nRes;
		}

		public unsafe int GPIOSetPinMode(int pin, int mode)
		{
			int nRes = NativeMethods.GPIOSetPinMode(m_Instance, pin, mode);
			GC.KeepAlive(this);
			return nRes;
		}

		/// <summary>
		/// The board fills up to 32 names of 32 bytes each. modeNames is replaced only on success.
		/// </summary>
		public unsafe int GPIOGetModeNames(int pin, ref string[] modeNames)
		{
			sbyte* sNames = stackalloc sbyte[32 * 32];
			int nCount = 0;
			int nRes = NativeMethods.GPIOGetModeNames(m_Instance, pin, sNames, 32, 32, &nCount);
			GC.KeepAlive(this);
			if (nRes >= 0)
				modeNames = NamesOf(sNames, nCount);
			return nRes;
		}

		/// <summary>
		/// Same layout and rule as GPIOGetModeNames.
		/// </summary>
		public unsafe int GPIOGetSelNames(int pin, ref string[] selectionNames)
		{
			sbyte* sNames = stackalloc sbyte[32 * 32];
			int nCount = 0;
			int nRes = NativeMethods.GPIOGetSelNames(m_Instance, pin, sNames, 32, 32, &nCount);
			GC.KeepAlive(this);
			if (nRes >= 0)
				selectionNames = NamesOf(sNames, nCount);
			return nRes;
		}

		private static unsafe string[] NamesOf(sbyte* sNames, int nCount)
		{
			string[] names = new string[nCount];
			for (int i = 0; i < nCount; i++)
				names[i] = Marshal.PtrToStringAnsi((IntPtr)(sNames + i * 32));
			return names;
		}

		/// <summary>
		/// value is a bit mask of the port's pin levels.
		/// </summary>
		public unsafe int GPIOPortRead(int port, out int value)
		{
			int nValue = 0;
			int nRes = NativeMethods.GPIOPortRead(m_Instance, port, &nValue);
			GC.KeepAlive(this);
			value = nValue;
			return nRes;
		}

		public unsafe int GPIOPortWrite(int port, int value)
		{
			int nRes = NativeMethods.GPIOPortWrite(m_Instance, port, value);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int GPIOPortGetOutput(int port, out int dirMask)
		{
			int nDir = 0;
			int nRes = NativeMethods.GPIOPortGetOutput(m_Instance, port, &nDir);
			GC.KeepAlive(this);
			dirMask = nDir;
			return nRes;
		}

		public unsafe int GPIOPortSetOutput(int port, int dirMask)
		{
			int nRes = NativeMethods.GPIOPortSetOutput(m_Instance, port, dirMask);
			GC.KeepAlive(this);
			return nRes;
		}
	}
}
