/*
 * Wraps a native isolated board pointer in a disposable object and exposes its device details.
 * IsoBoardHandle routes Dispose to Finialize. Isoboard overrides it to disconnect the board and
 * free the native info record. GetIsoBoardInfo copies that record field by field into the managed
 * IsoboardInfo struct.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Fenbeno.ManagedCPP
{
	/// <summary>
	/// Class to wrap a native isolated board object.
	/// This wrapper class assumes that the native object needs to be deleted explicitly.
	/// </summary>
	public partial class IsoBoardHandle : IDisposable
	{
		protected unsafe IRTIsoBoard* m_Instance;

		public unsafe IsoBoardHandle(IRTIsoBoard* instance)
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
	public partial class Isoboard : Fenbeno.ManagedCPP.IsoBoardHandle
	{
		protected unsafe ISOBOARDINFO* m_pIsoBoardInfo;
		protected IsoboardInfo m_isoBoardInfo;

		protected override unsafe void Finialize()
		{
			// The board is disconnected before its info record is freed. Each pointer is nulled
			// afterwards, so repeated calls skip it.
			if (m_Instance != null)
			{
				NativeMethods.DisconnectIso(m_Instance);
				m_Instance = null;
			}
			if (m_pIsoBoardInfo != null)
			{
				// Strings are freed through the record before the record itself, because deleting
				// the record would lose these pointers.
				NativeMethods.delete(m_pIsoBoardInfo->sVendorName, 1u);
				m_pIsoBoardInfo->sVendorName = null;
				NativeMethods.delete(m_pIsoBoardInfo->sNameOfIC, 1u);
				m_pIsoBoardInfo->sNameOfIC = null;
				NativeMethods.delete(m_pIsoBoardInfo->sLibName, 1u);
				m_pIsoBoardInfo->sLibName = null;
				NativeMethods.delete(m_pIsoBoardInfo->sLibPath, 1u);
				m_pIsoBoardInfo->sLibPath = null;
				NativeMethods.delete(m_pIsoBoardInfo->sDevicePath, 1u);
				m_pIsoBoardInfo->sDevicePath = null;
				NativeMethods.delete(m_pIsoBoardInfo->sDeviceName, 1u);
				m_pIsoBoardInfo->sDeviceName = null;
				NativeMethods.delete(m_pIsoBoardInfo->sFWName, 1u);
				m_pIsoBoardInfo->sFWName = null;

				NativeMethods.delete(m_pIsoBoardInfo, 48u);
				m_pIsoBoardInfo = null;
			}
			// Keeps this object reachable until the native cleanup calls have returned.
			GC.KeepAlive(this);
		}

		public unsafe void GetIsoBoardInfo(ref IsoboardInfo info)
		{
			// Reads through m_pIsoBoardInfo, so this works only before Finialize nulls that
			// pointer. The IntPtr fields receive native addresses, not copies of the text.
			info.VendorName = (IntPtr)m_pIsoBoardInfo->sVendorName;
			info.ControllerName = (IntPtr)m_pIsoBoardInfo->sNameOfIC;
			info.LibraryName = (IntPtr)m_pIsoBoardInfo->sLibName;
			info.LibraryPath = (IntPtr)m_pIsoBoardInfo->sLibPath;
			info.DevicePath = (IntPtr)m_pIsoBoardInfo->sDevicePath;
			info.BoardName = (IntPtr)m_pIsoBoardInfo->sDeviceName;
			info.FirmwareName = (IntPtr)m_pIsoBoardInfo->sFWName;
			info.FirmwareVersion = m_pIsoBoardInfo->uiFWMainVer;
			info.IndexOfDevice = m_pIsoBoardInfo->IndexOfDevice;
			info.VID = m_pIsoBoardInfo->nVID;
			info.PID = m_pIsoBoardInfo->nPID;
			// The native serial field is cast to uint to match SerialNumber.
			info.SerialNumber = (uint)m_pIsoBoardInfo->uiDevSN;
			// Hands out the raw record pointer, which this object still owns and frees in
			// Finialize.
			info.OriginalInfo = m_pIsoBoardInfo;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
