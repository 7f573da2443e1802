using System.Collections.Generic;
using Fenbeno.RTBBLib;
using Xunit;
using IOType = Fenbeno.RTBBLib.IOConfig.IOConfigType;

namespace Fenbeno.RTBBLib.Tests
{
	/// <summary>
	/// GSOW, GSMW, IOConfig and BATCHCMD through the library's classes.
	/// </summary>
	public class BatchTests
	{
		// 48 MHz source: 5 MHz lies between the dividers 10 (4.8 MHz) and 9 (5.333 MHz).
		const string Board = "[board]\nDevicePath=batch0\nVID=10703\nPID=34816\nI2CCount=1\nI2CSlaves.0=0x50\nSPICount=1\nGPIOPinCount=8\nGPIOBitsType=8\n" +
			"GSOWCount=1\nGSMWCount=1\nGSSourceClock=48000000\nGSOWMaxCount=16\nGSMWMaxCount=8\nGSMWPinCount=4\n" +
			"IOVoltages.1=1200,1800,3300\nIOPorts.1=2\nBatchNopUs=0.25\n";

		static BatchCmdInfo Info(BATCHCMD batch)
		{
			batch.GetInfo(out BatchCmdInfo info);
			return info;
		}

		static sbyte Status(BATCHCMD batch)
		{
			batch.GetStatus(out sbyte status);
			return status;
		}

		[Fact]
		public void GsowClockFollowsEachModeAndASendOverTheMaximumIsRejected()
		{
			GSOW gsow = Boards.Connect(Board).GSOW;
			gsow.BaseClkMode = GSBaseClkMode.LessEqual;
			gsow.BaseClk = 5000000;
			Assert.Equal(4800000, gsow.BaseClk);
			gsow.BaseClkMode = GSBaseClkMode.AboveEqual;
			gsow.BaseClk = 5000000;
			Assert.Equal(5333333, gsow.BaseClk);
			gsow.BaseClkMode = GSBaseClkMode.Closest;
			gsow.BaseClk = 5200000;
			Assert.Equal(5333333, gsow.BaseClk);
			gsow.BaseClk = 5000000;
			Assert.Equal(4800000, gsow.BaseClk);
			// No divider reaches above the source clock.
			gsow.BaseClkMode = GSBaseClkMode.AboveEqual;
			gsow.BaseClk = 60000000;
			Assert.Equal(Bridgeboard.RT_BB_BAD_PARAMETER, gsow.Status);
			Assert.Equal(4800000, gsow.BaseClk);

			Assert.Equal(16, gsow.DataMaxCount);
			Assert.Equal(0, gsow.SendData(new ushort[16], 16));
			Assert.Equal(Bridgeboard.RT_BB_BUFFER_OVERFLOW, gsow.SendData(new ushort[17], 17));
			// The default length sends the whole array.
			Assert.Equal(0, gsow.SendData(new ushort[4]));
		}

		[Fact]
		public void GsmwHasItsOwnClockAndRefusesPinsOutsideItsMask()
		{
			Bridgeboard bb = Boards.Connect(Board);
			GSMW gsmw = bb.GSMW;
			Assert.Equal(4, gsmw.PinCount);
			Assert.Equal(0xF, gsmw.AllPinMask);
			gsmw.BaseClkMode = GSBaseClkMode.LessEqual;
			gsmw.BaseClk = 1000000;
			Assert.Equal(1000000, gsmw.BaseClk);
			Assert.Equal(48000000, bb.GSOW.BaseClk);

			var frame = new GSTranscation { Length = 8, Mask = 0x10 };
			Assert.Equal(Bridgeboard.RT_BB_GSMW_PIN_MASK_ERROR, gsmw.SendData(frame));
			frame.Mask = 0x3;
			Assert.Equal(0, gsmw.SendData(frame));
			gsmw.Throwable = true;
			frame.Length = 9;
			Assert.Equal(Bridgeboard.RT_BB_BUFFER_OVERFLOW, Assert.Throws<BridgeboardException>(() => gsmw.SendData(frame)).ErrorCode);

			GSOW none = Boards.Connect(Board.Replace("GSOWCount=1", "GSOWCount=0")).GSOW;
			Assert.Equal(-1, none.DataMaxCount);
			Assert.Equal(Bridgeboard.RT_BB_HARDWARE_NOT_SUPPORT, none.Status);
		}

