// Stand-in for the I3C functions of the native RTBridgeBoard core library, answered by the simulated
// board's I3C buses (SimBoard.I3C.cs). Transfers and legacy I2C register access reach the shared
// slaves of the same bus index (SimBoard.Transfer); an absent slave answers RT_BB_NO_ACK.

/// <summary>
/// Native form of one I3C transfer: isRead nonzero reads len bytes into data, zero writes them.
/// </summary>
public unsafe struct i3c_transfer_item
{
	public int isRead;
	public byte slv;
	public int len;
	public byte* data;
}

public static unsafe partial class NativeMethods
{
	private static SimBoard.I3CBus I3COf(IRTBridgeBoard* board, int bus, out int rc) => SimBoard.PartOf(board, bus, (b, i) => b.I3CBusOf(i), out rc);

	/// <summary>
	/// Moves len bytes between data and slave slv of the bus: cmdLen (0 to 2) bytes of cmd set the
	/// register pointer first, 0 goes on from the pointer.
	/// </summary>
	private static int I3CXfer(IRTBridgeBoard* board, int bus, int slv, uint cmd, int cmdLen, byte* data, int len, bool read)
	{
		if (I3COf(board, bus, out int rc) == null)
			return rc;
		if (cmdLen > 2)
			return SimBoard.RT_BB_BAD_PARAMETER;
		return SimBoard.Of(board).I2CTransfer(bus, slv, (int)cmd, cmdLen, data, len, read);
	}

	/// <summary>
	/// mode may be null when only the baud rates are wanted.
	/// </summary>
	public static int I3CGetFrequency(IRTBridgeBoard* board, int bus, int* mode, uint* i2cBaud, uint* i3cPushPullBaud, uint* i3cOpenDrainBaud)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (mode != null)
			*mode = s.Mode;
		*i2cBaud = s.I2cBaud;
		*i3cPushPullBaud = s.PushPullBaud;
		*i3cOpenDrainBaud = s.OpenDrainBaud;
		return rc;
	}

	/// <summary>
	/// Keeps the baud rates as given; a null mode keeps the mode, any other must be SDR or Customize.
	/// </summary>
	public static int I3CSetFrequency(IRTBridgeBoard* board, int bus, int* mode, uint i2cBaud, uint i3cPushPullBaud, uint i3cOpenDrainBaud)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (mode != null && *mode != SimBoard.I3CModeSDR && *mode != SimBoard.I3CModeCustomize)
			return SimBoard.RT_BB_BAD_PARAMETER;
		if (mode != null)
			s.Mode = *mode;
		s.I2cBaud = i2cBaud;
		s.PushPullBaud = i3cPushPullBaud;
		s.OpenDrainBaud = i3cOpenDrainBaud;
		return rc;
	}

	/// <summary>
	/// address receives the 5 address slots; bit i of addressMask is set when slot i is in use (nonzero).
	/// </summary>
	public static int I3CGetIbiRule(IRTBridgeBoard* board, int bus, byte* address, byte* hasPayload, byte* addressMask)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s == null)
			return rc;
		*addressMask = 0;
		for (int i = 0; i < 5; i++)
		{
			address[i] = s.IbiAddress[i];
			if (address[i] != 0)
				*addressMask |= (byte)(1 << i);
		}
		*hasPayload = s.IbiHasPayload;
		return rc;
	}

	/// <summary>
	/// address holds 5 slots, each a 7-bit address or 0 for an unused slot.
	/// </summary>
	public static int I3CSetIbiRule(IRTBridgeBoard* board, int bus, byte* address, byte hasPayload)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s == null)
			return rc;
		for (int i = 0; i < 5; i++)
			if (address[i] > 0x7F)
				return SimBoard.RT_BB_BAD_PARAMETER;
		for (int i = 0; i < 5; i++)
			s.IbiAddress[i] = address[i];
		s.IbiHasPayload = hasPayload;
		return rc;
	}

	/// <summary>
	/// The items run in order and stop at the first failure. A write item's first byte sets the
	/// slave's register pointer and the rest are stored from there; a read item reads from the
	/// pointer on.
	/// </summary>
	public static int I3CTransfer(IRTBridgeBoard* board, int bus, i3c_transfer_item* items, int count)
	{
		if (I3COf(board, bus, out int rc) == null)
			return rc;
		for (int i = 0; i < count && rc == 0; i++)
		{
			i3c_transfer_item* t = items + i;
			bool reg = t->isRead == 0 && t->len > 0;
			rc = reg ? I3CXfer(board, bus, t->slv, t->data[0], 1, t->data + 1, t->len - 1, false)
				: I3CXfer(board, bus, t->slv, 0, 0, t->data, t->len, t->isRead != 0);
		}
		return rc;
	}

	/// <summary>
	/// cmdLen 1 or 2 bytes of register address; no data only sets the register pointer.
	/// </summary>
	public static int I3CLegacyI2CRegisterHLWrite(IRTBridgeBoard* board, int bus, byte slv, uint cmd, byte cmdLen, byte* data, int len)
	{
		return cmdLen < 1 ? SimBoard.RT_BB_BAD_PARAMETER : I3CXfer(board, bus, slv, cmd, cmdLen, data, len, false);
	}

	public static int I3CLegacyI2CRegisterHLRead(IRTBridgeBoard* board, int bus, byte slv, uint cmd, byte cmdLen, byte* data, int len)
	{
		return cmdLen < 1 ? SimBoard.RT_BB_BAD_PARAMETER : I3CXfer(board, bus, slv, cmd, cmdLen, data, len, true);
	}
}
