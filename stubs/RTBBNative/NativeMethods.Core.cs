// Stand-in for the native RTBridgeBoard core library: enumerating bridge boards and isolated
// boards, connecting and disconnecting them, board info, detach notification, error texts,
// versions, the API list, bus counts, customized firmware (CFW) commands and isolated-board
// transactions. The boards come from the boards file (see SimBoard.cs), read afresh for each
// enumerator. Memory handed to the wrapper is allocated here with Marshal.AllocHGlobal and freed
// by NativeMethods.delete.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Fenbeno.RTBBLib.Wrapper;

/// <summary>
/// Called by the core library when a connected board leaves; context is the value given at
/// registration.
/// </summary>
public delegate void RTBB_DETACH_CALLBACK(IntPtr context);

public static unsafe partial class NativeMethods
{
	public const int RTBB_CORE_LIB_VERSION = 0x1000;
	public const int RTBB_UTILITIES_VERSION = 0x0100;
	public const int RTBB_UTILITIES_REQUIRED = 0x0100;
	public const int RTBB_CAP_CUSTOMIZED_COMMAND = 1 << 11;
	public const int CFW_CMD_GET_FW_INFO = 0x300;

	#region memory (operator new / delete, _strdup)
	/// <summary>
	/// Zeroed block of size bytes.
	/// </summary>
	public static void* @new(uint size)
	{
		byte* p = (byte*)Marshal.AllocHGlobal((int)size);
		for (uint i = 0; i < size; i++)
			p[i] = 0;
		return p;
	}

	public static void delete(void* p, uint size)
	{
		if (p != null)
			Marshal.FreeHGlobal((IntPtr)p);
	}

	public static sbyte* strdup(sbyte* s)
	{
		if (s == null)
			return null;
		uint len = 0;
		while (s[len] != 0)
			len++;
		sbyte* copy = (sbyte*)@new(len + 1);
		for (uint i = 0; i < len; i++)
			copy[i] = s[i];
		return copy;
	}

	private static sbyte* Ansi(string s)
	{
		return s == null ? null : (sbyte*)Marshal.StringToHGlobalAnsi(s);
	}
	#endregion

	#region enumerators
	/// <summary>
	/// One enumerator: the sections read when it was created and the info blocks made from them.
	/// </summary>
	private class Snapshot
	{
		public List<SimBoard> Boards;
		public IntPtr[] Infos;
	}

	private static readonly Dictionary<int, Snapshot> snapshots = new Dictionary<int, Snapshot>();
	private static int nextSnapshot = 1;
	/// <summary>
	/// Isolated boards of the most recently created isolated-board enumerator; connecting by index
	/// picks from this list.
	/// </summary>
	private static List<SimBoard> isoList = new List<SimBoard>();

	private static int AddSnapshot(List<SimBoard> boards, Func<SimBoard, int, IntPtr> info)
	{
		lock (snapshots)
		{
			snapshots[nextSnapshot] = new Snapshot { Boards = boards, Infos = boards.Select(info).ToArray() };
			return nextSnapshot++;
		}
	}

	private static Snapshot FindSnapshot(int id)
	{
		lock (snapshots)
			return snapshots.TryGetValue(id, out Snapshot s) ? s : null;
	}

	private static void FillDeviceInfo(BRIDGEDEVICEINFO* d, SimBoard b, int index)
	{
		d->sVendorName = Ansi(b.Get("VendorName"));
		d->sNameOfIC = Ansi(b.Get("ControllerName"));
		d->sLibName = Ansi(b.Get("LibraryName"));
		d->sLibPath = Ansi(b.Get("LibraryPath"));
		d->sFWInfo = Ansi(b.Get("FirmwareInfo"));
		d->sDevicePath = Ansi(b.Get("DevicePath"));
		d->sDeviceName = Ansi(b.Get("BoardName"));
		d->IndexOfDevice = index;
		d->nVID = b.GetInt("VID");
		d->nPID = b.GetInt("PID");
		d->nCapability = b.GetInt("Capability");
		d->nGPIOBitsType = b.GetInt("GPIOBitsType");
		d->nGPIOPinCount = b.GetInt("GPIOPinCount");
		d->nI2CCount = b.GetInt("I2CCount");
		d->nSPICount = b.GetInt("SPICount");
		d->nUARTCount = b.GetInt("UARTCount");
		d->nPWMCount = b.GetInt("PWMCount");
		d->nGSOWCount = b.GetInt("GSOWCount");
		d->nGSMWCount = b.GetInt("GSMWCount");
		d->uiDevSN = (uint)SimBoard.ParseNumber(b.Get("SerialNumber", "0"));
	}

