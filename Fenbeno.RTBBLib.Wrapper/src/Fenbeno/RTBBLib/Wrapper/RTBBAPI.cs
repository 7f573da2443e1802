/*
 * Static helpers that query the native board library for its versions, its error text and the list
 * of APIs it offers, converting native strings into managed ones.
 */
using System;
using System.Runtime.InteropServices;


namespace Fenbeno.RTBBLib.Wrapper
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct APIInfo
    {
        public string Name;
        public int Version;
        public int APILevel;
    };

	public class APIHelper : IDisposable
	// class helper is a wrapper to all api implementation
	{
		
		public APIHelper(){}

		public static int GetCoreLibVer()
		{
			return (int)NativeMethods.GetRTBridgeBoardCoreLibVersion();
		}
		
		public static unsafe string ConvertErrorMsg(int nErrCode)
		{
			// A null native string yields an empty string rather than null.
			sbyte* msg = NativeMethods.Result2String(nErrCode);
			if(msg != null)
				return Marshal.PtrToStringAnsi((IntPtr)msg);
			else
                return "";
		}
		
		public static unsafe int GetAPIList(out APIInfo[] list)
		{
			int i;
			rtbb_api_info_t* entry;
			int count = 0;
		
			// First pass counts entries up to the first one whose name is null. A null list leaves
			// count at 0, which yields an empty array.
			entry = NativeMethods.GetRTBBAPIList();
			if (entry != null)
				while (entry->name != null) {
					count++;
					entry++;
					if (entry == null)
						break;
				}
		
			rtbb_api_info_t* entries = NativeMethods.GetRTBBAPIList();
		
			// Second pass copies count entries, starting from a fresh pointer to the same list.
			// With three named entries before the terminator, list gets three items. The method
			// returns 0 on every path.
			list = new APIInfo[count];
			for (i = 0, entry = &entries[i]; i < count; i++)
			{
				list[i].APILevel = entry->APILevel;
				list[i].Name = Marshal.PtrToStringAnsi((IntPtr)entry->name);
				list[i].Version = entry->ver;
				entry++;
			}
			return 0;
		}

		public static int CheckBridgeboardUtilitiesVersion()
		{
			return (NativeMethods.CheckBridgeboardUtilitiesVersion());
		}

		public static int GetBridgebaordUtilitiesVersion()
		{
			return (NativeMethods.GetBridgeboardUtilitiesVersion());
		}

		/// <summary>
		/// The wrapper assembly's version, e.g. "1.0.0.0". Always returns 0.
		/// </summary>
		public static int GetWrapperVersion(out string version)
		{
			// Takes the version from this assembly's metadata, not from the native library.
			version = typeof(APIHelper).Assembly.GetName().Version.ToString();
			return 0;
		}
	
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	
	}	// Class	APIHelper
}
