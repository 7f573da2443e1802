// Stand-in for the native RTBridgeBoard core library's GSOW and GSMW calls. The engines are
// simulated in SimBoard.GS.cs: clocks are worked out from the board's source clock, and a send
// checks its count (and GSMW its pin mask) and keeps the words as the engine's last frame.
public static unsafe partial class NativeMethods
{
	private static int GSWireOf(IRTBridgeBoard* board, bool multi, out SimBoard.GSWire w)
	{
		SimBoard b = SimBoard.Of(board);
		w = null;
		int rc = SimBoard.Check(b);
		if (rc != 0)
			return rc;
		w = b.GS(multi);
		return w == null ? SimBoard.RT_BB_HARDWARE_NOT_SUPPORT : 0;
	}

	private static int GSSetBaseClk(IRTBridgeBoard* board, bool multi, int baseClk, int mode)
	{
		int rc = GSWireOf(board, multi, out SimBoard.GSWire w);
		return rc != 0 ? rc : w.SetClock(baseClk, mode);
	}

	private static int GSGetBaseClk(IRTBridgeBoard* board, bool multi)
	{
		int rc = GSWireOf(board, multi, out SimBoard.GSWire w);
		return rc != 0 ? rc : w.Clock;
	}

	private static int GSGetDataMaxCount(IRTBridgeBoard* board, bool multi)
	{
		int rc = GSWireOf(board, multi, out SimBoard.GSWire w);
		return rc != 0 ? rc : SimBoard.Of(board).GetInt(w.Name + "MaxCount", 4096);
	}

	/// <summary>
	/// A negative count is a bad parameter, a count above the engine's maximum overflows its
	/// buffer. The simulated wire always acknowledges, so isCheckAck changes nothing.
	/// </summary>
	private static int GSSendData(IRTBridgeBoard* board, bool multi, ushort* data, int pinMask, int length)
	{
		int rc = GSWireOf(board, multi, out SimBoard.GSWire w);
		if (rc != 0)
			return rc;
		if (length < 0)
			return SimBoard.RT_BB_BAD_PARAMETER;
		if (length > GSGetDataMaxCount(board, multi))
			return SimBoard.RT_BB_BUFFER_OVERFLOW;
		if (data == null && length > 0)
			return SimBoard.RT_BB_NO_DATA;
		if (multi && (pinMask == 0 || (pinMask & ~GSMWGetAllPinMask(board)) != 0))
			return SimBoard.RT_BB_GSMW_PIN_MASK_ERROR;
		w.LastFrame = new ushort[length];
		for (int i = 0; i < length; i++)
			w.LastFrame[i] = data[i];
		w.LastPinMask = pinMask;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int GSOWSetBaseClk(IRTBridgeBoard* board, int baseClk, int mode) => GSSetBaseClk(board, false, baseClk, mode);

	public static int GSOWGetBaseClk(IRTBridgeBoard* board) => GSGetBaseClk(board, false);

	public static int GSOWGetDataMaxCount(IRTBridgeBoard* board) => GSGetDataMaxCount(board, false);

	public static int GSOWSendData(IRTBridgeBoard* board, ushort* data, int length, bool isCheckAck) => GSSendData(board, false, data, 0, length);

	public static int GSMWGetPinCount(IRTBridgeBoard* board)
	{
		int rc = GSWireOf(board, true, out _);
		return rc != 0 ? rc : SimBoard.Of(board).GetInt("GSMWPinCount", 8);
	}

	public static int GSMWGetAllPinMask(IRTBridgeBoard* board)
	{
		int count = GSMWGetPinCount(board);
		return count < 0 ? count : (1 << count) - 1;
	}

	public static int GSMWSetBaseClk(IRTBridgeBoard* board, int baseClk, int mode) => GSSetBaseClk(board, true, baseClk, mode);

	public static int GSMWGetBaseClk(IRTBridgeBoard* board) => GSGetBaseClk(board, true);

	public static int GSMWGetDataMaxCount(IRTBridgeBoard* board) => GSGetDataMaxCount(board, true);

	public static int GSMWSendData(IRTBridgeBoard* board, ushort* data, ushort pinMask, int length, bool isCheckAck) => GSSendData(board, true, data, pinMask, length);
}
