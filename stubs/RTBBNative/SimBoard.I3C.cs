// Stand-in for the I3C buses of the USB boards behind the native RTBridgeBoard core library, and for
// the SBRMI sideband targets reached through them. Buses 0 to I3CCount-1; the targets are the shared
// slaves of I2CSlaves.<bus> (SimBoard.cs). A target starts with its static address as its dynamic
// address and all I3C events enabled. IBIs waiting on a bus come from SidebandIbi.<bus>=hex bytes,
// several separated by ';', each starting with the address of the target that raised it; DEVCAP
// answers SidebandDevCap.<bus> (0 when absent).
using System;
using System.Collections.Generic;
using System.Linq;

public partial class SimBoard
{
	public const int I3CModeSDR = 0x01, I3CModeCustomize = 0x80;
	/// <summary>
	/// ENEC/DISEC event bits: ENINT (a target raises IBIs only while it is set), ENCR, ENHJ.
	/// </summary>
	public const byte I3CEventInt = 0x01, I3CEventsAll = 0x0B;

	public class I3CBus
	{
		public int Mode = I3CModeSDR;
		public uint I2cBaud, PushPullBaud, OpenDrainBaud;
		public byte[] IbiAddress = new byte[5];
		public byte IbiHasPayload;
		public bool SidebandPec, SidebandIbiHeader;
		/// <summary>
		/// CCC state of each slave of the bus, by static address.
		/// </summary>
		public readonly Dictionary<int, I3CTarget> Targets = new Dictionary<int, I3CTarget>();
		/// <summary>
		/// Waiting IBIs: the raising target's address, then the IBI data.
		/// </summary>
		public readonly List<byte[]> Ibis = new List<byte[]>();
	}

	public class I3CTarget
	{
		public int StaticAddress, DynamicAddress;
		public byte Events = I3CEventsAll, Hid;
		/// <summary>
		/// DEVCTRL registers 0 and 1, written from an offset.
		/// </summary>
		public readonly byte[][] DevCtrl = { new byte[256], new byte[256] };
	}

	private readonly Dictionary<int, I3CBus> i3cBuses = new Dictionary<int, I3CBus>();

	/// <summary>
	/// The I3C bus, or null when the index is out of range.
	/// </summary>
	public I3CBus I3CBusOf(int bus)
	{
		if (bus < 0 || bus >= GetInt("I3CCount"))
			return null;
		if (!i3cBuses.TryGetValue(bus, out I3CBus s))
		{
			i3cBuses[bus] = s = new I3CBus();
			foreach (int adr in Slaves(bus).Keys)
				s.Targets[adr] = new I3CTarget { StaticAddress = adr, DynamicAddress = adr };
			foreach (string ibi in (Get("SidebandIbi." + bus) ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				byte[] bytes = ParseHex(ibi);
				if (bytes.Length > 0)
					s.Ibis.Add(bytes);
			}
		}
		return s;
	}

	/// <summary>
	/// GETSTATUS word: bits 15:8 the enabled events, bits 7:4 the HID, bits 3:0 the number of the
	/// target's waiting IBIs (at most 15).
	/// </summary>
	public static ushort I3CStatus(I3CBus s, I3CTarget t)
	{
		return (ushort)(t.Events << 8 | (t.Hid & 0x0F) << 4 | Math.Min(15, s.Ibis.Count(i => i[0] == t.StaticAddress)));
	}
}
