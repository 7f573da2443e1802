// Stand-in for the GSOW / GSMW (general-purpose serial, one wire / multi wire) engines of the USB
// boards behind the native RTBridgeBoard core library.
// Boards-file keys: GSOWCount / GSMWCount (0 or absent: the board has no such engine, calls give
// RT_BB_HARDWARE_NOT_SUPPORT), GSSourceClock (Hz, default 48000000: the clock that an integer
// divider brings down to the base clock), GSOWMaxCount / GSMWMaxCount (most words one send takes,
// default 4096), GSMWPinCount (default 8; the all-pin mask is (1 << count) - 1).
using System;

public partial class SimBoard
{
	public const int RT_BB_GSMW_PIN_MASK_ERROR = -20;

	/// <summary>
	/// One GS engine: the base clock it runs at and the last frame it sent.
	/// </summary>
	public class GSWire
	{
		public readonly string Name;
		public readonly int SourceClock;
		public int Clock;
		public ushort[] LastFrame = new ushort[0];
		public int LastPinMask;

		public GSWire(SimBoard b, string name)
		{
			Name = name;
			SourceClock = b.GetInt("GSSourceClock", 48000000);
			// Until a clock is set the engine runs at the source clock (divider 1).
			Clock = SourceClock;
		}

		/// <summary>
		/// Picks the divider for the requested clock by mode (1 = at most the request, 2 = at least
		/// the request, 3 = the nearer of the two) and returns the clock applied, or
		/// RT_BB_BAD_PARAMETER when no divider can meet the request.
		/// </summary>
		public int SetClock(int request, int mode)
		{
			if (request <= 0 || mode < 1 || mode > 3)
				return RT_BB_BAD_PARAMETER;
			long above = SourceClock / request, below = (SourceClock + (long)request - 1) / request;
			long d = mode == 1 ? below : mode == 2 ? above
				: above < 1 || Math.Abs(SourceClock / below - request) <= Math.Abs(SourceClock / above - request) ? below : above;
			if (d < 1)
				return RT_BB_BAD_PARAMETER;
			return Clock = (int)(SourceClock / d);
		}
	}

	private GSWire gsow, gsmw;

	/// <summary>
	/// The GSOW (multi false) or GSMW (multi true) engine, or null when the board has none.
	/// </summary>
	public GSWire GS(bool multi)
	{
		if (GetInt(multi ? "GSMWCount" : "GSOWCount") <= 0)
			return null;
		return multi ? gsmw ?? (gsmw = new GSWire(this, "GSMW")) : gsow ?? (gsow = new GSWire(this, "GSOW"));
	}
}
