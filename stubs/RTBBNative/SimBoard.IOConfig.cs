// Stand-in for the I/O voltage settings of the USB boards behind the native RTBridgeBoard core
// library. Boards-file keys: IOVoltages.<type>=1200,1800,3300 lists the millivolt levels of one
// I/O type (its RT_IOCONFIG_TYPE bit as a number, e.g. IOVoltages.1 for I2C); a type without the key
// is not supported. IOPorts.<type> is its port count (default 1). Each port starts at the first
// level of its list.
using System.Collections.Generic;

public partial class SimBoard
{
	/// <summary>
	/// Voltage set per (type, port), keyed type &lt;&lt; 16 | port.
	/// </summary>
	public readonly Dictionary<int, int> IOVoltageSet = new Dictionary<int, int>();

	/// <summary>
	/// The levels of a type and port, or an error: RT_BB_HARDWARE_NOT_SUPPORT for a type without a
	/// list, RT_BB_BAD_PARAMETER for a port the type does not have.
	/// </summary>
	public int IOVoltages(int type, int port, out List<int> levels)
	{
		levels = GetList("IOVoltages." + type);
		if (levels.Count == 0)
			return RT_BB_HARDWARE_NOT_SUPPORT;
		return port < 0 || port >= GetInt("IOPorts." + type, 1) ? RT_BB_BAD_PARAMETER : RT_BB_SUCCESS;
	}
}
