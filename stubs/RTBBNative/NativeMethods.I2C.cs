// Stand-in for the native RTBridgeBoard core library's I2C and abnormal (fault-injection) I2C
// calls, answered by the simulated board (SimBoard.I2C.cs): slaves are the register memories of
// SimBoard.cs; an absent slave gives RT_BB_NO_ACK.
public static unsafe partial class NativeMethods
{
	public static int I2CGetFrequencyCapability(IRTBridgeBoard* board, int bus, int* freqCapa, int* maxFreq)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.I2CBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		*freqCapa = b.I2CFreqCapability;
		*maxFreq = b.I2CMaxFrequency;
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// The rate the bus runs at, in kHz (100 until one is set).
	/// </summary>
	public static int I2CGetFrequency(IRTBridgeBoard* board, int bus, int* freq)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.I2CBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		*freq = b.I2CFrequency.TryGetValue(bus, out int f) ? f : 100;
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// freqEnum is one capability bit: the bus runs at that bit's table rate, and freq is ignored;
	/// or the customized bit: the bus runs at freq, which must be 1 to the maximum rate.
	/// </summary>
	public static int I2CSetFrequency(IRTBridgeBoard* board, int bus, int freqEnum, int freq)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		int capa = b.I2CFreqCapability;
		if (!b.I2CBusValid(bus) || freqEnum == 0 || (freqEnum & (freqEnum - 1)) != 0 || (capa & freqEnum) == 0)
			return SimBoard.RT_BB_BAD_PARAMETER;
		if (freqEnum == SimBoard.I2CCustomizedFreq)
		{
			if (freq < 1 || freq > b.I2CMaxFrequency)
				return SimBoard.RT_BB_BAD_PARAMETER;
			b.I2CFrequency[bus] = freq;
			return SimBoard.RT_BB_SUCCESS;
		}
		int bit = 0;
		while ((1 << bit) != freqEnum)
			bit++;
		if (bit >= SimBoard.I2CFreqTable.Length)
			return SimBoard.RT_BB_BAD_PARAMETER;
		b.I2CFrequency[bus] = SimBoard.I2CFreqTable[bit];
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int I2CWrite(IRTBridgeBoard* board, int bus, int slaveAddr, int cmd, int cmdLen, byte* data, int writeLen)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.I2CBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		return b.I2CTransfer(bus, slaveAddr, cmd, cmdLen, data, writeLen, false, true);
	}

	public static int I2CRead(IRTBridgeBoard* board, int bus, int slaveAddr, int cmd, int cmdLen, byte* data, int readLen)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.I2CBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		return b.I2CTransfer(bus, slaveAddr, cmd, cmdLen, data, readLen, true, true);
	}

	/// <summary>
	/// Fills address (room for 128) with the 7-bit addresses that answer, lowest first.
	/// </summary>
	public static int I2CScan(IRTBridgeBoard* board, int bus, byte* address, int* count)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (!b.I2CBusValid(bus))
			return SimBoard.RT_BB_BAD_PARAMETER;
		*count = 0;
		for (int adr = 0; adr < 128; adr++)
			if (b.FindSlave(bus, adr) != null)
				address[(*count)++] = (byte)adr;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int I2CAbnormalGetFrequencyCapability(IRTBridgeBoard* board, int* freqCapa)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*freqCapa = b.GetInt("I2CAbnormalFreqCapability", 3);
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int I2CAbnormalGetFrequency(IRTBridgeBoard* board, int* freq)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		*freq = b.I2CAbnormalFrequency;
		return SimBoard.RT_BB_SUCCESS;
	}

	/// <summary>
	/// freqEnum 1 is 400 kHz and 2 is 100 kHz, each only when the capability has it.
	/// </summary>
	public static int I2CAbnormalSetFrequency(IRTBridgeBoard* board, int freqEnum)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if ((freqEnum != 1 && freqEnum != 2) || (b.GetInt("I2CAbnormalFreqCapability", 3) & freqEnum) == 0)
			return SimBoard.RT_BB_BAD_PARAMETER;
		b.I2CAbnormalFrequency = freqEnum == 1 ? 400 : 100;
		return SimBoard.RT_BB_SUCCESS;
	}

	public static int I2CAbnormalWriteHold(IRTBridgeBoard* board, int slaveAddr, int cmd, int cmdLen, byte* data, int writeLen, __I2CAbnormalHoldParam* hold)
	{
		return I2CAbnormalTransfer(board, slaveAddr, cmd, cmdLen, data, writeLen, hold, false);
	}

	public static int I2CAbnormalReadHold(IRTBridgeBoard* board, int slaveAddr, int cmd, int cmdLen, byte* data, int readLen, __I2CAbnormalHoldParam* hold)
	{
		return I2CAbnormalTransfer(board, slaveAddr, cmd, cmdLen, data, readLen, hold, true);
	}

	/// <summary>
	/// The abnormal controller is wired to the lines of I2C bus 0, so it reaches the slaves of bus 0.
	/// The hold must start inside the data bits; the held lines only stretch the transfer's timing,
	/// so the bytes moved are those of a plain transfer.
	/// </summary>
	private static int I2CAbnormalTransfer(IRTBridgeBoard* board, int slaveAddr, int cmd, int cmdLen, byte* data, int len, __I2CAbnormalHoldParam* hold, bool read)
	{
		SimBoard b = SimBoard.Of(board); int rc = SimBoard.Check(b); if (rc != 0) return rc;
		if (hold == null || hold->nHoldStartBit >= 8u * (uint)len)
			return SimBoard.RT_BB_BAD_PARAMETER;
		b.I2CAbnormalHold = *hold;
		return b.I2CTransfer(0, slaveAddr, cmd, cmdLen, data, len, read);
	}
}
