using System.Linq;
using Fenbeno.RTBBLib;
using Xunit;

namespace Fenbeno.RTBBLib.Tests
{
	public class I3CTests
	{
		// I3C bus 0 reaches the slaves 0x50 and 0x51; 0x50 has an IBI waiting with data aa bb.
		const string Board = "[board]\nDevicePath=i3c0\nVID=10703\nPID=34816\nI2CCount=1\nI3CCount=1\nI2CSlaves.0=0x50,0x51\n"
			+ "SidebandIbi.0=50 aa bb\nSidebandDevCap.0=0x1234\n";

		[Fact]
		public void I3cKeepsFrequencyAndIbiRuleAndTransfersReadItemsIntoTheirBuffers()
		{
			I3C i3c = Boards.Connect(Board).I3Cs.Single();
			i3c.Frequency = new I3CFreqSetting { I2cBaud = 400000, I3cPushPullBaud = 12500000, I3cOpenDrainBaud = 1000000 };
			I3CFreqSetting f = i3c.Frequency;
			Assert.Equal(new uint[] { 400000, 12500000, 1000000 }, new[] { f.I2cBaud, f.I3cPushPullBaud, f.I3cOpenDrainBaud });
			Assert.Equal(I3CFrequencyMode.SDR, i3c.FreqMode);

			i3c.IbiRule = new I3CIbiRuleSetting { HasPayload = 1, Address = new byte[] { 0x50, 0x51 } };
			I3CIbiRuleSetting rule = i3c.IbiRule;
			Assert.Equal(new byte[] { 0x50, 0x51, 0, 0, 0 }, rule.Address);
			Assert.Equal(1, rule.HasPayload);
			Assert.Equal(0b11, rule.AddressMask);

			// A write item's first byte is the register; the read item reads on from the register set just before.
			var read = new I3CTransferItem { IsRead = true, Slave = 0x50, ReadLen = 3 };
			Assert.Equal(0, i3c.Transfer(new[] {
				new I3CTransferItem { Slave = 0x50, Buffer = new byte[] { 0x10, 1, 2, 3 } },
				new I3CTransferItem { Slave = 0x50, Buffer = new byte[] { 0x11 } }, read }));
			Assert.Equal(new byte[] { 2, 3, 0 }, read.Buffer);
		}

		[Fact]
		public void I3cModeRules()
		{
			I3C i3c = Boards.Connect(Board).I3Cs[0];
			i3c.Frequency = new I3CFreqSetting { I2cBaud = 100000 };
			// The mode form sends zero bauds with the mode.
			i3c.FreqMode = I3CFrequencyMode.SDR;
			Assert.Equal(0u, i3c.Frequency.I2cBaud);
			i3c.FreqMode = (I3CFrequencyMode)2;
			Assert.Equal(-1, i3c.Status);
			// Customize is refused before the board is called, so Status keeps the last result.
			i3c.FreqMode = I3CFrequencyMode.Customize;
			Assert.Equal(-1, i3c.Status);
			// More than five IBI addresses throw even when Throwable is false.
			Assert.Throws<BridgeboardException>(() => i3c.IbiRule = new I3CIbiRuleSetting { Address = new byte[6] });
			i3c.Throwable = true;
			Assert.Equal(-1, Assert.Throws<BridgeboardException>(() => i3c.FreqMode = I3CFrequencyMode.Customize).ErrorCode);
		}

		[Fact]
		public void I3cFailedTransferKeepsTheReadBufferAndThrowsWhenThrowable()
		{
			I3C i3c = Boards.Connect(Board).I3Cs[0];
			var read = new I3CTransferItem { IsRead = true, Slave = 0x50, ReadLen = 1, Buffer = new byte[] { 7 } };
			Assert.Equal(-10, i3c.Transfer(new[] { read, new I3CTransferItem { Slave = 0x52, Buffer = new byte[] { 0 } } }));
			Assert.Equal(new byte[] { 7 }, read.Buffer);
			i3c.Throwable = true;
			Assert.Equal(-10, Assert.Throws<BridgeboardException>(() => i3c.I2CHLWrite(0x52, 0, new byte[] { 1 })).ErrorCode);
		}

		[Fact]
		public void LegacyI2cRegistersAreSharedWithSideband()
		{
			Bridgeboard bb = Boards.Connect(Board);
			I3C i3c = bb.I3Cs[0];
			Assert.Equal(0, i3c.I2CHLWrite(0x51, 0x1234, new byte[] { 9, 8 }, 2));
			Assert.Equal(0, i3c.I2CHLRead(0x51, 0x34, 2, out byte[] low));
			Assert.Equal(new byte[2], low);
			Assert.Equal(0, bb.Sidebands[0].ReadCommandDataTwoByteAddressMode(0x51, 0x1234, 3, out byte[] data));
			Assert.Equal(new byte[] { 9, 8, 0 }, data);
			Assert.Equal(-10, i3c.I2CHLRead(0x52, 0, 2, out data));
			Assert.Empty(data);
		}

