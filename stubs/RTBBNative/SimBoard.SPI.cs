// Stand-in for the SPI and SPMI buses of the USB boards behind the native RTBridgeBoard core library.
// SPI: buses 0 to SPICount-1, each a 64 KiB memory addressed by the command bytes; chip-select pins
// from SPICSPins.<bus>; frequencies from SPIFreqCapability / SPIMaxFrequency (Hz).
// SPMI: buses 0 to SPMICount-1; the slaves of a bus are listed by SPMISlaves.<bus> (ids 0 to 31),
// each a 64 KiB register memory; SPMIFreqCapability (SpmiFreqMode bits) and SPMIMaxFrequency (kHz);
// IRQ slots waiting on a bus come from SPMIIrq.<bus>=id:addr:data,... and are seen only after
// SPMIRequestIRQ named the GPIO pin they are signalled on; reading them empties the queue.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class SimBoard
{
	/// <summary>
	/// Frequency-capability bit i is SpiFreqMapping[i] Hz; bit 30 allows any frequency up to the maximum.
	/// </summary>
	public static readonly int[] SpiFreqMapping = { 400000, 200000, 100000, 83300, 71400, 62500, 50000, 25000, 10000, 5000, 2000, 1000000, 2000000, 3000000, 5000000, 6000000, 10000000, 12000000, 15000000, 20000000, 24000000, 30000000, 36000000, 60000000 };
	public const int SpiCustomFreq = 1 << 30;

	public class SpiBus
	{
		public readonly byte[] Mem = new byte[0x10000];
		public int Freq, Mode, CSDelay, FrameDelay;
		public List<int> CSPins;
		/// <summary>
		/// Selected chip-select pins and whether each is active low.
		/// </summary>
		public readonly Dictionary<int, bool> Selected = new Dictionary<int, bool>();
	}

	private readonly Dictionary<int, SpiBus> spiBuses = new Dictionary<int, SpiBus>();

	/// <summary>
	/// The SPI bus, or null when the index is out of range. It starts at its lowest supported frequency.
	/// </summary>
	public SpiBus Spi(int bus)
	{
		if (bus < 0 || bus >= GetInt("SPICount"))
			return null;
		if (!spiBuses.TryGetValue(bus, out SpiBus s))
		{
			int caps = GetInt("SPIFreqCapability");
			s = spiBuses[bus] = new SpiBus { CSPins = GetList("SPICSPins." + bus) };
			s.Freq = Enumerable.Range(0, SpiFreqMapping.Length).Where(i => (caps & (1 << i)) != 0).Select(i => SpiFreqMapping[i]).DefaultIfEmpty(0).Min();
		}
		return s;
	}

	/// <summary>
	/// One SPI transfer: the cmdLen (0 to 4) command bytes of cmd are the address (its low 16 bits);
	/// write (when not null) is stored there and read (when not null) gets the bytes that were there
	/// before. Both may be the same array.
	/// </summary>
	public int SpiTransfer(int bus, int cmd, int cmdLen, byte[] write, byte[] read, int len)
	{
		SpiBus s = Spi(bus);
		if (s == null || cmdLen < 0 || cmdLen > 4 || len < 0 || (write != null && write.Length < len) || (read != null && read.Length < len))
			return RT_BB_BAD_PARAMETER;
		int addr = cmdLen == 0 ? 0 : cmd & (cmdLen == 1 ? 0xFF : 0xFFFF);
		byte[] old = new byte[len];
		for (int i = 0; i < len; i++)
			old[i] = s.Mem[(addr + i) & 0xFFFF];
		for (int i = 0; i < len; i++)
		{
			if (write != null)
				s.Mem[(addr + i) & 0xFFFF] = write[i];
			if (read != null)
				read[i] = old[i];
		}
		return RT_BB_SUCCESS;
	}

	public class SpmiBus
	{
		public readonly Dictionary<int, Slave> Slaves = new Dictionary<int, Slave>();
		public byte MasterAddr;
		/// <summary>
		/// Last command sent to each slave.
		/// </summary>
		public readonly Dictionary<int, byte> Commands = new Dictionary<int, byte>();
		public int FreqMode = SpmiSafe, FreqKHz;
		/// <summary>
		/// GPIO pin the IRQ is signalled on; -1 until one is requested.
		/// </summary>
		public long IrqPin = -1;
		public readonly Queue<byte[]> Irqs = new Queue<byte[]>();
	}

	public const int SpmiSafe = 1, SpmiHS = 2, SpmiLS = 4, SpmiCustom = 0x80;

	/// <summary>
	/// kHz each fixed SPMI frequency mode runs at.
	/// </summary>
	public static int SpmiModeKHz(int mode)
	{
		return mode == SpmiSafe ? 1000 : mode == SpmiHS ? 26000 : mode == SpmiLS ? 15000 : 0;
	}

	private readonly Dictionary<int, SpmiBus> spmiBuses = new Dictionary<int, SpmiBus>();

	public SpmiBus Spmi(int bus)
	{
		if (bus < 0 || bus >= GetInt("SPMICount"))
			return null;
		if (!spmiBuses.TryGetValue(bus, out SpmiBus s))
		{
			s = spmiBuses[bus] = new SpmiBus { FreqKHz = SpmiModeKHz(SpmiSafe) };
			foreach (int id in GetList("SPMISlaves." + bus))
				s.Slaves[id] = new Slave();
			foreach (string slot in (Get("SPMIIrq." + bus) ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				s.Irqs.Enqueue(slot.Split(':').Select(v => (byte)ParseNumber(v)).ToArray());
		}
		return s;
	}

	/// <summary>
	/// Moves len bytes between data and the registers of a slave from addr on (wrapping at 64 KiB).
	/// Returns RT_BB_BAD_PARAMETER for a bus out of range, RT_BB_NO_ACK for an absent slave.
	/// </summary>
	public int SpmiTransfer(int bus, int slaveId, int addr, byte[] data, int len, bool read)
	{
		SpmiBus s = Spmi(bus);
		if (s == null || len < 0 || len > data.Length)
			return RT_BB_BAD_PARAMETER;
		if (!s.Slaves.TryGetValue(slaveId, out Slave sl))
			return RT_BB_NO_ACK;
		sl.Move(addr, data, 0, len, read);
		return RT_BB_SUCCESS;
	}
}
