using System;

namespace Fenbeno.ManagedCPP
{
	public partial class IsoBoardHandle
	{
		~IsoBoardHandle()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases the native objects. Isoboard overrides it; Dispose and the finalizer call it.
		/// </summary>
		protected virtual void Finialize()
		{
		}
	}
}

namespace Fenbeno.RTBBLib.Wrapper
{
	public partial class Isoboard
	{
		private const int ReadMaxSize = 4032;

		/// <summary>
		/// Connects entry index of the isolated-board enumerator; the core library fills
		/// m_pIsoBoardInfo, which stays zero when the board cannot be connected.
		/// </summary>
		public unsafe Isoboard(int version, int index) : base(null)
		{
			m_pIsoBoardInfo = (ISOBOARDINFO*)NativeMethods.@new((uint)sizeof(ISOBOARDINFO));
			m_Instance = NativeMethods.RTIsoBoard_Connect(version, index, m_pIsoBoardInfo);
		}

		/// <summary>
		/// True while the board answers; never fails.
		/// </summary>
		public unsafe bool Ping()
		{
			bool boolRes = NativeMethods.RTIsoBoard_Ping(m_Instance);
			GC.KeepAlive(this);
			return boolRes;
		}

		/// <summary>
		/// Sends cmd and write; on success cmd and read hold the board's answer (read is created
		/// here, at most 4032 bytes). On failure both are left as they were.
		/// </summary>
		public unsafe int Transact(ref int cmd, byte[] write, ref byte[] read)
		{
			byte[] buffer = new byte[ReadMaxSize];
			int nCmd = cmd;
			int nLen = buffer.Length;
			int nRes;
			fixed (byte* pWrite = write, pRead = buffer)
			{
				nRes = NativeMethods.RTIsoBoard_Transact(m_Instance, &nCmd, pWrite, write == null ? 0 : write.Length, pRead, &nLen);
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