		[Fact]
		public void SidebandCommandDataInEachAddressMode()
		{
			Sideband sb = Boards.Connect(Board).Sidebands.Single();
			Assert.Equal(0, sb.WriteCommandData(0x50, 0x20, new byte[] { 1, 2, 3, 4 }));
			Assert.Equal(0, sb.ReadCommandData(0x50, 0x20, 2, out byte[] data));
			Assert.Equal(new byte[] { 1, 2 }, data);
			// The pointer goes on from where the last read stopped.
			Assert.Equal(0, sb.ReadCommandDataInAddressPointerMode(0x50, 2, out data));
			Assert.Equal(new byte[] { 3, 4 }, data);
			Assert.Equal(0, sb.WriteCommandDataTwoByteAddressMode(0x50, 0x0120, new byte[] { 5, 6 }));
			Assert.Equal(0, sb.ReadCommandDataNByteAddressMode(0x50, new byte[] { 0, 0, 1, 0x20 }, 4, out data, 2));
			Assert.Equal(new byte[] { 5, 6 }, data);
			Assert.Equal(0, sb.ReadCommandDataNByteAddressMode(0x50, new byte[] { 0x21 }, 1, out data, 1));
			Assert.Equal(new byte[] { 2 }, data);
			Assert.Equal(-1, sb.ReadCommandDataNByteAddressMode(0x50, new byte[] { 1 }, 2, out data, 1));
			Assert.Equal(-10, sb.ReadCommandData(0x52, 0, 1, out data));
			Assert.Empty(data);
		}

		[Fact]
		public void SidebandCccStateRoundTrips()
		{
			Sideband sb = Boards.Connect(Board).Sidebands[0];
			sb.PecEnable = true;
			sb.IbiHeaderEnable = true;
			Assert.True(sb.PecEnable && sb.IbiHeaderEnable);

			// GETSTATUS: enabled events in bits 15:8, HID in 7:4, waiting IBIs in 3:0.
			Assert.Equal(0, sb.SendCCCSetHidB(5));
			Assert.Equal(0, sb.SendCCCGetStatusD(0x50, out ushort status));
			Assert.Equal(0x0B51, status);
			Assert.Equal(0, sb.SendCCCDevCapD(0x51, out ushort cap));
			Assert.Equal(0x1234, cap);

			// A target without a dynamic address no longer answers direct CCCs until SETAASA.
			Assert.Equal(0, sb.SendCCCRstDaaD(0x50));
			Assert.Equal(-10, sb.SendCCCGetStatusD(0x50, out status));
			Assert.Equal(0, sb.SendCCCGetStatusD(0x51, out status));
			Assert.Equal(0, sb.SendCCCSetAasaB());
			Assert.Equal(0, sb.SendCCCGetStatusD(0x50, out status));
		}

		[Fact]
		public void SidebandIbiIsDeliveredOnlyWhileEnabled()
		{
			Sideband sb = Boards.Connect(Board).Sidebands[0];
			Assert.Equal(0, sb.SendCCCDisecD(0x50, 0x01));
			Assert.Equal(-16, sb.GetIbiData(out byte slv, out byte[] data));
			Assert.Equal(0, sb.SendCCCGetStatusD(0x50, out ushort status));
			Assert.Equal(0x0A01, status);
			Assert.Equal(0, sb.SendCCCEnecB(0x01));
			Assert.Equal(0, sb.GetIbiData(out slv, out data));
			Assert.Equal(0x50, slv);
			Assert.Equal(new byte[] { 0xAA, 0xBB }, data);
			Assert.Equal(-16, sb.GetIbiData(out slv, out data));
		}

		[Fact]
		public void SidebandDevCtrlRegistersReadBackThroughSendCcc()
		{
			Sideband sb = Boards.Connect(Board).Sidebands[0];
			Assert.Equal(0, sb.SendCCCDevCtrlReg1(Sideband.DevCtrlAddrMask.Unicast, 0x51, 4, new byte[] { 1, 2 }));
			// The board's own result is returned: no target at 0x52, then a good send after that failure.
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, sb.SendCCCDevCtrlReg1(Sideband.DevCtrlAddrMask.Unicast, 0x52, 0, new byte[] { 1 }));
			Assert.Equal(0, sb.SendCCCDevCtrlReg0(Sideband.DevCtrlAddrMask.Boardcast, 1, 0, new byte[] { 3, 4 }));
			Assert.Equal(-1, sb.SendCCCDevCtrlReg0(Sideband.DevCtrlAddrMask.Unicast, 0, 0x50, new byte[17]));
			Assert.Equal(0, sb.SendCCCDevCtrlReg1(Sideband.DevCtrlAddrMask.Unicast, 0x51, 8, new byte[] { 5 }));
			Assert.Equal(-1, sb.SendCCCDevCtrlReg0(Sideband.DevCtrlAddrMask.Unicast, 0, 0x50, new byte[0]));

			byte direct = (byte)(Sideband.CccCode.DevCtrl | Sideband.CccCode.Direct);
			var arg = new Wrapper.SidebandCCCArg { devCtrlB0 = 0x01, devCtrl1AdrOfs = 3 };
			Assert.Equal(0, sb.SendCCC(direct, 0x51, arg));
			Assert.Equal(new byte[] { 0, 1, 2, 0 }, arg.devCtrl1Data.Take(4));
			arg = new Wrapper.SidebandCCCArg();
			Assert.Equal(0, sb.SendCCC(direct, 0x50, arg));
			Assert.Equal(new byte[] { 0, 3, 4, 0 }, arg.devCtrl1Data.Take(4));
			// Register 1 of 0x50 was not reached by the unicast write.
			arg = new Wrapper.SidebandCCCArg { devCtrlB0 = 0x01, devCtrl1AdrOfs = 4 };
			Assert.Equal(0, sb.SendCCC(direct, 0x50, arg));
			Assert.Equal(0, arg.devCtrl1Data[0]);
		}
	}
}
