/*
 * Wraps native enumerators of bridge boards and of isolated boards in disposable objects, and
 * opens boards from them. Each handle keeps a native pointer and routes Dispose to Finialize.
 * Enumerator and IsoEnumerator query counts and per-index info through NativeMethods. They then
 * create Bridgeboard or Isoboard objects that carry the enumerator's Version.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Fenbeno.ManagedCPP
{
	/// <summary>
	/// Class to wrap a native bridge board enumerator.
	/// This wrapper class assumes that the native object needs to be deleted explicitly.
	/// </summary>
	public partial class BridgeEnumeratorHandle : IDisposable
	{
		protected unsafe Fenbeno.RTBBLib.Wrapper.BridgeboardEnumerator* m_Instance;

		public unsafe BridgeEnumeratorHandle(Fenbeno.RTBBLib.Wrapper.BridgeboardEnumerator* instance)
		{
			m_Instance = instance;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			Finialize();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Class to wrap a native isolated board enumerator.
	/// This wrapper class assumes that the native object needs to be deleted explicitly.
	/// </summary>
	public partial class IsoEnumeratorHandle : IDisposable
	{
		protected unsafe Fenbeno.RTBBLib.Wrapper.IsoboardEnumerator* m_Instance;

		public unsafe IsoEnumeratorHandle(Fenbeno.RTBBLib.Wrapper.IsoboardEnumerator* instance)
		{
			m_Instance = instance;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			Finialize();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Enumerator : Fenbeno.ManagedCPP.BridgeEnumeratorHandle
	{
		public unsafe int Count
		{
			get
			{
				int nRes = NativeMethods.RTBBGetDeviceCount(m_Instance);
				// Keeps the wrapper alive until the native call returns, so cleanup cannot free
				// m_Instance while the call still uses it.
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public unsafe bool GetBridgeInfo(int nIndex, ref BridgeboardInfo info)
		{
			// The native call fills info directly; callers check the returned flag before reading
			// info.
			bool boolRes = NativeMethods.RTBBGetDeviceInfo(m_Instance, nIndex, out info);
			GC.KeepAlive(this);
			return boolRes;
		}

		public unsafe Bridgeboard ConnectTo(int IndexOfDevice)
		{
			BridgeboardInfo boardInfo;
			// On success, the new board receives the native BRIDGEDEVICEINFO pointer from the
			// enumerated record. If the native call rejects the index, null is returned instead.
			if (NativeMethods.RTBBGetDeviceInfo(m_Instance, IndexOfDevice, out boardInfo))
			{
				Bridgeboard board;
				board = new Bridgeboard(m_Instance->Version, boardInfo.OriginalInfo);
				GC.KeepAlive(this);
				return board;
			}
			GC.KeepAlive(this);
			return null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}

	public partial class IsoEnumerator : Fenbeno.ManagedCPP.IsoEnumeratorHandle
	{
		protected bool isIsolatedEnum;

		public unsafe int Count
		{
			get
			{
				int nRes = NativeMethods.RTIsoBoard_GetCount(m_Instance);
				GC.KeepAlive(this);
				return nRes;
			}
		}

		public unsafe bool GetIsoBoardInfo(int nIndex, ref IsoboardInfo info)
		{
			bool boolRes = NativeMethods.RTIsoBoard_GetInfo(m_Instance, nIndex, out info);
			GC.KeepAlive(this);
			return boolRes;
		}

		public unsafe Bridgeboard ConnectToIsoAsBridge(int nIndex)
		{
			// Passes the index on as given, with no RTIsoBoard_GetInfo lookup like the one
			// ConnectTo makes.
			return (new Bridgeboard(m_Instance->Version, nIndex));
		}

		public unsafe Isoboard ConnectToIso(int nIndex)
		{
			// Handles the index the same way as ConnectToIsoAsBridge, but builds an Isoboard.
			return (new Isoboard(m_Instance->Version, nIndex));
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