		[Fact]
		public void IOConfigKeepsAListedVoltagePerPortAndRefusesOthers()
		{
			IOConfig io = Boards.Connect(Board).IOConfig;
			Assert.Equal(new List<int> { 1200, 1800, 3300 }, io.GetIOVoltageList(IOType.eRT_IOConfType_I2C, 1));
			Assert.Equal(1200, io.GetIOVoltage(IOType.eRT_IOConfType_I2C, 1));
			io.SetIOVoltage(IOType.eRT_IOConfType_I2C, 1, 3300);
			Assert.Equal(3300, io.GetIOVoltage(IOType.eRT_IOConfType_I2C, 1));
			Assert.Equal(1200, io.GetIOVoltage(IOType.eRT_IOConfType_I2C, 0));

			Assert.Equal(Bridgeboard.RT_BB_BAD_PARAMETER, Assert.Throws<BridgeboardException>(() => io.SetIOVoltage(IOType.eRT_IOConfType_I2C, 1, 2500)).ErrorCode);
			Assert.Equal(3300, io.GetIOVoltage(IOType.eRT_IOConfType_I2C, 1));
			Assert.Equal(Bridgeboard.RT_BB_BAD_PARAMETER, Assert.Throws<BridgeboardException>(() => io.GetIOVoltage(IOType.eRT_IOConfType_I2C, 2)).ErrorCode);
			Assert.Equal(Bridgeboard.RT_BB_HARDWARE_NOT_SUPPORT, Assert.Throws<BridgeboardException>(() => io.GetIOVoltageList(IOType.eRT_IOConfType_SPI, 0)).ErrorCode);
		}

		[Fact]
		public void BatchScriptWritesMemoryReadsAnI2CSlaveBranchesAndExits()
		{
			Bridgeboard bb = Boards.Connect(Board);
			Assert.Equal(0, bb.I2Cs[0].Write(0x50, 0x10, new byte[] { 0xA1, 0xA2, 0xA3, 0xA4 }));
			BATCHCMD batch = bb.BATCHCMD;
			batch.AllocMemory(1, out ushort counter);
			batch.AllocMemory(4, out ushort buffer);
			Assert.Equal(1, buffer);

			batch.PutWriteMemory(counter, new byte[] { 3 });
			ushort loop = (ushort)Info(batch).TotalCmdLength;
			batch.PutUnaryOp(counter, 2);
			batch.PutBneq(counter, 0xFF, 0, loop);
			// A raw write sets the register pointer; the raw read goes on from it.
			batch.PutI2CWriteFromData(0x50, new byte[] { 0x10 }, true, 0, 0, 0);
			batch.PutI2CRead2Memory(0x50, buffer, 4, true, 0, 0, 0);
			uint exit = Info(batch).TotalCmdLength;
			batch.PutExit();
			batch.PutWriteMemory(buffer, new byte[] { 0xEE });
			Assert.Equal(0, Status(batch));

			batch.Trigger();
			Assert.Equal(2, Status(batch));
			BatchCmdInfo info = Info(batch);
			Assert.Equal(exit, info.PC);
			Assert.Equal(0, info.Error);
			Assert.Equal(exit + 1 + 6, info.TotalCmdLength);
			batch.ReadMemory(counter, out byte[] mem, 5);
			Assert.Equal(new byte[] { 0, 0xA1, 0xA2, 0xA3, 0xA4 }, mem);
		}

		[Fact]
		public void PausedBatchWaitsAndAThrowableNackStopsTheRunThere()
		{
			BATCHCMD batch = Boards.Connect(Board).BATCHCMD;
			batch.PutWriteMemory(0, new byte[] { 1 });
			batch.PutI2CRead2Memory(0x51, 1, 1, false, 3, 10, 0);
			uint nack = Info(batch).TotalCmdLength;
			batch.PutI2CRead2Memory(0x51, 1, 1, true, 3, 10, 0);
			batch.PutWriteMemory(0, new byte[] { 2 });

			batch.SetPause(true);
			batch.Trigger();
			Assert.Equal(1, Status(batch));
			batch.ReadMemory(0, out byte[] mem, 1);
			Assert.Equal(0, mem[0]);

			batch.SetPause(false);
			Assert.Equal(-1, Status(batch));
			BatchCmdInfo info = Info(batch);
			Assert.Equal(nack, info.PC);
			Assert.Equal(Bridgeboard.RT_BB_NO_ACK, info.Error);
			batch.ReadMemory(0, out mem, 1);
			Assert.Equal(1, mem[0]);
		}

