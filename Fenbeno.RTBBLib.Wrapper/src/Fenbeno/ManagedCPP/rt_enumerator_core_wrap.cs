using System;
using System.Runtime.InteropServices;

namespace Fenbeno.ManagedCPP
{
	public partial class BridgeEnumeratorHandle
	{
		~BridgeEnumeratorHandle()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases the native enumerator. Enumerator overrides it; Dispose and the finalizer
		/// call it.
		/// </summary>
		protected virtual void Finialize()
		{
		}
	}

	public partial class IsoEnumeratorHandle
	{
		~IsoEnumeratorHandle()
		{
			Dispose(false);
		}

		protected virtual void Finialize()
		{
		}
	}
}

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Enumerator
	{
		/// <summary>
		/// Snapshot of the bridge boards attached now.
		/// </summary>
		public unsafe Enumerator() : base(NativeMethods.RTBBCreateEnumerator())
		{
		}

		/// <summary>
		/// Frees the snapshot, and with it the strings of every info GetBridgeInfo returned.
		/// </summary>
		protected override unsafe void Finialize()
		{
			if (m_Instance != null)
			{
				NativeMethods.RTBBDeleteEnumerator(m_Instance);
				m_Instance = null;
			}
			GC.KeepAlive(this);
		}
	}

	public partial class IsoEnumerator
	{
		/// <summary>
		/// Snapshot of the isolated boards attached now whose board name is one of the first count
		/// names.
		/// </summary>
		public unsafe IsoEnumerator(ref string[] boardNames, int count) : base(CreateNative(boardNames, count))
		{
			isIsolatedEnum = true;
		}

		private static unsafe IsoboardEnumerator* CreateNative(string[] boardNames, int count)
		{
			IntPtr[] names = new IntPtr[count];
			try
			{
				for (int i = 0; i < count; i++)
					names[i] = Marshal.StringToHGlobalAnsi(boardNames[i]);
				fixed (IntPtr* pNames = names)
				{
					return NativeMethods.RTIsoBoard_CreateEnumerator((sbyte**)pNames, count);
				}
			}
			finally
			{
				foreach (IntPtr name in names)
					Marshal.FreeHGlobal(name);
			}
		}

		protected override unsafe void Finialize()
		{
			if (m_Instance != null)
			{
				NativeMethods.RTIsoBoard_DeleteEnumerator(m_Instance);
				m_Instance = null;
			}
			GC.KeepAlive(this);
		}
	}
}
