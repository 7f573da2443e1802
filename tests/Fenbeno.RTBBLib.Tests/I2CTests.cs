using System.Linq;
using Fenbeno.RTBBLib;
using Xunit;
using Mode = Fenbeno.RTBBLib.I2C.ApproximatingMode;
using PMBusItem = Fenbeno.RTBBLib.Wrapper.Bridgeboard.PMBusGrpCmdItem;

namespace Fenbeno.RTBBLib.Tests
{
	public class I2CTests
	{
		/// <summary>
		/// One bus with slaves 0x20 and 0x50; capability = 400, 100 and customized unless given.
		/// </summary>
		private static Bridgeboard Board(string extra = "") =>
			Boards.Connect("[board]\nDevicePath=i2c0\nI2CCount=1\nSMBusCount=1\nI2CSlaves.0=0x50,0x20\n" + extra);

		[Fact]
		public void I2C_WriteThenReadBackAtRegister()
		{
			I2C i2c = Board().I2Cs[0];
			Assert.Equal(0, i2c.Write(0x50, 0x1234, new byte[] { 1, 2, 3 }, 2));
			byte[] data = null;
			Assert.Equal(0, i2c.Read(0x1234, ref data, 2, 3));
			Assert.Equal(new byte[] { 1, 2, 3 }, data);
			Assert.Equal(0x50, i2c.DefaultSlaveAddress);

			// A second enumerator's connection to the same device reads what the first one wrote.
			data = null;
			Assert.Equal(0, new Enumerator().Bridgeboards[0].I2Cs[0].Read(0x50, 0x1234, ref data, 2, 3));
			Assert.Equal(new byte[] { 1, 2, 3 }, data);
		}

		[Fact]
		public void I2C_PecRoundTripWhenTheBusRunsPec_AndMismatchGivesMinus43()
		{
			Bridgeboard bb = Board();
			I2C i2c = bb.I2Cs[0];
			var t = new I2CTranscation { SlaveAddr = 0x50, Cmd = 0x10, DataLength = 2 };
			t.Data[0] = 0xAA;
			t.Data[1] = 0xBB;
			// Without PEC on the bus the slave stores the write's PEC as a data byte, and it does not
			// match the PEC of the read transfer.
			Assert.Equal(0, i2c.WriteWithPEC(t));
			Assert.Equal(-43, i2c.ReadWithPEC(t));
			Assert.Equal(-43, i2c.Status);

			bb.SMBuses[0].PecEnable = true;
			Assert.Equal(0, i2c.WriteWithPEC(t));
			t.Data[0] = t.Data[1] = 0;
			Assert.Equal(0, i2c.ReadWithPEC(t));
			Assert.Equal(new byte[] { 0xAA, 0xBB }, t.Data.Take(2));
			// A write whose last byte is not the PEC is refused by the slave.
			Assert.True(i2c.Write(0x50, 0x10, new byte[] { 1, 2, 3 }) < 0);
		}

