/*
 * Wraps a native bridge board pointer in a disposable managed object and frees its native memory
 * on Dispose. BridgeBoardHandle holds the pointer and routes Dispose to Finialize. Bridgeboard
 * overrides Finialize to disconnect the board and release each buffer it owns, nulling each
 * pointer as it goes. Bridgeboard also declares the value structs used to exchange PMBus, SPMI and
 * I3C data with the native side.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Fenbeno.ManagedCPP
{
	/// <summary>
	/// Class to wrap a native bridge board object.
	/// This wrapper class assumes that the native object needs to be deleted explicitly.
	/// </summary>
	public partial class BridgeBoardHandle : IDisposable
	{
		/// <summary>
		/// Native board pointer; Bridgeboard sets it to null after disconnecting, which marks the
		/// board as released.
		/// </summary>
		protected unsafe IRTBridgeBoard* m_Instance;

		public unsafe BridgeBoardHandle(IRTBridgeBoard* instance)
		{
			m_Instance = instance;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			// Cleanup runs whether disposing is true or false.
			Finialize();
		}

		public void Dispose()
		{
			Dispose(true);
			// Native memory has already been released by this point, so the finalizer pass is
			// skipped.
			GC.SuppressFinalize(this);
		}
	}
}

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Bridgeboard : Fenbeno.ManagedCPP.BridgeBoardHandle
	{
		protected object m_mLock;
		protected unsafe __I2CTRANSACTION* m_pI2CTrans;
		protected unsafe __I2CAbnormalHoldParam* m_pHoldParam;
		protected int m_nGPIOType;
		protected uint m_nFirmwareVer;

		// RTBBLib Pointer
		protected unsafe BRIDGEDEVICEINFO* m_pBoardInfo;

		// Pointer and Reference
		protected unsafe BridgeboardInfo* wrapperBoardInfo;

		protected bool isIsoBoard;

		/// <summary>
		/// Each block frees one native allocation and then nulls its pointer, so a second call
		/// skips work that is already done.
		/// </summary>
		protected override unsafe void Finialize()
		{
			if (m_Instance != null)
			{
				NativeMethods.DisconnectBridge(m_Instance);
				m_Instance = null;
			}
			if (m_pI2CTrans != null)
			{
				NativeMethods.delete(m_pI2CTrans, 264u);
				m_pI2CTrans = null;
			}
			if (m_pHoldParam != null)
			{
				NativeMethods.delete(m_pHoldParam, 32u);
				m_pHoldParam = null;
			}
			if (m_pBoardInfo != null)
			{
				// The strings are reached through the info struct, so they are freed before the
				// struct itself; freeing the struct first would lose these pointers.
				NativeMethods.delete(m_pBoardInfo->sDevicePath, 1u);
				m_pBoardInfo->sDevicePath = null;
				NativeMethods.delete(m_pBoardInfo->sVendorName, 1u);
				m_pBoardInfo->sVendorName = null;
				NativeMethods.delete(m_pBoardInfo->sLibPath, 1u);
				m_pBoardInfo->sLibPath = null;
				NativeMethods.delete(m_pBoardInfo->sLibName, 1u);
				m_pBoardInfo->sLibName = null;
				NativeMethods.delete(m_pBoardInfo->sNameOfIC, 1u);
				m_pBoardInfo->sNameOfIC = null;
				NativeMethods.delete(m_pBoardInfo->sFWInfo, 1u);
				m_pBoardInfo->sFWInfo = null;
				NativeMethods.delete(m_pBoardInfo->sDeviceName, 1u);
				m_pBoardInfo->sDeviceName = null;
				NativeMethods.delete(m_pBoardInfo, 88u);
				m_pBoardInfo = null;
			}
			// FinializeCore runs only after the buffers above are freed.
			FinializeCore();
			// Keeps this object reachable until the native calls above return, so the garbage
			// collector cannot finalize it in the middle of cleanup.
			GC.KeepAlive(this);
		}

		public unsafe void GetBridgeInfo(ref BridgeboardInfo info)
		{
			// Copies the whole struct. Its IntPtr fields are copied as addresses, so they still
			// refer to the same native text.
			info = *wrapperBoardInfo;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public struct PMBusGrpCmdItem
		{
			public byte dev_adr;
			public byte command;
			/// <summary>
			/// Marshalled inline as a fixed block of 256 bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			public byte[] data;
			public byte len;
		}

		public struct SBatchInfo
		{
			public uint pc;
			public sbyte err;
			public uint total_cmd_len;
		}

		public struct SI3CFreqSetting
		{
			public uint i2cBaud;
			public uint i3cPushPullBaud;
			public uint i3cOpenDrainBaud;
		}

		public struct SI3CIbiRuleSetting
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
			public byte[] address;
			public byte ibiHasPayload;
		}

		public struct SSpmiTransaction
		{
			public byte nSlaveAddr;
			public byte nAddrSize;
			public ushort nDataLength;
			public ushort nAddr;
			/// <summary>
			/// Marshalled inline as a fixed block of 16 bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] data;
		}

		public struct SSpmiTransactionPack
		{
			public int rw;
			/// <summary>
			/// Nested by value, so the transaction sits inline between rw and rc.
			/// </summary>
			public Bridgeboard.SSpmiTransaction sTrans;
			public int rc;
		}

		public struct SSpmiIRQSlot
		{
			public byte nSlaveId;
			public byte nAddr;
			public byte nData;
		}

		public struct SI3CTransferItem
		{
			public bool isRead;
			public byte slv;
			public byte[] data;
		}
	}
}