	private static void FillIsoInfo(ISOBOARDINFO* d, SimBoard b, int index)
	{
		d->sVendorName = Ansi(b.Get("VendorName"));
		d->sNameOfIC = Ansi(b.Get("ControllerName"));
		d->sLibName = Ansi(b.Get("LibraryName"));
		d->sLibPath = Ansi(b.Get("LibraryPath"));
		d->sDevicePath = Ansi(b.Get("DevicePath"));
		d->sDeviceName = Ansi(b.Get("BoardName"));
		d->sFWName = Ansi(b.Get("FirmwareName"));
		d->uiFWMainVer = b.GetInt("FirmwareVersion");
		d->IndexOfDevice = index;
		d->nVID = b.GetInt("VID");
		d->nPID = b.GetInt("PID");
		d->uiDevSN = (int)SimBoard.ParseNumber(b.Get("SerialNumber", "0"));
	}

	public static BridgeboardEnumerator* RTBBCreateEnumerator()
	{
		var e = (BridgeboardEnumerator*)@new((uint)sizeof(BridgeboardEnumerator));
		e->Version = RTBB_CORE_LIB_VERSION;
		e->Id = AddSnapshot(SimBoard.Load("board"), (b, i) =>
		{
			var d = (BRIDGEDEVICEINFO*)@new((uint)sizeof(BRIDGEDEVICEINFO));
			FillDeviceInfo(d, b, i);
			return (IntPtr)d;
		});
		return e;
	}

	public static void RTBBDeleteEnumerator(BridgeboardEnumerator* e)
	{
		Snapshot s;
		lock (snapshots)
			if (e == null || !snapshots.TryGetValue(e->Id, out s) || !snapshots.Remove(e->Id))
				return;
		foreach (IntPtr p in s.Infos)
		{
			var d = (BRIDGEDEVICEINFO*)p;
			foreach (sbyte* str in new[] { d->sVendorName, d->sNameOfIC, d->sLibName, d->sLibPath, d->sFWInfo, d->sDevicePath, d->sDeviceName })
				delete(str, 1u);
			delete(d, (uint)sizeof(BRIDGEDEVICEINFO));
		}
		delete(e, (uint)sizeof(BridgeboardEnumerator));
	}

	public static int RTBBGetDeviceCount(BridgeboardEnumerator* e)
	{
		Snapshot s = e == null ? null : FindSnapshot(e->Id);
		return s == null ? SimBoard.RT_BB_BAD_PARAMETER : s.Boards.Count;
	}

	/// <summary>
	/// The strings stay owned by the enumerator; OriginalInfo points at its info block.
	/// </summary>
	public static bool RTBBGetDeviceInfo(BridgeboardEnumerator* e, int index, out BridgeboardInfo info)
	{
		info = default(BridgeboardInfo);
		Snapshot s = e == null ? null : FindSnapshot(e->Id);
		if (s == null || index < 0 || index >= s.Infos.Length)
			return false;
		info = RTBBInfoOf((BRIDGEDEVICEINFO*)s.Infos[index]);
		return true;
	}

	/// <summary>
	/// The wrapper's form of a device info block: the block's own strings, its numbers, and
	/// OriginalInfo pointing at the block.
	/// </summary>
	public static BridgeboardInfo RTBBInfoOf(BRIDGEDEVICEINFO* d)
	{
		BridgeboardInfo info = default(BridgeboardInfo);
		info.VendorName = (IntPtr)d->sVendorName;
		info.ControllerName = (IntPtr)d->sNameOfIC;
		info.LibraryName = (IntPtr)d->sLibName;
		info.LibraryPath = (IntPtr)d->sLibPath;
		info.FirmwareInfo = (IntPtr)d->sFWInfo;
		info.DevicePath = (IntPtr)d->sDevicePath;
		info.BoardName = (IntPtr)d->sDeviceName;
		info.IndexOfDevice = d->IndexOfDevice;
		info.VID = d->nVID;
		info.PID = d->nPID;
		info.Capability = d->nCapability;
		info.GPIOBitsType = d->nGPIOBitsType;
		info.GPIOPinCount = d->nGPIOPinCount;
		info.I2CCount = d->nI2CCount;
		info.SPICount = d->nSPICount;
		info.UARTCount = d->nUARTCount;
		info.PWMCount = d->nPWMCount;
		info.GSOWCount = d->nGSOWCount;
		info.GSMWCount = d->nGSMWCount;
		info.OriginalInfo = d;
		info.SerialNumber = d->uiDevSN;
		return info;
	}

