// Stand-in for the native RTBridgeBoard core library's types (rtbridgeboard.h and friends).
// The real library is a native DLL that drives Fenbeno bridge boards over USB; this file and the
// others in stubs/RTBBNative give the wrapper the same types, backed by simulated boards that are
// read from a plain-text boards file (see SimBoard.cs).
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Native handle of a connected bridge board. Id names the SimBoard that backs it.
/// </summary>
public struct IRTBridgeBoard
{
	public int Id;
}

/// <summary>
/// Native handle of a connected isolated board.
/// </summary>
public struct IRTIsoBoard
{
	public int Id;
}

/// <summary>
/// Native device info of a bridge board; the strings are ANSI and owned by whoever allocated the
/// block (freed one by one with NativeMethods.delete).
/// </summary>
public unsafe struct BRIDGEDEVICEINFO
{
	public sbyte* sVendorName;
	public sbyte* sNameOfIC;
	public sbyte* sLibName;
	public sbyte* sLibPath;
	public sbyte* sFWInfo;
	public sbyte* sDevicePath;
	public sbyte* sDeviceName;
	public int IndexOfDevice;
	public int nVID;
	public int nPID;
	public int nCapability;
	public int nGPIOBitsType;
	public int nGPIOPinCount;
	public int nI2CCount;
	public int nSPICount;
	public int nUARTCount;
	public int nPWMCount;
	public int nGSOWCount;
	public int nGSMWCount;
	public uint uiDevSN;
}

/// <summary>
/// Native device info of an isolated board.
/// </summary>
public unsafe struct ISOBOARDINFO
{
	public sbyte* sVendorName;
	public sbyte* sNameOfIC;
	public sbyte* sLibName;
	public sbyte* sLibPath;
	public sbyte* sDevicePath;
	public sbyte* sDeviceName;
	public sbyte* sFWName;
	public int uiFWMainVer;
	public int IndexOfDevice;
	public int nVID;
	public int nPID;
	public int uiDevSN;
}

/// <summary>
/// Scratch block of one I2C transaction, kept by each connected board.
/// </summary>
public unsafe struct __I2CTRANSACTION
{
	public int nSlaveAddr;
	public int nCmd;
	public int nCmdLen;
	public int nDataLen;
	public fixed byte Data[248];
}

/// <summary>
/// Hold settings of one abnormal (fault-injection) I2C transfer.
/// </summary>
public struct __I2CAbnormalHoldParam
{
	public uint nHoldStartBit;
	public uint nHoldTime;
	public int bHoldEnableSDA;
	public int bHoldEnableSCL;
	public int nHoldDirectionSDA;
	public int nHoldDirectionSCL;
	public int reserved0;
	public int reserved1;
}

/// <summary>
/// One entry of the API list; the list ends with an entry whose name is null.
/// </summary>
public unsafe struct rtbb_api_info_t
{
	public sbyte* name;
	public int ver;
	public int APILevel;
}

/// <summary>
/// Native argument block of a sideband CCC: two control bytes, the address offset, the length and
/// 16 data bytes (the layout SidebandCCCArg.UnmanagedPtr2ManagedStru reads).
/// </summary>
public unsafe struct ccc_arg
{
	public byte devCtrlB0;
	public byte devCtrlB1;
	public byte devCtrl1AdrOfs;
	public byte devCtrl1DataLen;
	public fixed byte devCtrl1Data[16];
}

namespace Fenbeno.RTBBLib.Wrapper
{
	/// <summary>
	/// Native bridge board enumerator: a snapshot of the boards file taken when it was created.
	/// </summary>
	public struct BridgeboardEnumerator
	{
		public int Version;
		public int Id;
	}

	/// <summary>
	/// Native isolated board enumerator: the isolated boards whose names were asked for.
	/// </summary>
	public struct IsoboardEnumerator
	{
		public int Version;
		public int Id;
	}
}
