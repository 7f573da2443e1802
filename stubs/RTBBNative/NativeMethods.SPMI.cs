// Stand-in for the SPMI functions of the native RTBridgeBoard core library, answered by the simulated
// board's SPMI buses (SimBoard.SPI.cs): each slave is a register memory. Register access reaches
// addresses 0-31 (one byte), extended access a 1-byte address (1-16 bytes), extended long access a
// 2-byte address (1-8 bytes), zero write the 7 low bits of register 0; high-level and multi
// read/write take an address size of 1 or 2 bytes.

/// <summary>
/// Native form of one SPMI transfer of a multi read/write.
/// </summary>
public unsafe struct __SPMITRANSACTION
{
	public byte nSlaveAddr;
	public byte nAddrSize;
	public ushort nDataLength;
	public ushort nAddr;
	public fixed byte data[16];
}

/// <summary>
/// One pack of a multi read/write: rw nonzero reads, zero writes; rc receives the transfer's status.
/// </summary>
public struct __SPMITRANSACTIONPACK
{
	public int rw;
	public __SPMITRANSACTION sTrans;
	public int rc;
}

public struct __SPMIIRQSLOT
{
	public byte nSlaveId;
	public byte nAddr;
	public byte nData;
}

public static unsafe partial class NativeMethods
{
	private static SimBoard.SpmiBus SpmiOf(IRTBridgeBoard* board, int bus, out int rc) => SimBoard.PartOf(board, bus, (b, i) => b.Spmi(i), out rc);

	/// <summary>
	/// Moves length (1 to maxLength) bytes between data and a slave's registers from addr on.
	/// </summary>
	private static int SpmiRegs(IRTBridgeBoard* board, int bus, int slaveId, int addr, byte* data, int length, int maxLength, bool read)
	{
		if (SpmiOf(board, bus, out int rc) == null)
			return rc;
		if (length < 1 || length > maxLength)
			return SimBoard.RT_BB_BAD_PARAMETER;
		byte[] buf = new byte[length];
		for (int i = 0; !read && i < length; i++)
			buf[i] = data[i];
		rc = SimBoard.Of(board).SpmiTransfer(bus, slaveId, addr, buf, length, read);
		for (int i = 0; rc == 0 && read && i < length; i++)
			data[i] = buf[i];
		return rc;
	}

	private static int SpmiHL(IRTBridgeBoard* board, int bus, int slaveId, int addr, int addrSize, byte* data, int length, int maxLength, bool read)
	{
		if ((addrSize != 1 && addrSize != 2) || (addrSize == 1 && addr > 0xFF))
			return SpmiOf(board, bus, out int rc) == null ? rc : SimBoard.RT_BB_BAD_PARAMETER;
		return SpmiRegs(board, bus, slaveId, addr, data, length, maxLength, read);
	}

	public static int SPMIGetMasterName(IRTBridgeBoard* board, int bus, sbyte* name, int size)
	{
		if (SpmiOf(board, bus, out int rc) != null)
			SimBoard.PutName(SimBoard.Of(board).Get("SPMIMasterName", "SPMI"), name, size);
		return rc;
	}

