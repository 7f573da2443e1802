// Stand-in for the native RTBridgeBoard core library's I/O voltage calls (IOConfig). The levels
// each I/O type offers come from the boards file (see SimBoard.IOConfig.cs); a set level is kept
// per type and port and read back.
public static unsafe partial class NativeMethods
{
	/// <summary>
	/// *count holds the room in voltages on entry and the number of levels on return; too little
	/// room gives RT_BB_BUFFER_OVERFLOW.
	/// </summary>
	public static int IOConfigGetIOVoltageList(IRTBridgeBoard* board, int type, int ioPort, int* voltages, int* count)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.IOVoltages(type, ioPort, out var levels)) != 0)
			return rc;
		int room = *count;
		*count = levels.Count;
		if (room < levels.Count)
			return SimBoard.RT_BB_BUFFER_OVERFLOW;
		for (int i = 0; i < levels.Count; i++)
			voltages[i] = levels[i];
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int IOConfigGetIOVoltage(IRTBridgeBoard* board, int type, int ioPort, int* mv)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.IOVoltages(type, ioPort, out var levels)) != 0)
			return rc;
		*mv = b.IOVoltageSet.TryGetValue(type << 16 | ioPort, out int set) ? set : levels[0];
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// Only a level from the type's list is taken.
	/// </summary>
	public static int IOConfigSetIOVoltage(IRTBridgeBoard* board, int type, int ioPort, int mv)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((rc = b.IOVoltages(type, ioPort, out var levels)) != 0)
			return rc;
		if (!levels.Contains(mv))
			return SimBoard.RT_BB_BAD_PARAMETER;
		b.IOVoltageSet[type << 16 | ioPort] = mv;
		return SimBoard.RT_BB_SUCCESS;
	}
}