	/// <summary>
	/// Isolated boards whose BoardName is one of the count names.
	/// </summary>
	public static IsoboardEnumerator* RTIsoBoard_CreateEnumerator(sbyte** names, int count)
	{
		var wanted = new HashSet<string>();
		for (int i = 0; i < count; i++)
			wanted.Add(new string(names[i]));
		List<SimBoard> boards = SimBoard.Load("isoboard").Where(b => wanted.Contains(b.Get("BoardName", ""))).ToList();
		var e = (IsoboardEnumerator*)@new((uint)sizeof(IsoboardEnumerator));
		e->Version = RTBB_CORE_LIB_VERSION;
		e->Id = AddSnapshot(boards, (b, i) =>
		{
			var d = (ISOBOARDINFO*)@new((uint)sizeof(ISOBOARDINFO));
			FillIsoInfo(d, b, i);
			return (IntPtr)d;
		});
		isoList = boards;
		return e;
	}

	public static void RTIsoBoard_DeleteEnumerator(IsoboardEnumerator* e)
	{
		Snapshot s;
		lock (snapshots)
			if (e == null || !snapshots.TryGetValue(e->Id, out s) || !snapshots.Remove(e->Id))
				return;
		foreach (IntPtr p in s.Infos)
		{
			var d = (ISOBOARDINFO*)p;
			foreach (sbyte* str in new[] { d->sVendorName, d->sNameOfIC, d->sLibName, d->sLibPath, d->sDevicePath, d->sDeviceName, d->sFWName })
				delete(str, 1u);
			delete(d, (uint)sizeof(ISOBOARDINFO));
		}
		delete(e, (uint)sizeof(IsoboardEnumerator));
	}

	public static int RTIsoBoard_GetCount(IsoboardEnumerator* e)
	{
		Snapshot s = e == null ? null : FindSnapshot(e->Id);
		return s == null ? SimBoard.RT_BB_BAD_PARAMETER : s.Boards.Count;
	}

	public static bool RTIsoBoard_GetInfo(IsoboardEnumerator* e, int index, out IsoboardInfo info)
	{
		info = default(IsoboardInfo);
		Snapshot s = e == null ? null : FindSnapshot(e->Id);
		if (s == null || index < 0 || index >= s.Infos.Length)
			return false;
		var d = (ISOBOARDINFO*)s.Infos[index];
		info.VendorName = (IntPtr)d->sVendorName;
		info.ControllerName = (IntPtr)d->sNameOfIC;
		info.LibraryName = (IntPtr)d->sLibName;
		info.LibraryPath = (IntPtr)d->sLibPath;
		info.DevicePath = (IntPtr)d->sDevicePath;
		info.BoardName = (IntPtr)d->sDeviceName;
		info.FirmwareName = (IntPtr)d->sFWName;
		info.FirmwareVersion = d->uiFWMainVer;
		info.IndexOfDevice = d->IndexOfDevice;
		info.VID = d->nVID;
		info.PID = d->nPID;
		info.SerialNumber = (uint)d->uiDevSN;
		info.OriginalInfo = d;
		return true;
	}
	#endregion

	#region connect, disconnect, detach
	private class Live
	{
		public SimBoard Board;
		public RTBB_DETACH_CALLBACK Callback;
		public IntPtr Context;
	}

	/// <summary>
	/// Connected boards by handle id.
	/// </summary>
	private static readonly Dictionary<int, Live> live = new Dictionary<int, Live>();
	/// <summary>
	/// One board model per device (boards file, kind and device path), shared by its connections
	/// until the device leaves the boards file. The timer watches these and the connected boards.
	/// </summary>
	private static readonly Dictionary<string, SimBoard> devices = new Dictionary<string, SimBoard>();
	private static Timer watcher;
	private static readonly object watching = new object();

	/// <summary>
	/// Fresh board state for the section of the boards file with this kind and device path, or null
	/// when the file has none.
	/// </summary>
	private static SimBoard InFile(string kind, string path)
	{
		return path == null ? null : SimBoard.Load(kind).FirstOrDefault(x => x.Get("DevicePath") == path);
	}

