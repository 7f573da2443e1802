// Stand-in for the USB boards behind the native RTBridgeBoard core library.
// A SimBoard is a plain, memory-backed board described by one section of the boards file: the
// file named by the environment variable RTBB_BOARDS, else rtbb_boards.cfg in the working
// directory. A section starts with [board] or [isoboard]; each line below it is key=value, with
// keys named after the BridgeboardInfo / IsoboardInfo fields plus the simulation's own keys
// (for example I2CSlaves.0=0x50,0x51 lists the slaves on bus 0). Lines starting with # are comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public partial class SimBoard
{
	public const int RT_BB_SUCCESS = 0;
	public const int RT_BB_BAD_PARAMETER = -1;
	public const int RT_BB_HARDWARE_NOT_FOUND = -2;
	public const int RT_BB_NOT_IMPLEMENTED = -9;
	public const int RT_BB_NO_ACK = -10;
	public const int RT_BB_NO_DATA = -16;
	public const int RT_BB_BUFFER_OVERFLOW = -17;
	public const int RT_BB_HARDWARE_NOT_SUPPORT = -18;
	public const int RT_BB_USB_COMMUNICATION_FAILED = -25;

	/// <summary>
	/// "board" or "isoboard".
	/// </summary>
	public readonly string Kind;
	public readonly Dictionary<string, string> Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Cleared when the board leaves the boards file.
	/// </summary>
	public bool Attached = true;

	public SimBoard(string kind)
	{
		Kind = kind;
	}

	public static string BoardsFilePath
	{
		get
		{
			string path = Environment.GetEnvironmentVariable("RTBB_BOARDS");
			return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "rtbb_boards.cfg") : path;
		}
	}

	/// <summary>
	/// Reads the boards file afresh; a missing file means no board is attached.
	/// </summary>
	public static List<SimBoard> Load()
	{
		var boards = new List<SimBoard>();
		string path = BoardsFilePath;
		if (!File.Exists(path))
			return boards;
		SimBoard current = null;
		foreach (string raw in File.ReadAllLines(path))
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			if (line.StartsWith("[") && line.EndsWith("]"))
			{
				current = new SimBoard(line.Substring(1, line.Length - 2).Trim().ToLowerInvariant());
				boards.Add(current);
				continue;
			}
			int eq = line.IndexOf('=');
			if (current != null && eq > 0)
				current.Keys[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
		}
		return boards;
	}

	public static List<SimBoard> Load(string kind)
	{
		return Load().Where(b => b.Kind == kind).ToList();
	}

	public string Get(string key, string def = null)
	{
		return Keys.TryGetValue(key, out string v) ? v : def;
	}

	public static long ParseNumber(string text)
	{
		text = text.Trim();
		if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			return long.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		return long.Parse(text, CultureInfo.InvariantCulture);
	}

	public int GetInt(string key, int def = 0)
	{
		string v = Get(key);
		return string.IsNullOrEmpty(v) ? def : (int)ParseNumber(v);
	}

	/// <summary>
	/// A comma-separated list of numbers; an absent key gives an empty list.
	/// </summary>
	public List<int> GetList(string key)
	{
		string v = Get(key);
		if (string.IsNullOrEmpty(v))
			return new List<int>();
		return v.Split(',').Where(s => s.Trim().Length > 0).Select(s => (int)ParseNumber(s)).ToList();
	}

	/// <summary>
	/// Hex bytes, with or without spaces: "01 02 ff" or "0102ff".
	/// </summary>
	public byte[] GetBytes(string key)
	{
		return ParseHex(Get(key));
	}

	public static byte[] ParseHex(string text)
	{
		string v = (text ?? "").Replace(" ", "").Replace("-", "");
		var bytes = new byte[v.Length / 2];
		for (int i = 0; i < bytes.Length; i++)
			bytes[i] = byte.Parse(v.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		return bytes;
	}

	#region connected boards
	private static readonly Dictionary<int, SimBoard> connected = new Dictionary<int, SimBoard>();
	private static int nextId = 1;

	/// <summary>
	/// Registers a board as connected and returns the id its native handle carries.
	/// </summary>
	public static int Register(SimBoard board)
	{
		lock (connected)
		{
			int id = nextId++;
			connected[id] = board;
			return id;
		}
	}

	public static void Unregister(int id)
	{
		lock (connected)
			connected.Remove(id);
	}

	public static SimBoard Find(int id)
	{
		lock (connected)
			return connected.TryGetValue(id, out SimBoard b) ? b : null;
	}

	public static unsafe SimBoard Of(IRTBridgeBoard* board)
	{
		return board == null ? null : Find(board->Id);
	}

	public static unsafe SimBoard Of(IRTIsoBoard* board)
	{
		return board == null ? null : Find(board->Id);
	}

	/// <summary>
	/// The status a call on this board gets before it reaches the board: 0 when the board can be
	/// used, an error code when there is no board or it has been detached.
	/// </summary>
	public static int Check(SimBoard board)
	{
		if (board == null)
			return RT_BB_HARDWARE_NOT_FOUND;
		return board.Attached ? RT_BB_SUCCESS : RT_BB_USB_COMMUNICATION_FAILED;
	}

	/// <summary>
	/// The part of the board (a bus, a pin) that find gives for index, or null with rc set: the
	/// board's status (see Check), or RT_BB_BAD_PARAMETER when the board has no such part.
	/// </summary>
	public static unsafe T PartOf<T>(IRTBridgeBoard* board, int index, Func<SimBoard, int, T> find, out int rc) where T : class
	{
		SimBoard b = Of(board);
		rc = Check(b);
		T part = rc == 0 ? find(b, index) : null;
		if (rc == 0 && part == null)
			rc = RT_BB_BAD_PARAMETER;
		return part;
	}
	#endregion

	#region slaves shared by I2C, SMBus, PMBus, I3C legacy I2C and Sideband
	/// <summary>
	/// A slave device: a register memory. Registers that were never written read as zero.
	/// </summary>
	public class Slave
	{
		public readonly byte[] Mem = new byte[0x10000];
		/// <summary>
		/// Register pointer: set by the command bytes of a transfer, advanced by each byte moved.
		/// </summary>
		public int Pointer;

		/// <summary>
		/// Moves len bytes between data[offset..] and the registers from reg on (wrapping at 64 KiB).
		/// </summary>
		public void Move(int reg, byte[] data, int offset, int len, bool read)
		{
			for (int i = 0; i < len; i++)
			{
				if (read)
					data[offset + i] = Mem[(reg + i) & 0xFFFF];
				else
					Mem[(reg + i) & 0xFFFF] = data[offset + i];
			}
		}
	}

	private readonly Dictionary<int, Dictionary<int, Slave>> slaves = new Dictionary<int, Dictionary<int, Slave>>();

	/// <summary>
	/// The slaves of bus index <paramref name="bus"/>, listed by the key I2CSlaves.&lt;bus&gt;.
	/// </summary>
	public Dictionary<int, Slave> Slaves(int bus)
	{
		if (!slaves.TryGetValue(bus, out var map))
		{
			map = new Dictionary<int, Slave>();
			foreach (int adr in GetList("I2CSlaves." + bus))
				map[adr] = new Slave();
			slaves[bus] = map;
		}
		return map;
	}

	/// <summary>
	/// The slave at 7-bit address <paramref name="addr"/> on bus <paramref name="bus"/>, or null when
	/// none answers there (the caller then returns RT_BB_NO_ACK).
	/// </summary>
	public Slave FindSlave(int bus, int addr)
	{
		return Slaves(bus).TryGetValue(addr, out Slave s) ? s : null;
	}

	/// <summary>
	/// One register transfer with a slave: cmdLen command bytes (0 to 4; the low 16 bits of cmd are
	/// the register) set the pointer, then len bytes of data[offset..] are written to, or read from,
	/// the registers from the pointer on. With cmdLen 0 the transfer goes on from the current pointer.
	/// Returns RT_BB_NO_ACK when no slave answers at addr.
	/// </summary>
	public int Transfer(int bus, int addr, int cmd, int cmdLen, byte[] data, int offset, int len, bool read)
	{
		Slave s = FindSlave(bus, addr);
		if (s == null)
			return RT_BB_NO_ACK;
		if (cmdLen > 0)
			s.Pointer = cmd & (cmdLen == 1 ? 0xFF : 0xFFFF);
		s.Move(s.Pointer, data, offset, len, read);
		s.Pointer = (s.Pointer + len) & 0xFFFF;
		return RT_BB_SUCCESS;
	}
	#endregion
}
