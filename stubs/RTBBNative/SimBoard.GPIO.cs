// Stand-in for the GPIO pins of the USB boards behind the native RTBridgeBoard core library.
// Pins 0 to GPIOPinCount-1, grouped into ports of GPIOBitsType pins (1 to 32, default 32). Each pin
// latches its level, direction, open-drain, mode and selection (all 0 / input at the start). Names:
// GPIOPinName.<n> (default GPIO<n>), GPIOModeNames and GPIOSelNames (comma lists, shared by all pins).
using System;

public partial class SimBoard
{
	public class GpioPin
	{
		public bool Level, Output, OpenDrain;
		public int Mode, Sel;
	}

	private GpioPin[] gpioPins;

	public int GpioPinCount => GetInt("GPIOPinCount");

	public int GpioPortWidth
	{
		get
		{
			int w = GetInt("GPIOBitsType", 32);
			return w < 1 || w > 32 ? 32 : w;
		}
	}

	public int GpioPortCount => (GpioPinCount + GpioPortWidth - 1) / GpioPortWidth;

	/// <summary>
	/// The pin, or null when the number is out of range.
	/// </summary>
	public GpioPin Gpio(int pin)
	{
		if (gpioPins == null)
		{
			gpioPins = new GpioPin[Math.Max(GpioPinCount, 0)];
			for (int i = 0; i < gpioPins.Length; i++)
				gpioPins[i] = new GpioPin();
		}
		return pin >= 0 && pin < gpioPins.Length ? gpioPins[pin] : null;
	}

	public string GpioPinName(int pin) => Get("GPIOPinName." + pin, "GPIO" + pin);

	public string[] GpioModeNames => Get("GPIOModeNames", "Normal,PullUp,PullDown").Split(',');

	public string[] GpioSelNames => Get("GPIOSelNames", "GPIO,Alternate").Split(',');

	/// <summary>
	/// Copies text into a native buffer of size bytes as a NUL-terminated ANSI string, cut to fit.
	/// </summary>
	public static unsafe void PutName(string text, sbyte* buffer, int size)
	{
		int n = Math.Min(text.Length, size - 1);
		for (int i = 0; i < n; i++)
			buffer[i] = (sbyte)text[i];
		if (size > 0)
			buffer[n] = 0;
	}

	/// <summary>
	/// Calls f for each pin of the port with its bit; RT_BB_BAD_PARAMETER for a port out of range.
	/// </summary>
	private int ForPort(int port, Action<GpioPin, int> f)
	{
		if (port < 0 || port >= GpioPortCount)
			return RT_BB_BAD_PARAMETER;
		for (int i = 0; i < GpioPortWidth; i++)
		{
			GpioPin p = Gpio(port * GpioPortWidth + i);
			if (p != null)
				f(p, 1 << i);
		}
		return RT_BB_SUCCESS;
	}

	/// <summary>
	/// The latched levels of the port's pins as a bit mask.
	/// </summary>
	public int GpioPortRead(int port, out int value)
	{
		int v = 0;
		int rc = ForPort(port, (p, bit) => { if (p.Level) v |= bit; });
		value = v;
		return rc;
	}

	/// <summary>
	/// Sets the level of each output pin whose bit is in mask; input pins keep theirs.
	/// </summary>
	public int GpioPortWrite(int port, int mask, int value)
	{
		return ForPort(port, (p, bit) => { if ((mask & bit) != 0 && p.Output) p.Level = (value & bit) != 0; });
	}

	/// <summary>
	/// Sets the direction (bit set = output) of each pin whose bit is in mask.
	/// </summary>
	public int GpioPortSetDir(int port, int mask, int dir)
	{
		return ForPort(port, (p, bit) => { if ((mask & bit) != 0) p.Output = (dir & bit) != 0; });
	}

	public int GpioPortGetDir(int port, out int dir)
	{
		int v = 0;
		int rc = ForPort(port, (p, bit) => { if (p.Output) v |= bit; });
		dir = v;
		return rc;
	}
}