	private static bool Present(SimBoard b)
	{
		return InFile(b.Kind, b.Get("DevicePath")) != null;
	}

	/// <summary>
	/// Connects the board of this kind and device path, sharing the device's board model with its
	/// other connections; 0 when it is not in the boards file.
	/// </summary>
	private static int Open(string kind, string path)
	{
		SimBoard b = InFile(kind, path);
		if (b == null)
			return 0;
		string key = SimBoard.BoardsFilePath + "|" + kind + "|" + path;
		lock (devices)
		{
			if (devices.TryGetValue(key, out SimBoard d) && d.Attached)
				b = d;
			devices[key] = b;
		}
		int id = SimBoard.Register(b);
		lock (live)
		{
			live[id] = new Live { Board = b };
			if (watcher == null)
				watcher = new Timer(Watch, null, 200, 200);
		}
		return id;
	}

	private static void Close(int id)
	{
		lock (live)
			live.Remove(id);
		SimBoard.Unregister(id);
	}

	/// <summary>
	/// Detaches every attached board whose device path has left the boards file; a device that
	/// comes back gets a fresh board model.
	/// </summary>
	private static void Watch(object state)
	{
		if (!Monitor.TryEnter(watching))
			return;
		try
		{
			List<SimBoard> watched;
			lock (live)
				lock (devices)
					watched = live.Values.Select(l => l.Board).Concat(devices.Values).Where(b => b.Attached).Distinct().ToList();
			if (watched.Count == 0)
				return;
			List<SimBoard> present = SimBoard.Load();
			foreach (SimBoard b in watched)
				if (!present.Any(x => x.Kind == b.Kind && x.Get("DevicePath") == b.Get("DevicePath")))
					b.Attached = false;
			List<Live> left;
			lock (live)
				left = live.Values.Where(l => watched.Contains(l.Board) && !l.Board.Attached).ToList();
			foreach (Live l in left)
				l.Callback?.Invoke(l.Context);
		}
		catch (Exception)
		{
			// A file caught while being rewritten is read again on the next tick.
		}
		finally
		{
			Monitor.Exit(watching);
		}
	}

	private static IRTBridgeBoard* NewBridgeHandle(int id)
	{
		if (id == 0)
			return null;
		var h = (IRTBridgeBoard*)@new((uint)sizeof(IRTBridgeBoard));
		h->Id = id;
		return h;
	}

	/// <summary>
	/// Connects the board with the info's device path; null when it is not attached.
	/// </summary>
	public static IRTBridgeBoard* RTBBConnect(int version, BRIDGEDEVICEINFO* info)
	{
		return info == null ? null : NewBridgeHandle(Open("board", info->sDevicePath == null ? null : new string(info->sDevicePath)));
	}

	private static SimBoard IsoAt(int index)
	{
		List<SimBoard> list = isoList;
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	/// <summary>
	/// Connects entry index of the latest isolated-board enumerator and fills info (strings
	/// allocated here, owned by the caller). Null when there is no such board.
	/// </summary>
	public static IRTIsoBoard* RTIsoBoard_Connect(int version, int index, ISOBOARDINFO* info)
	{
		SimBoard b = IsoAt(index);
		int id = b == null ? 0 : Open("isoboard", b.Get("DevicePath"));
		if (id == 0)
			return null;
		FillIsoInfo(info, SimBoard.Find(id), index);
		var h = (IRTIsoBoard*)@new((uint)sizeof(IRTIsoBoard));
		h->Id = id;
		return h;
	}

	/// <summary>
	/// Same as RTIsoBoard_Connect, driving the isolated board as a bridge board.
	/// </summary>
	public static IRTBridgeBoard* RTIsoBoard_ConnectAsBridge(int version, int index, BRIDGEDEVICEINFO* info)
	{
		SimBoard b = IsoAt(index);
		int id = b == null ? 0 : Open("isoboard", b.Get("DevicePath"));
		if (id != 0)
			FillDeviceInfo(info, SimBoard.Find(id), index);
		return NewBridgeHandle(id);
	}

	public static void DisconnectBridge(IRTBridgeBoard* board)
	{
		if (board == null)
			return;
		Close(board->Id);
		delete(board, (uint)sizeof(IRTBridgeBoard));
	}

	public static void DisconnectIso(IRTIsoBoard* board)
	{
		if (board == null)
			return;
		Close(board->Id);
		delete(board, (uint)sizeof(IRTIsoBoard));
	}

	/// <summary>
	/// Registers the function called (on the watcher's thread) when the board leaves.
	/// </summary>
	public static int RTBBSetDetachCallback(IRTBridgeBoard* board, RTBB_DETACH_CALLBACK callback, IntPtr context)
	{
		SimBoard b = SimBoard.Of(board);
		if (b == null)
			return SimBoard.RT_BB_HARDWARE_NOT_FOUND;
		lock (live)
		{
			live[board->Id].Callback = callback;
			live[board->Id].Context = context;
		}
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// True while the board has not been detached and its device path is in the boards file.
	/// </summary>
	public static bool RTBBIsConnected(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board);
		return b != null && b.Attached && Present(b);
	}

	/// <summary>
	/// Attaches the board again when its device path is back in the boards file. Its state is kept.
	/// </summary>
	public static bool RTBBReconnect(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board);
		if (b == null || !Present(b))
			return false;
		b.Attached = true;
		return true;
	}
	#endregion

