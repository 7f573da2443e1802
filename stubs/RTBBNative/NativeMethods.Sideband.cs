// Stand-in for the sideband (SBRMI through I3C or I2C) functions of the native RTBridgeBoard core
// library, answered by the simulated board's I3C buses and their targets (SimBoard.I3C.cs). Command
// data reaches the shared slaves of the bus by static address; direct CCCs address a target by its
// dynamic address.
using System;
using System.Linq;

public static unsafe partial class NativeMethods
{
	public static int SidebandGetPecEnable(IRTBridgeBoard* board, int bus, int* enabled)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s != null)
			*enabled = s.SidebandPec ? 1 : 0;
		return rc;
	}

	public static int SidebandSetPecEnable(IRTBridgeBoard* board, int bus, int enable)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s != null)
			s.SidebandPec = enable != 0;
		return rc;
	}

	public static int SidebandGetIbiHeaderEnable(IRTBridgeBoard* board, int bus, int* enabled)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s != null)
			*enabled = s.SidebandIbiHeader ? 1 : 0;
		return rc;
	}

	public static int SidebandSetIbiHeaderEnable(IRTBridgeBoard* board, int bus, int enable)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s != null)
			s.SidebandIbiHeader = enable != 0;
		return rc;
	}

	/// <summary>
	/// One CCC. Bit 7 of cmd makes it direct, to the target whose dynamic address is devId; otherwise
	/// it goes to every target of the bus. ENEC/DISEC (0x00/0x01) set/clear the event bits of
	/// devCtrlB0; RSTDAA (0x06) clears the dynamic address; SETAASA (0x29, broadcast only) makes the
	/// static address the dynamic one; SETHID (0x61) keeps devCtrlB0 as the HID; GETSTATUS (0x90) and
	/// DEVCAP (0xE0) answer a 16-bit word in devCtrlB0 (low) and devCtrlB1. DEVCTRL broadcast (0x62)
	/// writes devCtrl1DataLen bytes of devCtrl1Data into register devCtrlB0 bit 0 from its offset
	/// (register 0: devCtrlB0 bits 4:3, register 1: devCtrl1AdrOfs) of the targets whose dynamic
	/// address equals devCtrlB1 >> 1 apart from the low (devCtrlB0 >> 5) bits; DEVCTRL direct (0xE2)
	/// reads 16 bytes from that offset back into devCtrl1Data. Reaching no target gives RT_BB_NO_ACK.
	/// </summary>
	public static int SidebandSendCcc(IRTBridgeBoard* board, int bus, byte cmd, byte devId, ccc_arg* arg)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s == null)
			return rc;
		int code = cmd & 0x7F;
		bool direct = cmd >= 0x80;
		if (Array.IndexOf(new[] { 0x00, 0x01, 0x06, 0x10, 0x29, 0x60, 0x61, 0x62 }, code) < 0)
			return SimBoard.RT_BB_HARDWARE_NOT_SUPPORT;
		bool wrongForm = code == 0x29 ? direct : (code == 0x10 || code == 0x60) && !direct;
		if (arg == null || wrongForm || arg->devCtrl1DataLen > 16)
			return SimBoard.RT_BB_BAD_PARAMETER;
		byte b0 = arg->devCtrlB0;
		int mask = b0 >> 5, group = arg->devCtrlB1 >> 1 >> mask;
		var targets = s.Targets.Values.Where(t => direct ? t.DynamicAddress == devId
			: code != 0x62 || t.DynamicAddress >= 0 && t.DynamicAddress >> mask == group).ToList();
		if (targets.Count == 0)
			return SimBoard.RT_BB_NO_ACK;
		foreach (SimBoard.I3CTarget t in targets)
		{
			switch (code)
			{
				case 0x00: t.Events |= b0; break;
				case 0x01: t.Events &= (byte)~b0; break;
				case 0x06: t.DynamicAddress = -1; break;
				case 0x29: t.DynamicAddress = t.StaticAddress; break;
				case 0x61: t.Hid = b0; break;
				case 0x62:
					byte[] reg = t.DevCtrl[b0 & 1];
					int ofs = (b0 & 1) == 0 ? b0 >> 3 & 3 : arg->devCtrl1AdrOfs;
					for (int i = 0; i < (direct ? 16 : arg->devCtrl1DataLen); i++)
						if (direct)
							arg->devCtrl1Data[i] = reg[(ofs + i) & 0xFF];
						else
							reg[(ofs + i) & 0xFF] = arg->devCtrl1Data[i];
					if (direct)
						arg->devCtrl1DataLen = 16;
					break;
				default:
					ushort word = code == 0x10 ? SimBoard.I3CStatus(s, t) : (ushort)SimBoard.Of(board).GetInt("SidebandDevCap." + bus);
					arg->devCtrlB0 = (byte)word;
					arg->devCtrlB1 = (byte)(word >> 8);
					break;
			}
		}
		return rc;
	}

	private static int SidebandCcc(IRTBridgeBoard* board, int bus, byte cmd, byte devId, byte b0)
	{
		ccc_arg a = default;
		a.devCtrlB0 = b0;
		return SidebandSendCcc(board, bus, cmd, devId, &a);
	}

	private static int SidebandCccWord(IRTBridgeBoard* board, int bus, byte cmd, byte slvAdr, ushort* word)
	{
		ccc_arg a = default;
		int rc = SidebandSendCcc(board, bus, cmd, slvAdr, &a);
		if (rc == 0)
			*word = (ushort)(a.devCtrlB0 | a.devCtrlB1 << 8);
		return rc;
	}

	public static int SidebandSendCCCEnecB(IRTBridgeBoard* board, int bus, byte en) => SidebandCcc(board, bus, 0x00, 0, en);
	public static int SidebandSendCCCEnecD(IRTBridgeBoard* board, int bus, byte slvAdr, byte en) => SidebandCcc(board, bus, 0x80, slvAdr, en);
	public static int SidebandSendCCCDisecB(IRTBridgeBoard* board, int bus, byte dis) => SidebandCcc(board, bus, 0x01, 0, dis);
	public static int SidebandSendCCCDisecD(IRTBridgeBoard* board, int bus, byte slvAdr, byte dis) => SidebandCcc(board, bus, 0x81, slvAdr, dis);
	public static int SidebandSendCCCRstDaaB(IRTBridgeBoard* board, int bus) => SidebandCcc(board, bus, 0x06, 0, 0);
	public static int SidebandSendCCCRstDaaD(IRTBridgeBoard* board, int bus, byte slvAdr) => SidebandCcc(board, bus, 0x86, slvAdr, 0);
	public static int SidebandSendCCCSetAasaB(IRTBridgeBoard* board, int bus) => SidebandCcc(board, bus, 0x29, 0, 0);
	public static int SidebandSendCCCSetHidB(IRTBridgeBoard* board, int bus, byte hid) => SidebandCcc(board, bus, 0x61, 0, hid);
	public static int SidebandSendCCCGetStatusD(IRTBridgeBoard* board, int bus, byte slvAdr, ushort* status) => SidebandCccWord(board, bus, 0x90, slvAdr, status);
	public static int SidebandSendCCCDevCapD(IRTBridgeBoard* board, int bus, byte slvAdr, ushort* cap) => SidebandCccWord(board, bus, 0xE0, slvAdr, cap);

	/// <summary>
	/// Broadcast DEVCTRL: cmd0 and cmd1 are the two control bytes, data (up to 16 bytes) is written
	/// from the offset of the register that cmd0 bit 0 selects (see SidebandSendCcc).
	/// </summary>
	public static int SidebandSendCCCDevCtrl(IRTBridgeBoard* board, int bus, byte cmd0, byte cmd1, byte adrOfs, byte* data, int len)
	{
		if (len < 0 || len > 16)
			return SimBoard.RT_BB_BAD_PARAMETER;
		ccc_arg a = default;
		a.devCtrlB0 = cmd0;
		a.devCtrlB1 = cmd1;
		a.devCtrl1AdrOfs = adrOfs;
		a.devCtrl1DataLen = (byte)len;
		for (int i = 0; i < len; i++)
			a.devCtrl1Data[i] = data[i];
		return SidebandSendCcc(board, bus, 0x62, 0, &a);
	}

	public static int SidebandSendCCCDevCtrlReg0(IRTBridgeBoard* board, int bus, byte cmd0, byte cmd1, byte* data, int len) => SidebandSendCCCDevCtrl(board, bus, cmd0, cmd1, 0, data, len);
	public static int SidebandSendCCCDevCtrlReg1(IRTBridgeBoard* board, int bus, byte cmd0, byte cmd1, byte adrOfs, byte* data, int len) => SidebandSendCCCDevCtrl(board, bus, cmd0, cmd1, adrOfs, data, len);

	public static int SidebandWriteCommandData(IRTBridgeBoard* board, int bus, byte slv, byte adr, byte* data, int len) => I3CXfer(board, bus, slv, adr, 1, data, len, false);
	public static int SidebandReadCommandData(IRTBridgeBoard* board, int bus, byte slv, byte adr, byte* data, int len) => I3CXfer(board, bus, slv, adr, 1, data, len, true);
	public static int SidebandWriteCommandDataTwoByteAddressMode(IRTBridgeBoard* board, int bus, byte slv, ushort adr, byte* data, int len) => I3CXfer(board, bus, slv, adr, 2, data, len, false);
	public static int SidebandReadCommandDataTwoByteAddressMode(IRTBridgeBoard* board, int bus, byte slv, ushort adr, byte* data, int len) => I3CXfer(board, bus, slv, adr, 2, data, len, true);
	public static int SidebandReadCommandDataInAddressPointerMode(IRTBridgeBoard* board, int bus, byte slv, byte* data, int len) => I3CXfer(board, bus, slv, 0, 0, data, len, true);

	/// <summary>
	/// adr holds adrLen (1 to 8) address bytes, most significant first; the slave's registers take
	/// the low 16 bits.
	/// </summary>
	public static int SidebandReadCommandDataNByteAddressMode(IRTBridgeBoard* board, int bus, byte slv, byte* adr, int adrLen, byte* data, int len)
	{
		if (adrLen < 1 || adrLen > 8)
			return SimBoard.RT_BB_BAD_PARAMETER;
		uint reg = 0;
		for (int i = 0; i < adrLen; i++)
			reg = reg << 8 | adr[i];
		return I3CXfer(board, bus, slv, reg, adrLen == 1 ? 1 : 2, data, len, true);
	}

	/// <summary>
	/// Takes the first waiting IBI of a target that has ENINT enabled: slv gets its address, data
	/// (size bytes) its data and len their count. RT_BB_NO_DATA when none can be taken.
	/// </summary>
	public static int SidebandGetIbiData(IRTBridgeBoard* board, int bus, byte* slv, byte* data, int size, int* len)
	{
		SimBoard.I3CBus s = I3COf(board, bus, out int rc);
		if (s == null)
			return rc;
		byte[] ibi = s.Ibis.FirstOrDefault(i => s.Targets.TryGetValue(i[0], out SimBoard.I3CTarget t) && (t.Events & SimBoard.I3CEventInt) != 0);
		if (ibi == null)
			return SimBoard.RT_BB_NO_DATA;
		if (ibi.Length - 1 > size)
			return SimBoard.RT_BB_BUFFER_OVERFLOW;
		s.Ibis.Remove(ibi);
		*slv = ibi[0];
		*len = ibi.Length - 1;
		for (int i = 0; i < *len; i++)
			data[i] = ibi[i + 1];
		return rc;
	}
}
