// Stand-in for the native RTBridgeBoard core library's SMBus and PMBus calls, answered by the
// simulated board (SimBoard.I2C.cs). SMBus bus i reaches the slaves of I2C bus i (SimBoard.cs);
// words and wider values go little endian. With PEC on, the board adds the PEC to what it sends
// and checks the one it receives itself, so a transfer moves the same bytes as without PEC.

/// <summary>
/// Native item of a PMBus group command: one write of len bytes of data at command.
/// </summary>
public unsafe struct PMBUS_GRP_CMD_ITEM
{
	public byte dev_adr;
	public byte command;
	public fixed byte data[256];
	public byte len;
}

public static unsafe partial class NativeMethods
{
	/// <summary>
	/// One SMBus transfer of len bytes with a one-byte command (none when cmdLen is 0).
	/// </summary>
	private static int SMBusTransfer(IRTBridgeBoard* board, int bus, byte slv, int cmd, int cmdLen, byte* data, int len, bool read)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.SMBusBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		return b.I2CTransfer(bus, slv, cmd, cmdLen, data, len, read);
	}

	public static int SMBusGetPecEnable(IRTBridgeBoard* board, int bus, int* enable)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.SMBusBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		*enable = b.SMBusPec.TryGetValue(bus, out bool on) && on ? 1 : 0;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int SMBusSetPecEnable(IRTBridgeBoard* board, int bus, int enable)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.SMBusBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		b.SMBusPec[bus] = enable != 0;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int ExtPMBusGetExtCmdSetting(IRTBridgeBoard* board, int bus, int* enable, byte* extCmd)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.SMBusBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		b.SMBusExtCmd.TryGetValue(bus, out var setting);
		*enable = setting.Key ? 1 : 0;
		*extCmd = setting.Value;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int ExtPMBusSetExtCmdSetting(IRTBridgeBoard* board, int bus, int enable, byte extCmd)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.SMBusBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		b.SMBusExtCmd[bus] = new System.Collections.Generic.KeyValuePair<bool, byte>(enable != 0, extCmd);
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// Only the address and the R/W bit are sent: the slave acknowledges or not.
	/// </summary>
	public static int SMBusQuickCommand(IRTBridgeBoard* board, int bus, byte slv, int rw)
	{
		return SMBusTransfer(board, bus, slv, 0, 0, null, 0, rw != 0);
	}

	/// <summary>
	/// The byte sets the slave's register pointer; SMBusReceiveByte reads the register there.
	/// </summary>
	public static int SMBusSendByte(IRTBridgeBoard* board, int bus, byte slv, byte data)
	{
		return SMBusTransfer(board, bus, slv, data, 1, null, 0, false);
	}

	public static int SMBusReceiveByte(IRTBridgeBoard* board, int bus, byte slv, byte* data)
	{
		return SMBusTransfer(board, bus, slv, 0, 0, data, 1, true);
	}

	public static int SMBusWrite(IRTBridgeBoard* board, int bus, byte slv, byte cmd, byte* data, int len)
	{
		return SMBusTransfer(board, bus, slv, cmd, 1, data, len, false);
	}

	/// <summary>
	/// Byte, word, 32- and 64-bit reads: len bytes at cmd.
	/// </summary>
	public static int SMBusRead(IRTBridgeBoard* board, int bus, byte slv, byte cmd, byte* data, int len)
	{
		return SMBusTransfer(board, bus, slv, cmd, 1, data, len, true);
	}

	/// <summary>
	/// Writes the word at cmd, then reads the slave's answer word from cmd into *data.
	/// </summary>
	public static int SMBusProcessCall(IRTBridgeBoard* board, int bus, byte slv, byte cmd, ushort* data)
	{
		int rc = SMBusWrite(board, bus, slv, cmd, (byte*)data, 2);
		return rc != 0 ? rc : SMBusRead(board, bus, slv, cmd, (byte*)data, 2);
	}

	/// <summary>
	/// Writes the count byte, then len (at most 255) bytes of data, at cmd.
	/// </summary>
	public static int SMBusBlockWrite(IRTBridgeBoard* board, int bus, byte slv, byte cmd, byte* data, int len)
	{
		if (len < 0 || len > 255)
			return SimBoard.RT_BB_BAD_PARAMETER;
		byte* block = stackalloc byte[len + 1];
		block[0] = (byte)len;
		for (int i = 0; i < len; i++)
			block[i + 1] = data[i];
		return SMBusWrite(board, bus, slv, cmd, block, len + 1);
	}

	/// <summary>
	/// Reads the count byte at cmd, then that many bytes on from there into data (room for 255); *len gets the count.
	/// </summary>
	public static int SMBusBlockRead(IRTBridgeBoard* board, int bus, byte slv, byte cmd, byte* data, int* len)
	{
		byte count = 0;
		int rc = SMBusRead(board, bus, slv, cmd, &count, 1);
		if (rc == 0)
			rc = SMBusTransfer(board, bus, slv, 0, 0, data, count, true);
		*len = rc == 0 ? count : 0;
		return rc;
	}

	/// <summary>
	/// Block write of *len bytes of data, then block read of the answer back into data (room for 255).
	/// </summary>
	public static int SMBusBlockWriteReadProcessCall(IRTBridgeBoard* board, int bus, byte slv, byte cmd, byte* data, int* len)
	{
		int rc = SMBusBlockWrite(board, bus, slv, cmd, data, *len);
		return rc != 0 ? rc : SMBusBlockRead(board, bus, slv, cmd, data, len);
	}

	/// <summary>
	/// The Alert Response Address read: of the slaves pulling SMBALERT#, the lowest address wins
	/// the arbitration, answers and releases the line. RT_BB_NO_ACK when none pulls it.
	/// </summary>
	public static int SMBusGetAlertResponseAddress(IRTBridgeBoard* board, int bus, byte* devAdr)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.SMBusBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		var alerts = b.SMBusAlerts(bus);
		alerts.RemoveAll(adr => b.FindSlave(bus, adr) == null);
		if (alerts.Count == 0)
			return SimBoard.RT_BB_NO_ACK;
		alerts.Sort();
		*devAdr = (byte)alerts[0];
		alerts.RemoveAt(0);
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// The items go out in one transaction, so nothing is written unless every slave answers.
	/// </summary>
	public static int PMBusGroupCommand(IRTBridgeBoard* board, int bus, PMBUS_GRP_CMD_ITEM* items, int count)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.SMBusBusValid(bus) || count < 1)
			return SimBoard.RT_BB_BAD_PARAMETER;
		for (int i = 0; i < count; i++)
			if (b.FindSlave(bus, items[i].dev_adr) == null)
				return SimBoard.RT_BB_NO_ACK;
		for (int i = 0; i < count && rc == 0; i++)
			rc = b.I2CTransfer(bus, items[i].dev_adr, items[i].command, 1, items[i].data, items[i].len, false);
		return rc;
	}
}
