// Stand-in for the GPIO functions of the native RTBridgeBoard core library, answered by the simulated
// board's latched pins (SimBoard.GPIO.cs). Booleans travel as int (0 / 1).
public static unsafe partial class NativeMethods
{
	private static SimBoard.GpioPin GpioOf(IRTBridgeBoard* board, int pin, out int rc) => SimBoard.PartOf(board, pin, (b, i) => b.Gpio(i), out rc);

	/// <summary>
	/// The pin count, or an error.
	/// </summary>
	public static int GPIOGetPinCount(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board);
		int rc = SimBoard.Check(b);
		return rc != 0 ? rc : b.GpioPinCount;
	}

	public static int GPIOGetPortCount(IRTBridgeBoard* board)
	{
		SimBoard b = SimBoard.Of(board);
		int rc = SimBoard.Check(b);
		return rc != 0 ? rc : b.GpioPortCount;
	}

	public static int GPIOSingleRead(IRTBridgeBoard* board, int pin, int* value)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null)
			*value = p.Level ? 1 : 0;
		return rc;
	}

	/// <summary>
	/// Sets the level of an output pin; an input pin keeps its level, as in a port write.
	/// </summary>
	public static int GPIOSingleWrite(IRTBridgeBoard* board, int pin, int value)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null && p.Output)
			p.Level = value != 0;
		return rc;
	}

	public static int GPIOSingleGetOutput(IRTBridgeBoard* board, int pin, int* isOutput)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null)
			*isOutput = p.Output ? 1 : 0;
		return rc;
	}

	public static int GPIOSingleSetOutput(IRTBridgeBoard* board, int pin, int isOutput)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null)
			p.Output = isOutput != 0;
		return rc;
	}

	public static int GPIOGetOpenDrain(IRTBridgeBoard* board, int pin, int* openDrain)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null)
			*openDrain = p.OpenDrain ? 1 : 0;
		return rc;
	}

	public static int GPIOSetOpenDrain(IRTBridgeBoard* board, int pin, int openDrain)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null)
			p.OpenDrain = openDrain != 0;
		return rc;
	}

	public static int GPIOGetPinNameAndSel(IRTBridgeBoard* board, int pin, int* selection, sbyte* name, int size)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p == null)
			return rc;
		*selection = p.Sel;
		SimBoard.PutName(SimBoard.Of(board).GpioPinName(pin), name, size);
		return rc;
	}

	public static int GPIOGetPinSel(IRTBridgeBoard* board, int pin, int* selection)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null)
			*selection = p.Sel;
		return rc;
	}

	/// <summary>
	/// selection indexes the selection names.
	/// </summary>
	public static int GPIOSetPinSel(IRTBridgeBoard* board, int pin, int selection)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p == null)
			return rc;
		if (selection < 0 || selection >= SimBoard.Of(board).GpioSelNames.Length)
			return SimBoard.RT_BB_BAD_PARAMETER;
		p.Sel = selection;
		return rc;
	}

	public static int GPIOGetPinMode(IRTBridgeBoard* board, int pin, int* mode)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p != null)
			*mode = p.Mode;
		return rc;
	}

	/// <summary>
	/// mode indexes the mode names.
	/// </summary>
	public static int GPIOSetPinMode(IRTBridgeBoard* board, int pin, int mode)
	{
		SimBoard.GpioPin p = GpioOf(board, pin, out int rc);
		if (p == null)
			return rc;
		if (mode < 0 || mode >= SimBoard.Of(board).GpioModeNames.Length)
			return SimBoard.RT_BB_BAD_PARAMETER;
		p.Mode = mode;
		return rc;
	}

	/// <summary>
	/// Writes up to maxNames names into names, each in its own nameSize-byte slot.
	/// </summary>
	private static int GpioNames(IRTBridgeBoard* board, int pin, string[] list, sbyte* names, int nameSize, int maxNames, int* count)
	{
		if (GpioOf(board, pin, out int rc) == null)
			return rc;
		if (list.Length > maxNames)
			return SimBoard.RT_BB_BUFFER_OVERFLOW;
		for (int i = 0; i < list.Length; i++)
			SimBoard.PutName(list[i].Trim(), names + i * nameSize, nameSize);
		*count = list.Length;
		return rc;
	}

	public static int GPIOGetModeNames(IRTBridgeBoard* board, int pin, sbyte* names, int nameSize, int maxNames, int* count)
	{
		SimBoard b = SimBoard.Of(board);
		return GpioNames(board, pin, b == null ? null : b.GpioModeNames, names, nameSize, maxNames, count);
	}

	public static int GPIOGetSelNames(IRTBridgeBoard* board, int pin, sbyte* names, int nameSize, int maxNames, int* count)
	{
		SimBoard b = SimBoard.Of(board);
		return GpioNames(board, pin, b == null ? null : b.GpioSelNames, names, nameSize, maxNames, count);
	}

	public static int GPIOPortRead(IRTBridgeBoard* board, int port, int* value)
	{
		SimBoard b = SimBoard.Of(board);
		int rc = SimBoard.Check(b);
		return rc != 0 ? rc : b.GpioPortRead(port, out *value);
	}

	/// <summary>
	/// Sets the levels of the port's output pins.
	/// </summary>
	public static int GPIOPortWrite(IRTBridgeBoard* board, int port, int value)
	{
		SimBoard b = SimBoard.Of(board);
		int rc = SimBoard.Check(b);
		return rc != 0 ? rc : b.GpioPortWrite(port, -1, value);
	}

	public static int GPIOPortGetOutput(IRTBridgeBoard* board, int port, int* dirMask)
	{
		SimBoard b = SimBoard.Of(board);
		int rc = SimBoard.Check(b);
		return rc != 0 ? rc : b.GpioPortGetDir(port, out *dirMask);
	}

	public static int GPIOPortSetOutput(IRTBridgeBoard* board, int port, int dirMask)
	{
		SimBoard b = SimBoard.Of(board);
		int rc = SimBoard.Check(b);
		return rc != 0 ? rc : b.GpioPortSetDir(port, -1, dirMask);
	}
}
