using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Fenbeno.ManagedCPP
{
	public partial class BridgeBoardHandle
	{
		~BridgeBoardHandle()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases the native objects. The board class overrides it; Dispose and the finalizer
		/// call it.
		/// </summary>
		protected virtual void Finialize()
		{
		}
	}
}

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard
	{
		private const int CFWVendorSize = 64;
		private const int CFWReadMaxSize = 4032;

		/// <summary>
		/// Boards by the cookie the detach callback carries, held weakly so the registration does
		/// not keep a board alive; Finialize removes the entry.
		/// </summary>
		private static readonly Dictionary<IntPtr, WeakReference<Bridgeboard>> s_Boards = new Dictionary<IntPtr, WeakReference<Bridgeboard>>();
		private static long s_NextCookie;
		private static readonly RTBB_DETACH_CALLBACK s_DetachCallback = OnDetach;
		private IntPtr m_Cookie;

		/// <summary>
		/// Raised when the board leaves, on the core library's watcher thread.
		/// </summary>
		public event Action Detached;

		/// <summary>
		/// Keeps its own copy of the info and its strings (info may belong to an enumerator that is
		/// freed before this board), then connects the board with that device path.
		/// </summary>
		public unsafe Bridgeboard(int version, BRIDGEDEVICEINFO* info) : base(null)
		{
			m_pBoardInfo = (BRIDGEDEVICEINFO*)NativeMethods.@new((uint)sizeof(BRIDGEDEVICEINFO));
			*m_pBoardInfo = *info;
			m_pBoardInfo->sDevicePath = NativeMethods.strdup(info->sDevicePath);
			m_pBoardInfo->sVendorName = NativeMethods.strdup(info->sVendorName);
			m_pBoardInfo->sLibPath = NativeMethods.strdup(info->sLibPath);
			m_pBoardInfo->sLibName = NativeMethods.strdup(info->sLibName);
			m_pBoardInfo->sNameOfIC = NativeMethods.strdup(info->sNameOfIC);
			m_pBoardInfo->sFWInfo = NativeMethods.strdup(info->sFWInfo);
			m_pBoardInfo->sDeviceName = NativeMethods.strdup(info->sDeviceName);
			m_Instance = NativeMethods.RTBBConnect(version, m_pBoardInfo);
			InitBoard();
		}

		/// <summary>
		/// Connects entry isoIndex of the isolated-board enumerator as a bridge board; the core
		/// library fills the info.
		/// </summary>
		public unsafe Bridgeboard(int version, int isoIndex) : base(null)
		{
			isIsoBoard = true;
			m_pBoardInfo = (BRIDGEDEVICEINFO*)NativeMethods.@new((uint)sizeof(BRIDGEDEVICEINFO));
			m_Instance = NativeMethods.RTIsoBoard_ConnectAsBridge(version, isoIndex, m_pBoardInfo);
			InitBoard();
		}

		/// <summary>
		/// Allocates the transaction buffers and the info GetBridgeInfo returns (its strings are
		/// those of m_pBoardInfo), and registers for the detach notification.
		/// </summary>
		private unsafe void InitBoard()
		{
			m_mLock = new object();
			m_pI2CTrans = (__I2CTRANSACTION*)NativeMethods.@new((uint)sizeof(__I2CTRANSACTION));
			m_pHoldParam = (__I2CAbnormalHoldParam*)NativeMethods.@new((uint)sizeof(__I2CAbnormalHoldParam));
			m_nGPIOType = m_pBoardInfo->nGPIOBitsType;

			wrapperBoardInfo = (BridgeboardInfo*)NativeMethods.@new((uint)sizeof(BridgeboardInfo));
			*wrapperBoardInfo = NativeMethods.RTBBInfoOf(m_pBoardInfo);

			m_Cookie = (IntPtr)Interlocked.Increment(ref s_NextCookie);
			lock (s_Boards)
				s_Boards[m_Cookie] = new WeakReference<Bridgeboard>(this);
			NativeMethods.RTBBSetDetachCallback(m_Instance, s_DetachCallback, m_Cookie);
			GC.KeepAlive(this);
		}

		private static void OnDetach(IntPtr context)
		{
			Bridgeboard board = null;
			lock (s_Boards)
				if (s_Boards.TryGetValue(context, out WeakReference<Bridgeboard> weak))
					weak.TryGetTarget(out board);
			board?.Detached?.Invoke();
		}

		/// <summary>
		/// Called by Finialize after the board is disconnected: frees the info GetBridgeInfo
		/// returns and the board's detach registration.
		/// </summary>
		private unsafe void FinializeCore()
		{
			NativeMethods.delete(wrapperBoardInfo, (uint)sizeof(BridgeboardInfo));
			wrapperBoardInfo = null;
			lock (s_Boards)
				s_Boards.Remove(m_Cookie);
		}

		public unsafe bool IsConnected()
		{
			bool boolRes = NativeMethods.RTBBIsConnected(m_Instance);
			GC.KeepAlive(this);
			return boolRes;
		}

		public unsafe bool Reconnect()
		{
			bool boolRes = NativeMethods.RTBBReconnect(m_Instance);
			GC.KeepAlive(this);
			return boolRes;
		}

		/// <summary>
		/// The count itself, or a negative error.
		/// </summary>
		public unsafe int SPMIGetBusCount()
		{
			int nRes = NativeMethods.SPMIGetBusCount(m_Instance);
			GC.KeepAlive(this);
			return nRes;
		}

		public unsafe int I3CGetBusCount(out int busCount)
		{
			int nCount = 0;
			int nRes = NativeMethods.I3CGetBusCount(m_Instance, &nCount);
			GC.KeepAlive(this);
			busCount = nCount;
			return nRes;
		}

		public unsafe int SMBusGetBusCount(out int busCount)
		{
			int nCount = 0;
			int nRes = NativeMethods.SMBusGetBusCount(m_Instance, &nCount);
			GC.KeepAlive(this);
			busCount = nCount;
			return nRes;
		}

		/// <summary>
		/// On failure vendor holds what the board call left in the buffer (empty when nothing).
		/// </summary>
		public unsafe int CFWGetFWVendor(out string vendor)
		{
			sbyte* buffer = stackalloc sbyte[CFWVendorSize];
			buffer[0] = 0;
			int nRes = NativeMethods.CFWGetFWVendor(m_Instance, buffer, CFWVendorSize);
			GC.KeepAlive(this);
			vendor = new string(buffer);
			return nRes;
		}

		public unsafe int CFWGetFWVersion(out int version)
		{
			int nVersion = 0;
			int nRes = NativeMethods.CFWGetFWVersion(m_Instance, &nVersion);
			GC.KeepAlive(this);
			version = nVersion;
			return nRes;
		}

		public unsafe int CFWCheckFWVendor(string vendor)
		{
			IntPtr pVendor = Marshal.StringToHGlobalAnsi(vendor);
			int nRes = NativeMethods.CFWCheckFWVendor(m_Instance, (sbyte*)pVendor);
			GC.KeepAlive(this);
			Marshal.FreeHGlobal(pVendor);
			return nRes;
		}

		/// <summary>
		/// Sends cmd and write; on success cmd and read hold the firmware's answer (at most
		/// 4032 bytes). On failure both are left as they were.
		/// </summary>
		public unsafe int CFWTransact(ref int cmd, byte[] write, ref byte[] read)
		{
			byte[] buffer = new byte[CFWReadMaxSize];
			int nCmd = cmd;
			int nLen = buffer.Length;
			int nRes;
			fixed (byte* pWrite = write, pRead = buffer)
			{
				nRes = NativeMethods.CFWTransact(m_Instance, &nCmd, pWrite, write == null ? 0 : write.Length, pRead, &nLen);
			}
			GC.KeepAlive(this);
			if (nRes >= 0)
			{
				cmd = nCmd;
				read = new byte[nLen];
				Array.Copy(buffer, read, nLen);
			}
			return nRes;
		}
	}
}
