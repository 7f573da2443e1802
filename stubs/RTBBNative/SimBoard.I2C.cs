// Stand-in for the USB boards behind the native RTBridgeBoard core library: the I2C, abnormal
// (fault-injection) I2C and SMBus/PMBus controllers' state. Keys read from the boards file:
// I2CCount, SMBusCount, I2CFreqCapability (default 0x4000_0003: 400, 100 and customized),
// I2CMaxFrequency (default the highest rate of the capability), I2CAbnormalFreqCapability
// (default 3: 400 and 100) and SMBusAlert.<bus> (addresses of the slaves pulling SMBALERT#).
using System.Collections.Generic;
using System.Linq;

public partial class SimBoard
{
	/// <summary>
	/// RT_BB_FRAME_CHECK_SEQ_ERROR: the slave refused a write whose PEC is wrong.
	/// </summary>
	private const int I2CPecError = -39;

	/// <summary>
	/// kHz of capability bit i; bit 0x4000_0000 means any rate up to the maximum.
	/// </summary>
	public static readonly int[] I2CFreqTable = { 400, 100, 83, 71, 62, 50, 25, 10, 5, 2, 1000, 3400 };
	public const int I2CCustomizedFreq = 0x4000_0000;

	public readonly Dictionary<int, int> I2CFrequency = new Dictionary<int, int>();
	public readonly Dictionary<int, bool> SMBusPec = new Dictionary<int, bool>();
	public readonly Dictionary<int, KeyValuePair<bool, byte>> SMBusExtCmd = new Dictionary<int, KeyValuePair<bool, byte>>();
	private readonly Dictionary<int, List<int>> smbusAlerts = new Dictionary<int, List<int>>();
	public int I2CAbnormalFrequency = 100;
	/// <summary>
	/// Hold settings of the last abnormal transfer.
	/// </summary>
	public __I2CAbnormalHoldParam I2CAbnormalHold;

	public bool I2CBusValid(int bus) => bus >= 0 && bus < GetInt("I2CCount");

	public bool SMBusBusValid(int bus) => bus >= 0 && bus < GetInt("SMBusCount");

	public int I2CFreqCapability => GetInt("I2CFreqCapability", 0x4000_0003);

	public int I2CMaxFrequency => GetInt("I2CMaxFrequency", Enumerable.Range(0, I2CFreqTable.Length).Where(i => (I2CFreqCapability & (1 << i)) != 0).Select(i => I2CFreqTable[i]).DefaultIfEmpty(0).Max());

	/// <summary>
	/// The slaves on bus <paramref name="bus"/> that pull SMBALERT#, from the key SMBusAlert.&lt;bus&gt;.
	/// </summary>
	public List<int> SMBusAlerts(int bus)
	{
		if (!smbusAlerts.TryGetValue(bus, out var list))
			smbusAlerts[bus] = list = GetList("SMBusAlert." + bus);
		return list;
	}

	/// <summary>
	/// SMBus PEC (CRC-8, polynomial x^8+x^2+x+1, initial value 0) over the bytes of a transfer: the
	/// address with the write bit, the command bytes low byte first, for a read the address with
	/// the read bit (only that address when there are no command bytes), then the data.
	/// </summary>
	public static unsafe byte SMBusPecOf(int addr, int cmd, int cmdLen, byte* data, int len, bool read)
	{
		var bytes = new List<byte>();
		if (!read || cmdLen > 0)
			bytes.Add((byte)(addr << 1));
		for (int i = 0; i < cmdLen; i++)
			bytes.Add((byte)(cmd >> (8 * i)));
		if (read)
			bytes.Add((byte)(addr << 1 | 1));
		for (int i = 0; i < len; i++)
			bytes.Add(data[i]);
		byte crc = 0;
		foreach (byte v in bytes)
		{
			crc ^= v;
			for (int bit = 0; bit < 8; bit++)
				crc = (byte)((crc & 0x80) != 0 ? crc << 1 ^ 0x07 : crc << 1);
		}
		return crc;
	}

	/// <summary>
	/// One transfer between native memory and a slave. With PEC on for the bus (and pec set), the
	/// last of the len bytes is the PEC: a write's is checked by the slave before the bytes are
	/// stored, and a read's is computed by the slave over the transfer.
	/// </summary>
	public unsafe int I2CTransfer(int bus, int addr, int cmd, int cmdLen, byte* data, int len, bool read, bool pec = false)
	{
		if (len < 0 || cmdLen < 0 || cmdLen > 4)
			return RT_BB_BAD_PARAMETER;
		bool withPec = pec && len > 0 && SMBusPec.TryGetValue(bus, out bool on) && on;
		int n = withPec ? len - 1 : len;
		if (withPec && !read && FindSlave(bus, addr) != null && data[n] != SMBusPecOf(addr, cmd, cmdLen, data, n, false))
			return I2CPecError;
		var buf = new byte[n];
		for (int i = 0; i < n && !read; i++)
			buf[i] = data[i];
		int rc = Transfer(bus, addr, cmd, cmdLen, buf, 0, n, read);
		if (rc == RT_BB_SUCCESS && read)
		{
			for (int i = 0; i < n; i++)
				data[i] = buf[i];
			if (withPec)
				data[n] = SMBusPecOf(addr, cmd, cmdLen, data, n, true);
		}
		return rc;
	}
}
