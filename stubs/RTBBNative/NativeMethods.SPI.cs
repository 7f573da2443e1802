// Stand-in for the SPI functions of the native RTBridgeBoard core library, answered by the simulated
// board's SPI buses (SimBoard.SPI.cs). A csPin of -1 leaves chip select to the board; any other pin
// must be one of the bus's chip-select pins.
public static unsafe partial class NativeMethods
{
	private static SimBoard.SpiBus SpiOf(IRTBridgeBoard* board, int bus, out int rc) => SimBoard.PartOf(board, bus, (b, i) => b.Spi(i), out rc);

	public static int SPIGetFrequencyCapability(IRTBridgeBoard* board, int bus, int* caps, int* maxFreq)
	{
		SimBoard b = SimBoard.Of(board);
		if (SpiOf(board, bus, out int rc) == null)
			return rc;
		*caps = b.GetInt("SPIFreqCapability");
		*maxFreq = b.GetInt("SPIMaxFrequency");
		return rc;
	}

	public static int SPIGetFrequency(IRTBridgeBoard* board, int bus, int* freq)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s != null)
			*freq = s.Freq;
		return rc;
	}

	/// <summary>
	/// freqEnum is one capability bit (the board then runs at that bit's frequency) or the custom bit
	/// (the board runs at freq, which must be from 1 to SPIMaxFrequency).
	/// </summary>
	public static int SPISetFrequency(IRTBridgeBoard* board, int bus, int freqEnum, int freq)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		int caps = SimBoard.Of(board).GetInt("SPIFreqCapability");
		int bit = SimBoard.SpiFreqMapping.Length - 1;
		while (bit >= 0 && freqEnum != 1 << bit)
			bit--;
		if ((caps & freqEnum) == 0 || (bit < 0 && freqEnum != SimBoard.SpiCustomFreq))
			return SimBoard.RT_BB_HARDWARE_NOT_SUPPORT;
		if (bit < 0 && (freq <= 0 || freq > SimBoard.Of(board).GetInt("SPIMaxFrequency")))
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.Freq = bit < 0 ? freq : SimBoard.SpiFreqMapping[bit];
		return rc;
	}

	public static int SPIGetMode(IRTBridgeBoard* board, int bus, int* mode)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s != null)
			*mode = s.Mode;
		return rc;
	}

	public static int SPISetMode(IRTBridgeBoard* board, int bus, int mode)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (mode < 0 || mode > 3)
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.Mode = mode;
		return rc;
	}

	public static int SPISetCSDelay(IRTBridgeBoard* board, int bus, int nanoSeconds)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (nanoSeconds < 0)
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.CSDelay = nanoSeconds;
		return rc;
	}

	public static int SPISetFrameDelay(IRTBridgeBoard* board, int bus, int nanoSeconds)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (nanoSeconds < 0)
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.FrameDelay = nanoSeconds;
		return rc;
	}

	public static int SPIGetCSPinCount(IRTBridgeBoard* board, int bus, int* count)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s != null)
			*count = s.CSPins.Count;
		return rc;
	}

	public static int SPIGetCSPinNumber(IRTBridgeBoard* board, int bus, int csIndex, int* pin)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (csIndex < 0 || csIndex >= s.CSPins.Count)
			return SimBoard.RT_BB_BAD_PARAMETER;
		*pin = s.CSPins[csIndex];
		return rc;
	}

	public static int SPIChipSelect(IRTBridgeBoard* board, int bus, int csPin, int activeLow)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (!s.CSPins.Contains(csPin))
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.Selected[csPin] = activeLow != 0;
		return rc;
	}

	/// <summary>
	/// The model keeps only which pins are selected, so the polarity (-1 from the form without one) is not used.
	/// </summary>
	public static int SPIChipUnselect(IRTBridgeBoard* board, int bus, int csPin, int activeLow)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (!s.CSPins.Contains(csPin))
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.Selected.Remove(csPin);
		return rc;
	}

	/// <summary>
	/// Shared by read, write and read-write: writeData or readData may be null.
	/// </summary>
	public static int SPITransfer(IRTBridgeBoard* board, int bus, int cmd, int cmdLen, byte* writeData, byte* readData, int length, int csPin, int activeLow)
	{
		SimBoard.SpiBus s = SpiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (length < 0 || (csPin != -1 && !s.CSPins.Contains(csPin)))
			return SimBoard.RT_BB_BAD_PARAMETER;
		byte[] w = writeData == null ? null : new byte[length], r = readData == null ? null : new byte[length];
		for (int i = 0; w != null && i < length; i++)
			w[i] = writeData[i];
		rc = SimBoard.Of(board).SpiTransfer(bus, cmd, cmdLen, w, r, length);
		for (int i = 0; rc == 0 && r != null && i < length; i++)
			readData[i] = r[i];
		return rc;
	}

	public static int SPIRead(IRTBridgeBoard* board, int bus, int cmd, int cmdLen, byte* data, int length, int csPin, int activeLow)
	{
		return SPITransfer(board, bus, cmd, cmdLen, null, data, length, csPin, activeLow);
	}

	public static int SPIWrite(IRTBridgeBoard* board, int bus, int cmd, int cmdLen, byte* data, int length, int csPin, int activeLow)
	{
		return SPITransfer(board, bus, cmd, cmdLen, data, null, length, csPin, activeLow);
	}

	public static int SPIReadWrite(IRTBridgeBoard* board, int bus, int cmd, int cmdLen, byte* writeData, byte* readData, int length, int csPin, int activeLow)
	{
		return SPITransfer(board, bus, cmd, cmdLen, writeData, readData, length, csPin, activeLow);
	}
}