		[Fact]
		public void BatchDrivesGpioAndSpiAndComparesTheMovedValue()
		{
			Bridgeboard bb = Boards.Connect(Board);
			BATCHCMD batch = bb.BATCHCMD;
			batch.PutGpioSetDir(0, 0xF, 0xF);
			batch.PutGpioSetValue(0, 0xF, 0x5);
			batch.PutHLGpioSetSingleDir(6, true);
			batch.PutHLGpioSetSingleValue(6, true);
			batch.PutGpioReadValue2Memory(0, 0);
			batch.PutSpiRWFromData(new byte[] { 9, 8 }, 8, 0);
			batch.PutSpiRWFromData(new byte[] { 7, 6 }, 8, 0);
			batch.PutSMov(0);
			// Sbneq (5 bytes) skips Exit (1 byte) when the moved value is not 0x45.
			uint sbneq = Info(batch).TotalCmdLength;
			batch.PutSbneq(0xFF, 0x45, (ushort)(sbneq + 5 + 1));
			batch.PutExit();
			batch.PutUpdateMemory(0, new byte[] { 0xF0 }, new byte[] { 0x30 });
			batch.Trigger();

			Assert.Equal(sbneq + 5, Info(batch).PC);
			Assert.True(bb.GPIO.Pins[6].Value);
			batch.ReadMemory(0, out byte[] mem, 10);
			Assert.Equal(new byte[] { 0x45, 0, 0, 0, 0, 0, 0, 0, 9, 8 }, mem);
		}

		[Fact]
		public void WaitsThatCannotEndAndRunawayLoopsStopWithTimeout()
		{
			BATCHCMD batch = Boards.Connect(Board).BATCHCMD;
			batch.PutHLGpioReadUntilMatch(0, 1, 1, 10);
			batch.Trigger();
			Assert.Equal(Bridgeboard.RT_BB_BUS_TIMEOUT, Info(batch).Error);

			batch.Reset();
			batch.PutJump(0);
			batch.Trigger();
			Assert.Equal(Bridgeboard.RT_BB_BUS_TIMEOUT, Info(batch).Error);

			// 5 ms watchdog: the second 3 ms delay (at 6 + 5) passes it.
			batch.Reset();
			batch.PutTimeoutEnable(5, true);
			batch.PutDelayMs(3);
			batch.PutDelayMs(3);
			batch.PutNopDelayUs(1.1, out double real);
			Assert.Equal(1.0, real);
			batch.Trigger();
			Assert.Equal(11u, Info(batch).PC);
			Assert.Equal(-1, Status(batch));
		}

		[Fact]
		public void BadCommandsAreRefusedWhenPutAndResetFreesTheMemory()
		{
			BATCHCMD batch = Boards.Connect(Board).BATCHCMD;
			Assert.Equal(Bridgeboard.RT_BB_NO_DATA, Assert.Throws<BridgeboardException>(() => batch.Trigger()).ErrorCode);
			Assert.Equal(Bridgeboard.RT_BB_MEMORY_ACCESS_ERROR, Assert.Throws<BridgeboardException>(() => batch.PutWriteMemory(4095, new byte[2])).ErrorCode);
			Assert.Equal(Bridgeboard.RT_BB_BAD_PARAMETER, Assert.Throws<BridgeboardException>(() => batch.PutUpdateMemory(0, new byte[2], new byte[1])).ErrorCode);
			Assert.Equal(Bridgeboard.RT_BB_BAD_PARAMETER, Assert.Throws<BridgeboardException>(() => batch.PutUnaryOp(0, 3)).ErrorCode);
			batch.AllocMemory(4000, out ushort adr);
			Assert.Equal(Bridgeboard.RT_BB_NOMEM, Assert.Throws<BridgeboardException>(() => batch.AllocMemory(100, out adr)).ErrorCode);

			batch.PutExit();
			batch.Reset();
			Assert.Equal(0u, Info(batch).TotalCmdLength);
			batch.AllocMemory(100, out adr);
			Assert.Equal(0, adr);
		}
	}
}
