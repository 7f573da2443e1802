using System;
using System.Runtime.InteropServices;

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		/// <summary>
		/// The board fills mode and the three baud rates in place; on failure they keep what they held.
		/// </summary>
		public unsafe int I3CGetFrequency(int bus, ref int mode, ref SI3CFreqSetting setting)
		{
			int ret;
			fixed (int* pMode = &mode)
			fixed (SI3CFreqSetting* pSetting = &setting)
			{
				ret = NativeMethods.I3CGetFrequency(m_Instance, bus, pMode, &pSetting->i2cBaud, &pSetting->i3cPushPullBaud, &pSetting->i3cOpenDrainBaud);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int I3CGetFrequency(int bus, ref SI3CFreqSetting setting)
		{
			int ret;
			fixed (SI3CFreqSetting* pSetting = &setting)
			{
				ret = NativeMethods.I3CGetFrequency(m_Instance, bus, null, &pSetting->i2cBaud, &pSetting->i3cPushPullBaud, &pSetting->i3cOpenDrainBaud);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int I3CSetFrequency(int bus, int mode, SI3CFreqSetting setting)
		{
			int ret = NativeMethods.I3CSetFrequency(m_Instance, bus, &mode, setting.i2cBaud, setting.i3cPushPullBaud, setting.i3cOpenDrainBaud);
			GC.KeepAlive(this);
			return ret;
		}

		/// <summary>
		/// Sets the baud rates only; the board keeps its mode.
		/// </summary>
		public unsafe int I3CSetFrequency(int bus, SI3CFreqSetting setting)
		{
			int ret = NativeMethods.I3CSetFrequency(m_Instance, bus, null, setting.i2cBaud, setting.i3cPushPullBaud, setting.i3cOpenDrainBaud);
			GC.KeepAlive(this);
			return ret;
		}

		/// <summary>
		/// rule.address is replaced by a new array of the 5 address slots.
		/// </summary>
		public unsafe int I3CGetIbiRule(int bus, ref SI3CIbiRuleSetting rule, ref byte addressMask)
		{
			int ret;
			byte[] address = new byte[5];
			fixed (byte* pAddress = address)
			fixed (byte* pHasPayload = &rule.ibiHasPayload)
			fixed (byte* pMask = &addressMask)
			{
				ret = NativeMethods.I3CGetIbiRule(m_Instance, bus, pAddress, pHasPayload, pMask);
			}
			GC.KeepAlive(this);
			rule.address = address;
			return ret;
		}

		/// <summary>
		/// Sends the first 5 entries of rule.address; missing ones go out as 0.
		/// </summary>
		public unsafe int I3CSetIbiRule(int bus, SI3CIbiRuleSetting rule)
		{
			byte* address = stackalloc byte[5];
			for (int i = 0; rule.address != null && i < rule.address.Length && i < 5; i++)
			{
				address[i] = rule.address[i];
			}
			int ret = NativeMethods.I3CSetIbiRule(m_Instance, bus, address, rule.ibiHasPayload);
			GC.KeepAlive(this);
			return ret;
		}

		/// <summary>
		/// Each item's data stays pinned for the call, so a read item receives its bytes in place in
		/// items[i].data, which the caller sized.
		/// </summary>
		public unsafe int I3CTransfer(int bus, SI3CTransferItem[] items)
		{
			int count = items == null ? 0 : items.Length;
			int ret;
			i3c_transfer_item* nItems = stackalloc i3c_transfer_item[count];
			GCHandle[] pins = new GCHandle[count];
			try
			{
				for (int i = 0; i < count; i++)
				{
					pins[i] = GCHandle.Alloc(items[i].data, GCHandleType.Pinned);
					nItems[i].isRead = items[i].isRead ? 1 : 0;
					nItems[i].slv = items[i].slv;
					nItems[i].len = items[i].data == null ? 0 : items[i].data.Length;
					nItems[i].data = (byte*)pins[i].AddrOfPinnedObject();
				}
				ret = NativeMethods.I3CTransfer(m_Instance, bus, nItems, count);
				GC.KeepAlive(this);
			}
			finally
			{
				for (int i = 0; i < count; i++)
				{
					if (pins[i].IsAllocated)
						pins[i].Free();
				}
			}
			return ret;
		}

		public unsafe int I3CLegacyI2CRegisterHLWrite(int bus, byte slv, uint cmd, byte cmdLen, byte[] buffer)
		{
			int ret;
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.I3CLegacyI2CRegisterHLWrite(m_Instance, bus, slv, cmd, cmdLen, pBuffer, buffer == null ? 0 : buffer.Length);
			}
			GC.KeepAlive(this);
			return ret;
		}

		public unsafe int I3CLegacyI2CRegisterHLRead(int bus, byte slv, uint cmd, byte cmdLen, int len, out byte[] buffer)
		{
			int ret;
			buffer = new byte[len > 0 ? len : 0];
			fixed (byte* pBuffer = buffer)
			{
				ret = NativeMethods.I3CLegacyI2CRegisterHLRead(m_Instance, bus, slv, cmd, cmdLen, pBuffer, len);
			}
			GC.KeepAlive(this);
			return ret;
		}
	}
}