		[Fact]
		public void I2C_AbsentSlave_NegativeStatus_OrExceptionWhenThrowable()
		{
			I2C i2c = Board().I2Cs[0];
			byte[] data = new byte[2];
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, i2c.Read(0x51, 0, ref data));
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, i2c.Write(0x51, 0, data));
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, i2c.Status);
			i2c.Throwable = true;
			var e = Assert.Throws<BridgeboardException>(() => i2c.Write(0x51, 0, data));
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, e.ErrorCode);
		}

		[Fact]
		public void I2C_ScanListsTheSlaves()
		{
			Bridgeboard bb = Board();
			Assert.Equal(0, bb.I2Cs[0].ScanSlaveDevice(out byte[] address));
			Assert.Equal(new byte[] { 0x20, 0x50 }, address);
			Assert.Equal(0, bb.SMBuses[0].ScanSlaveDevice(out address));
			Assert.Equal(new byte[] { 0x20, 0x50 }, address);
		}

		[Fact]
		public void I2C_Frequency_ExactOrCustomized()
		{
			I2C i2c = Board("I2CMaxFrequency=1000\n").I2Cs[0];
			Assert.Equal(new[] { 400, 100 }, i2c.SupportedFrequency);
			Assert.True(i2c.SupportCustomizedFrequency);
			Assert.Equal(1000, i2c.MaxFrequency);
			i2c.Frequency = 400;
			Assert.Equal(400, i2c.Frequency);
			i2c.Frequency = 333;
			Assert.Equal(333, i2c.Frequency);
			i2c.Throwable = true;
			Assert.Throws<BridgeboardException>(() => i2c.Frequency = 2000);
			Assert.Equal(333, i2c.Frequency);
		}

		[Theory]
		[InlineData(Mode.BelowEqual, 200, 100)]
		[InlineData(Mode.BelowEqual, 50, 100)]
		[InlineData(Mode.Nearest, 200, 100)]
		[InlineData(Mode.AboveEqual, 200, 400)]
		[InlineData(Mode.AboveEqual, 5000, 1000)]
		public void I2C_Frequency_ApproximatedWithoutCustomizedSupport(Mode mode, int asked, int runs)
		{
			// 400, 100 and 1000 kHz, no customized rate.
			I2C i2c = Board("I2CFreqCapability=0x403\n").I2Cs[0];
			i2c.FrequencyMode = mode;
			i2c.Frequency = asked;
			Assert.Equal(0, i2c.Status);
			Assert.Equal(runs, i2c.Frequency);
		}

		[Fact]
		public void I2CAbnormal_FrequencyAndHeldWriteRead()
		{
			Bridgeboard bb = Board();
			I2CAbnormal abn = bb.I2CAbnormal;
			Assert.Equal(new[] { 400, 100 }, abn.SupportedFrequency);
			abn.Frequency = 300;
			Assert.Equal(400, abn.Frequency);
			abn.Frequency = 250;
			Assert.Equal(100, abn.Frequency);

			// The abnormal controller drives bus 0's lines.
			Assert.Equal(0, abn.WriteHold(0x50, 0x40, new byte[] { 7, 8 }, 1, -1, 3, 10, true, false, true, false));
			var t = new I2CTranscation { SlaveAddr = 0x50, Cmd = 0x40, DataLength = 2 };
			var hold = new I2CAbnormalHoldParam { HoldStartBit = 15, HoldTime = 5, holdEnable_SCL = true };
			Assert.Equal(0, abn.ReadHold(t, hold));
			Assert.Equal(new byte[] { 7, 8 }, t.Data.Take(2));
			byte[] data = null;
			Assert.Equal(0, bb.I2Cs[0].Read(0x50, 0x40, ref data, 1, 2));
			Assert.Equal(new byte[] { 7, 8 }, data);
			// A negative start bit reaches the board as a large number, past the data.
			hold.HoldStartBit = -1;
			Assert.Equal(Bridgeboard.RT_BB_BAD_PARAMETER, abn.ReadHold(t, hold));
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, abn.WriteHold(0x51, 0, new byte[1], 1, 1, 0, 1, true, true, false, false));
		}

		[Fact]
		public void SMBus_RoundTrips()
		{
			SMBus smb = Board().SMBuses[0];
			Assert.Equal(0, smb.WriteByte(0x50, 0x01, 0x5A));
			smb.ReadByte(0x50, 0x01, out byte b);
			Assert.Equal(0x5A, b);
			smb.WriteWord(0x50, 0x02, 0x1234);
			smb.ReadWord(0x50, 0x02, out ushort w);
			Assert.Equal(0x1234, w);
			smb.ReadByte(0x50, 0x02, out b);
			Assert.Equal(0x34, b);
			smb.Write32(0x50, 0x10, 0xCAFEBABE);
			smb.Read32(0x50, 0x10, out uint d);
			Assert.Equal(0xCAFEBABE, d);
			smb.Write64(0x50, 0x20, 0x0102030405060708);
			smb.Read64(0x50, 0x20, out ulong q);
			Assert.Equal(0x0102030405060708UL, q);
			ushort pc = 0xBEEF;
			Assert.Equal(0, smb.ProcessCall(0x50, 0x30, ref pc));
			Assert.Equal(0xBEEF, pc);

			Assert.Equal(0, smb.BlockWrite(0x50, 0x40, new byte[] { 9, 8, 7 }));
			Assert.Equal(0, smb.BlockRead(0x50, 0x40, out byte[] block));
			Assert.Equal(new byte[] { 9, 8, 7 }, block);
			byte[] io = { 4, 5 };
			Assert.Equal(0, smb.BlockWriteReadProcessCall(0x50, 0x48, ref io));
			Assert.Equal(new byte[] { 4, 5 }, io);

			// Send byte sets the register pointer; receive byte reads there.
			smb.SendByte(0x50, 0x01);
			smb.ReceiveByte(0x50, out b);
			Assert.Equal(0x5A, b);
			Assert.Equal(0, smb.QuickCommand(0x20, false));
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, smb.QuickCommand(0x21, false));
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, smb.Status);

			// With no rate reported there is none to snap to, and the setter reports it in Status.
			smb = Board("I2CFreqCapability=0\n").SMBuses[0];
			smb.FrequencyMode = SMBus.ApproximatingMode.AboveEqual;
			smb.Frequency = 400;
			Assert.Equal(-1, smb.Status);
		}

		[Fact]
		public void SMBus_PecEnableIsKept_AndTransfersStillRoundTrip()
		{
			SMBus smb = Board().SMBuses[0];
			Assert.False(smb.PecEnable);
			smb.PecEnable = true;
			Assert.True(smb.PecEnable);
			smb.WriteWord(0x50, 0x02, 0xA55A);
			Assert.Equal(0, smb.ReadWord(0x50, 0x02, out ushort w));
			Assert.Equal(0xA55A, w);
		}

		[Fact]
		public void PMBus_ExtendedCommandAndGroupCommand_AndAlert()
		{
			SMBus smb = Board("SMBusAlert.0=0x50\n").SMBuses[0];
			smb.ExtCmd = 0xFE;
			smb.ExtCmdEnable = true;
			Assert.Equal(0xFE, smb.ExtCmd);
			smb.ExtCmd = 0xFF;
			Assert.True(smb.ExtCmdEnable);

			var items = new[] { Item(0x50, 0x21, 0x11, 0x22), Item(0x20, 0x22, 0x33) };
			Assert.Equal(0, smb.PMBusGroupCommand(items));
			smb.ReadWord(0x50, 0x21, out ushort w);
			Assert.Equal(0x2211, w);
			smb.ReadByte(0x20, 0x22, out byte b);
			Assert.Equal(0x33, b);
			// One absent slave fails the whole group, so nothing is written.
			items = new[] { Item(0x50, 0x21, 0x99), Item(0x21, 0x22, 0x44) };
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, smb.PMBusGroupCommand(items));
			smb.ReadByte(0x50, 0x21, out b);
			Assert.Equal(0x11, b);

			Assert.Equal(0, smb.GetAlertResponseAddress(out byte adr));
			Assert.Equal(0x50, adr);
			Assert.True(smb.GetAlertResponseAddress(out adr) < 0);
		}

		private static PMBusItem Item(byte adr, byte cmd, params byte[] bytes)
		{
			var item = new PMBusItem { dev_adr = adr, command = cmd, data = new byte[256], len = (byte)bytes.Length };
			bytes.CopyTo(item.data, 0);
			return item;
		}
	}
}