	#region texts and versions
	private static readonly string[] resultTexts =
	{
		"operation success", "invalid paramter", "cannot found hardware", "cannot found slave device",
		"unknown transcation error", "transfer for write failed", "transfer for read failed",
		"sending memory address failed", "sending data failed", "Not Implemented",
		"no acknowledge; failed to access device", "device busy", "memory operation failed", "unknown error",
		"timeout", "idle", "Data not found", "Buffer overflow", "Hardware not support", "Memory access error",
		"GSMW pin mask error", "SVI2 timeout", "SVI2 no power OK", "SVI2 already boot up", "SVI2 already power off",
		"USB I/O error", "Data/file not found.", "The version of bridgeboard utilities is invalid.",
		"rtbb_util.cfg is invalid.", "Not enough memory", "cannot found resource.", "Device has existed",
		"Function operation callback omition", "Unkown format error", "Invalid request",
		"FW can't accept the request", "There are remaining data to transfer", "Hardware buffer overflow",
		"Parity check failed", "FCS error", "Sanity check fail", "SPMI Park Fail", "SPMI Bus Arbittration Lose",
		"SPMI RX OVERRUN", "No requested IBI had been received",
		"When start with Repeated Start, the PEC should be disabled or will get a wrong PEC value",
	};
	private static readonly Dictionary<int, IntPtr> resultStrings = new Dictionary<int, IntPtr>();

	/// <summary>
	/// Text of a status code; the string is cached and never freed.
	/// </summary>
	public static sbyte* Result2String(int code)
	{
		string text = code <= 0 && -code < resultTexts.Length ? resultTexts[-code]
			: code <= -256 && code >= -511 ? "vendor defined error " + code : "undefined error code " + code;
		lock (resultStrings)
		{
			if (!resultStrings.TryGetValue(code, out IntPtr p))
				resultStrings[code] = p = Marshal.StringToHGlobalAnsi(text);
			return (sbyte*)p;
		}
	}

	public static uint GetRTBridgeBoardCoreLibVersion()
	{
		return RTBB_CORE_LIB_VERSION;
	}

	public static int GetBridgeboardUtilitiesVersion()
	{
		return RTBB_UTILITIES_VERSION;
	}

	/// <summary>
	/// 0 when the utilities are at least the version this library needs.
	/// </summary>
	public static int CheckBridgeboardUtilitiesVersion()
	{
		return GetBridgeboardUtilitiesVersion() >= RTBB_UTILITIES_REQUIRED ? SimBoard.RT_BB_SUCCESS : -27;
	}

	private static readonly (string name, int ver, int level)[] apis =
	{
		("I2C", 0x0100, 1), ("I2CAbnormal", 0x0100, 1), ("SMBus", 0x0100, 1), ("PMBus", 0x0100, 1),
		("I3C", 0x0100, 2), ("Sideband", 0x0100, 2), ("SPI", 0x0100, 1), ("SPMI", 0x0100, 2),
		("GPIO", 0x0100, 1), ("GSOW", 0x0100, 1), ("GSMW", 0x0100, 1), ("CFW", 0x0100, 1),
		("BATCHCMD", 0x0100, 2), ("IOConfig", 0x0100, 1),
	};
	private static rtbb_api_info_t* apiList;

