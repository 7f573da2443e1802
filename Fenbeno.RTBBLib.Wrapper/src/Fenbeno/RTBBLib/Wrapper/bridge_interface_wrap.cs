/*
 * Declares byte-packed structs through which native calls return bridge board and isolated board
 * details. Text fields stay as native addresses rather than managed strings.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenbeno.RTBBLib.Wrapper
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct BridgeboardInfo
	{
		public IntPtr	VendorName;
		public IntPtr	ControllerName;
		public IntPtr	LibraryName;
		public IntPtr	LibraryPath;
		public IntPtr	FirmwareInfo;
		public IntPtr	DevicePath;
		public IntPtr	BoardName;
		public int		IndexOfDevice;
		public int		VID;
		public int		PID;
		public int		Capability;
		public int		GPIOBitsType;
		public int		GPIOPinCount;
		public int		I2CCount;
		public int		SPICount;
		public int		UARTCount;
		public int		PWMCount;
		public int		GSOWCount;
		public int		GSMWCount;
		/// <summary>
		/// Raw native record that Enumerator.ConnectTo passes to the Bridgeboard constructor.
		/// </summary>
		public BRIDGEDEVICEINFO*	OriginalInfo;
		public uint	SerialNumber;
	};

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct IsoboardInfo
	{
		public IntPtr	VendorName;
		public IntPtr	ControllerName;
		public IntPtr	LibraryName;
		public IntPtr	LibraryPath;
		public IntPtr	DevicePath;
		public IntPtr	BoardName;
		public IntPtr	FirmwareName;
		public int		FirmwareVersion;
		public int		IndexOfDevice;
		public int		VID;
		public int		PID;
		public uint	SerialNumber;
		/// <summary>
		/// Set by Isoboard.GetIsoBoardInfo to the record that the Isoboard frees when it is
		/// disposed.
		/// </summary>
		public ISOBOARDINFO*	OriginalInfo;
	};
}