	public static int SPMIGetMasterAddr(IRTBridgeBoard* board, int bus, byte* addr)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s != null)
			*addr = s.MasterAddr;
		return rc;
	}

	public static int SPMISetMasterAddr(IRTBridgeBoard* board, int bus, byte addr)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s != null)
			s.MasterAddr = addr;
		return rc;
	}

	public static int SPMIGetFreqCap(IRTBridgeBoard* board, int bus, ushort* caps, uint* maxFreq)
	{
		if (SpmiOf(board, bus, out int rc) == null)
			return rc;
		*caps = (ushort)SimBoard.Of(board).GetInt("SPMIFreqCapability");
		*maxFreq = (uint)SimBoard.Of(board).GetInt("SPMIMaxFrequency");
		return rc;
	}

	public static int SPMIGetFreq(IRTBridgeBoard* board, int bus, int* mode, int* freq)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		*mode = s.FreqMode;
		*freq = s.FreqKHz;
		return rc;
	}

	/// <summary>
	/// mode is one capability bit. A fixed mode runs at its own rate and ignores freq; Custom runs at
	/// freq kHz, from 1 to SPMIMaxFrequency.
	/// </summary>
	public static int SPMISetFreq(IRTBridgeBoard* board, int bus, int mode, int freq)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if ((SimBoard.Of(board).GetInt("SPMIFreqCapability") & mode) == 0 || (mode != SimBoard.SpmiCustom && SimBoard.SpmiModeKHz(mode) == 0))
			return SimBoard.RT_BB_HARDWARE_NOT_SUPPORT;
		if (mode == SimBoard.SpmiCustom && (freq <= 0 || freq > SimBoard.Of(board).GetInt("SPMIMaxFrequency")))
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.FreqMode = mode;
		s.FreqKHz = mode == SimBoard.SpmiCustom ? freq : SimBoard.SpmiModeKHz(mode);
		return rc;
	}

	public static int SPMIScanSlaveDevice(IRTBridgeBoard* board, int bus, uint* availAddr)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		*availAddr = 0;
		foreach (int id in s.Slaves.Keys)
			*availAddr |= 1u << id;
		return rc;
	}

	public static int SPMICommand(IRTBridgeBoard* board, int bus, byte slaveId, byte cmd)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (!s.Slaves.ContainsKey(slaveId))
			return SimBoard.RT_BB_NO_ACK;
		s.Commands[slaveId] = cmd;
		return rc;
	}

	public static int SPMIRegZeroWrite(IRTBridgeBoard* board, int bus, byte slaveId, byte data)
	{
		byte d = (byte)(data & 0x7F);
		return SpmiRegs(board, bus, slaveId, 0, &d, 1, 1, false);
	}

	/// <summary>
	/// An address past 31 is turned into a length of 0, which SpmiRegs rejects.
	/// </summary>
	public static int SPMIRegRead(IRTBridgeBoard* board, int bus, byte slaveId, byte addr, byte* data)
	{
		return SpmiRegs(board, bus, slaveId, addr, data, addr > 31 ? 0 : 1, 1, true);
	}

	public static int SPMIRegWrite(IRTBridgeBoard* board, int bus, byte slaveId, byte addr, byte data)
	{
		return SpmiRegs(board, bus, slaveId, addr, &data, addr > 31 ? 0 : 1, 1, false);
	}

	public static int SPMIRegReadEx(IRTBridgeBoard* board, int bus, byte slaveId, byte addr, byte* data, int length)
	{
		return SpmiRegs(board, bus, slaveId, addr, data, length, 16, true);
	}

	public static int SPMIRegWriteEx(IRTBridgeBoard* board, int bus, byte slaveId, byte addr, byte* data, int length)
	{
		return SpmiRegs(board, bus, slaveId, addr, data, length, 16, false);
	}

	public static int SPMIRegReadExLong(IRTBridgeBoard* board, int bus, byte slaveId, ushort addr, byte* data, int length)
	{
		return SpmiRegs(board, bus, slaveId, addr, data, length, 8, true);
	}

	public static int SPMIRegWriteExLong(IRTBridgeBoard* board, int bus, byte slaveId, ushort addr, byte* data, int length)
	{
		return SpmiRegs(board, bus, slaveId, addr, data, length, 8, false);
	}

	public static int SPMIHLRead(IRTBridgeBoard* board, int bus, byte slaveId, ushort addr, byte addrSize, byte* data, int length)
	{
		return SpmiHL(board, bus, slaveId, addr, addrSize, data, length, 0x10000, true);
	}

	public static int SPMIHLWrite(IRTBridgeBoard* board, int bus, byte slaveId, ushort addr, byte addrSize, byte* data, int length)
	{
		return SpmiHL(board, bus, slaveId, addr, addrSize, data, length, 0x10000, false);
	}

	/// <summary>
	/// Runs every pack in order (up to 16 bytes each), setting its rc; returns the first failing rc, or 0.
	/// </summary>
	public static int SPMIMultiRW(IRTBridgeBoard* board, int bus, __SPMITRANSACTIONPACK* packs, int count)
	{
		if (SpmiOf(board, bus, out int rc) == null)
			return rc;
		for (int i = 0; i < count; i++)
		{
			__SPMITRANSACTION* t = &packs[i].sTrans;
			packs[i].rc = SpmiHL(board, bus, t->nSlaveAddr, t->nAddr, t->nAddrSize, t->data, t->nDataLength, 16, packs[i].rw != 0);
			if (rc == 0)
				rc = packs[i].rc;
		}
		return rc;
	}

	public static int SPMIRequestIRQ(IRTBridgeBoard* board, int bus, uint gpioPin)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		if (SimBoard.Of(board).Gpio((int)gpioPin) == null)
			return SimBoard.RT_BB_BAD_PARAMETER;
		s.IrqPin = gpioPin;
		return rc;
	}

	/// <summary>
	/// pending is the number of IRQ slots waiting (0 until an IRQ pin is requested).
	/// </summary>
	public static int SPMICheckIRQPending(IRTBridgeBoard* board, int bus, byte* pending)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s != null)
			*pending = (byte)(s.IrqPin < 0 ? 0 : System.Math.Min(s.Irqs.Count, 255));
		return rc;
	}

	/// <summary>
	/// Moves up to maxSlots waiting slots into slots; the rest stay queued.
	/// </summary>
	public static int SPMIReadIRQ(IRTBridgeBoard* board, int bus, __SPMIIRQSLOT* slots, int maxSlots, int* count)
	{
		SimBoard.SpmiBus s = SpmiOf(board, bus, out int rc);
		if (s == null)
			return rc;
		for (*count = 0; s.IrqPin >= 0 && *count < maxSlots && s.Irqs.Count > 0; (*count)++)
		{
			byte[] v = s.Irqs.Dequeue();
			slots[*count] = new __SPMIIRQSLOT { nSlaveId = v[0], nAddr = v[1], nData = v[2] };
		}
		return rc;
	}
}