	/// <summary>
	/// Static list, ended by an entry whose name is null.
	/// </summary>
	public static rtbb_api_info_t* GetRTBBAPIList()
	{
		lock (apis)
		{
			if (apiList == null)
			{
				var list = (rtbb_api_info_t*)@new((uint)(sizeof(rtbb_api_info_t) * (apis.Length + 1)));
				for (int i = 0; i < apis.Length; i++)
					list[i] = new rtbb_api_info_t { name = Ansi(apis[i].name), ver = apis[i].ver, APILevel = apis[i].level };
				apiList = list;
			}
			return apiList;
		}
	}
	#endregion

	#region bus counts
	public static int SPMIGetBusCount(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return b.GetInt("SPMICount");
	}

	public static int I3CGetBusCount(IRTBridgeBoard* board, int* count)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*count = b.GetInt("I3CCount");
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int SMBusGetBusCount(IRTBridgeBoard* board, int* count)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*count = b.GetInt("SMBusCount");
		return SimBoard.RT_BB_SUCCESS;
	}
	#endregion

	#region customized firmware and isolated-board transactions
	/// <summary>
	/// A command's answer: GetFWInfo (0x300) gives the firmware info record (key CFWRecord), any
	/// other command the bytes written. *readLen holds the buffer size in and the answer's length out.
	/// </summary>
	private static int Answer(SimBoard b, int* cmd, byte* write, int writeLen, byte* read, int* readLen)
	{
		if (writeLen < 0 || (writeLen > 0 && write == null) || read == null)
			return SimBoard.RT_BB_BAD_PARAMETER;
		byte[] answer = *cmd == CFW_CMD_GET_FW_INFO ? b.GetBytes("CFWRecord") : new byte[writeLen];
		if (*cmd != CFW_CMD_GET_FW_INFO)
			Marshal.Copy((IntPtr)write, answer, 0, writeLen);
		if (answer.Length > *readLen)
			return SimBoard.RT_BB_BUFFER_OVERFLOW;
		Marshal.Copy(answer, 0, (IntPtr)read, answer.Length);
		*readLen = answer.Length;
		return SimBoard.RT_BB_SUCCESS;
	}

	private static int CheckCFW(SimBoard b)
	{
		int rc = SimBoard.Check(b);
		if (rc != 0)
			return rc;
		return (b.GetInt("Capability") & RTBB_CAP_CUSTOMIZED_COMMAND) != 0 ? SimBoard.RT_BB_SUCCESS : SimBoard.RT_BB_HARDWARE_NOT_SUPPORT;
	}

	/// <summary>
	/// Copies the vendor name (key CFWVendor) into vendor, at most size - 1 characters.
	/// </summary>
	public static int CFWGetFWVendor(IRTBridgeBoard* board, sbyte* vendor, int size)
	{
		SimBoard b = SimBoard.Of(board); int rc = CheckCFW(b); if (rc != 0) return rc;
		string name = b.Get("CFWVendor", "");
		if (name.Length >= size)
			return SimBoard.RT_BB_BUFFER_OVERFLOW;
		SimBoard.PutName(name, vendor, size);
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int CFWGetFWVersion(IRTBridgeBoard* board, int* version)
	{
		SimBoard b = SimBoard.Of(board); int rc = CheckCFW(b); if (rc != 0) return rc;
		*version = b.GetInt("CFWVersion");
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// 0 when the firmware's vendor is the given one, RT_BB_INVALID (-34) otherwise.
	/// </summary>
	public static int CFWCheckFWVendor(IRTBridgeBoard* board, sbyte* vendor)
	{
		SimBoard b = SimBoard.Of(board); int rc = CheckCFW(b); if (rc != 0) return rc;
		return vendor != null && new string(vendor) == b.Get("CFWVendor") ? SimBoard.RT_BB_SUCCESS : -34;
	}

	public static int CFWTransact(IRTBridgeBoard* board, int* cmd, byte* write, int writeLen, byte* read, int* readLen)
	{
		SimBoard b = SimBoard.Of(board); int rc = CheckCFW(b); if (rc != 0) return rc;
		return Answer(b, cmd, write, writeLen, read, readLen);
	}

	/// <summary>
	/// True while the isolated board is attached and in the boards file.
	/// </summary>
	public static bool RTIsoBoard_Ping(IRTIsoBoard* board)
	{
		SimBoard b = SimBoard.Of(board);
		return b != null && b.Attached && Present(b);
	}

	public static int RTIsoBoard_Transact(IRTIsoBoard* board, int* cmd, byte* write, int writeLen, byte* read, int* readLen)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		return Answer(b, cmd, write, writeLen, read, readLen);
	}
	#endregion
}
