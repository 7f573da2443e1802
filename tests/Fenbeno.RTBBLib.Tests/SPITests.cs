using System.Linq;
using Fenbeno.RTBBLib;
using Xunit;

namespace Fenbeno.RTBBLib.Tests
{
	public class SPITests
	{
		// SPI: 400 kHz (bit 0), 1 MHz (bit 11), 2 MHz (bit 12), custom (bit 30) up to 20 MHz.
		const string Board = "[board]\nDevicePath=hid#spi\nVID=10703\nPID=34854\nSPICount=1\nSPIFreqCapability=0x40001801\nSPIMaxFrequency=20000000\nSPICSPins.0=3,4\n" +
			"SPMICount=1\nSPMISlaves.0=2,5\nSPMIFreqCapability=0x83\nSPMIMaxFrequency=20000\nSPMIIrq.0=2:0x10:0xAB,5:1:2\n" +
			"GPIOPinCount=40\nGPIOBitsType=32\nGPIOModeNames=In,Out,Alt\nGPIOPinName.3=LED\n";

		static SPITranscation Trans(int cmd, params byte[] data)
		{
			var t = new SPITranscation { Cmd = cmd, CmdLen = 2, DataLength = data.Length };
			data.CopyTo(t.Data, 0);
			return t;
		}

		[Fact]
		public void SpiSelectsFrequencyAndReadsBackWhatWasWrittenWithChipSelect()
		{
			SPI spi = Boards.Connect(Board.Replace("0x40001801", "0x1801")).SPIs[0];
			Assert.Equal(new[] { 400000, 1000000, 2000000 }, spi.SupportedFrequency);
			Assert.Equal(new[] { 3, 4 }, spi.CSPins);
			Assert.False(spi.SupportCustomizedFrequency);
			spi.FrequencyMode = SPI.ApproximatingMode.BelowEqual;
			spi.Frequency = 1500000;
			Assert.Equal(1000000, spi.Frequency);
			spi.FrequencyMode = SPI.ApproximatingMode.AboveEqual;
			spi.Frequency = 1500000;
			Assert.Equal(2000000, spi.Frequency);

			Assert.Equal(0, spi.ChipSelect(3));
			Assert.Equal(0, spi.Write(Trans(0x1234, 1, 2, 3), 3));
			var read = Trans(0x1234, 0, 0, 0);
			Assert.Equal(0, spi.Read(read, 3));
			Assert.Equal(0, spi.ChipUnselect(3));
			Assert.Equal(new byte[] { 1, 2, 3 }, read.Data.Take(3));

			// A bus that reports no rate has none to snap to, and the setter reports it in Status.
			spi = Boards.Connect(Board.Replace("0x40001801", "0")).SPIs[0];
			spi.Frequency = 1500000;
			Assert.Equal(-1, spi.Status);
		}

		[Fact]
		public void SpiCustomFrequencyIsKeptUpToTheMaximum()
		{
			SPI spi = Boards.Connect(Board).SPIs[0];
			Assert.True(spi.SupportCustomizedFrequency);
			Assert.Equal(20000000, spi.MaxFrequency);
			spi.Frequency = 1234567;
			Assert.Equal(1234567, spi.Frequency);
			spi.Frequency = 30000000;
			Assert.Equal(-1, spi.Status);
			Assert.Equal(1234567, spi.Frequency);
			spi.Throwable = true;
			Assert.Throws<BridgeboardException>(() => spi.Frequency = 0);
		}

		[Fact]
		public void SpiReadWriteReturnsTheOldBytesAndStoresTheNewOnes()
		{
			SPI spi = Boards.Connect(Board).SPIs[0];
			spi.Write(Trans(0x0100, 7, 8));
			var rw = Trans(0x0100, 9, 10);
			Assert.Equal(0, spi.ReadWrite(rw, 4, false));
			Assert.Equal(new byte[] { 7, 8 }, rw.Data.Take(2));
			var read = Trans(0x0100, 0, 0);
			spi.Read(read);
			Assert.Equal(new byte[] { 9, 10 }, read.Data.Take(2));
		}

		[Fact]
		public void SpiRejectsUnknownChipSelectPinsAndModes()
		{
			SPI spi = Boards.Connect(Board).SPIs[0];
			Assert.Equal(-1, spi.Write(Trans(0, 1), 5));
			Assert.Equal(-1, spi.ChipSelect(5));
			Assert.Equal(-1, spi.ChipUnselect(5, true));
			spi.Mode = SPI.SPIMode.CPHA1CPOL1;
			spi.Mode = (SPI.SPIMode)4;
			Assert.Equal(-1, spi.Status);
			Assert.Equal(SPI.SPIMode.CPHA1CPOL1, spi.Mode);
		}

		[Fact]
		public void SpmiRegistersInEachWidthShareTheSlaveMemory()
		{
			SPMI spmi = Boards.Connect(Board).SPMIs[0];
			Assert.Equal(0, spmi.RegWrite(2, 31, 0x55));
			Assert.Equal(0, spmi.RegRead(2, 31, out byte b));
			Assert.Equal(0x55, b);
			Assert.Equal(0, spmi.RegZeroWrite(2, 0xFF));
			spmi.RegRead(2, 0, out b);
			Assert.Equal(0x7F, b);
			Assert.Equal(0, spmi.RegWriteEx(2, 0x80, new byte[] { 1, 2, 3 }));
			Assert.Equal(0, spmi.RegReadEx(2, 0x7F, 3, out byte[] ex));
			Assert.Equal(new byte[] { 0, 1, 2 }, ex);
			Assert.Equal(0, spmi.RegWriteExLong(5, 0x1234, new byte[] { 7, 8 }));
			Assert.Equal(0, spmi.RegReadExLong(5, 0x1234, 2, out byte[] exl));
			Assert.Equal(new byte[] { 7, 8 }, exl);
			Assert.Equal(0, spmi.HLWrite(5, 0x1236, 2, new byte[] { 9 }));
			Assert.Equal(0, spmi.HLRead(5, 0x1233, 2, 5, out byte[] hl));
			Assert.Equal(new byte[] { 0, 7, 8, 9, 0 }, hl);
		}

		[Fact]
		public void SpmiRejectsAbsentSlavesAndOversizedTransfers()
		{
			SPMI spmi = Boards.Connect(Board).SPMIs[0];
			Assert.Equal(-10, spmi.RegWrite(3, 1, 1));
			Assert.Equal(-10, spmi.SendCommand(3, 0x10));
			Assert.Equal(-1, spmi.RegReadEx(2, 0, 17, out _));
			Assert.Equal(-1, spmi.RegReadExLong(2, 0, 9, out _));
			Assert.Equal(-1, spmi.HLRead(2, 0x100, 1, 1, out _));
			Assert.Throws<BridgeboardException>(() => spmi.RegWriteExLong(2, 0, new byte[9]));
		}

		[Fact]
		public void SpmiMultiReadWriteRunsEachPackWithItsOwnStatus()
		{
			SPMI spmi = Boards.Connect(Board).SPMIs[0];
			var write = new SPMITranscation { SlaveAddr = 2, AddrSize = 1, Addr = 0x40, DataLength = 2 };
			write.Data[0] = 0xAA;
			write.Data[1] = 0xBB;
			var packs = new[]
			{
				new SPMITranscationPack { RW = 0, Trans = write },
				new SPMITranscationPack { RW = 1, Trans = new SPMITranscation { SlaveAddr = 2, AddrSize = 1, Addr = 0x40, DataLength = 2 } },
				new SPMITranscationPack { RW = 1, Trans = new SPMITranscation { SlaveAddr = 9, AddrSize = 1, Addr = 0, DataLength = 1 } },
			};
			Assert.Equal(-10, spmi.MultiRW(ref packs));
			Assert.Equal(new[] { 0, 0, -10 }, new[] { packs[0].RC, packs[1].RC, packs[2].RC });
			Assert.Equal(new byte[] { 0xAA, 0xBB }, packs[1].Trans.Data.Take(2));
		}

		[Fact]
		public void SpmiScanFrequencyAndMaster()
		{
			SPMI spmi = Boards.Connect(Board).SPMIs[0];
			Assert.Equal(0, spmi.ScanSlaveDevice(out uint avail));
			Assert.Equal((1u << 2) | (1u << 5), avail);
			Assert.Equal(new[] { SpmiFreqMode.Safe, SpmiFreqMode.HS, SpmiFreqMode.Custom }, spmi.FreqModes);
			spmi.FreqMode = SpmiFreqMode.HS;
			Assert.Equal(SpmiFreqMode.HS, spmi.FreqMode);
			Assert.Equal(26000, spmi.FreqKHz);
			spmi.FreqKHz = 12345;
			Assert.Equal(SpmiFreqMode.Custom, spmi.FreqMode);
			Assert.Equal(12345, spmi.FreqKHz);
			spmi.FreqMode = SpmiFreqMode.LS;
			Assert.Equal(-18, spmi.Status);
			spmi.MasterAddr = 3;
			Assert.Equal(3, spmi.MasterAddr);
			Assert.Equal("SPMI", spmi.MasterName);
		}

		[Fact]
		public void SpmiIrqSlotsArriveOnlyAfterAPinIsRequested()
		{
			SPMI spmi = Boards.Connect(Board).SPMIs[0];
			spmi.CheckIRQPending(out byte pending);
			Assert.Equal(0, pending);
			Assert.Equal(-1, spmi.RequestIRQ(40));
			Assert.Equal(0, spmi.RequestIRQ(7));
			spmi.CheckIRQPending(out pending);
			Assert.Equal(2, pending);
			Assert.Equal(0, spmi.ReadIRQ(out SpmiIrqSlot[] slots));
			Assert.Equal(new[] { "2:16:171", "5:1:2" }, System.Array.ConvertAll(slots, s => s.SlaveID + ":" + s.Addr + ":" + s.DataValue));
			spmi.CheckIRQPending(out pending);
			Assert.Equal(0, pending);
		}

		[Fact]
		public void GpioPinsAndPortsLatchLevelsAndDirections()
		{
			GPIO gpio = Boards.Connect(Board).GPIO;
			Assert.Equal(40, gpio.PinCount);
			Assert.Equal(2, gpio.PortCount);
			Assert.Null(gpio.Pins[40]);
			GPIOPin pin = gpio.Pins[33];
			// A pin write, as a port write, leaves an input pin's level.
			pin.Value = true;
			pin.OpenDrain = true;
			Assert.False(pin.Value);
			Assert.True(pin.OpenDrain);
			Assert.False(pin.Dir);
			pin.Dir = true;
			pin.Value = true;
			Assert.True(pin.Value);
			pin.Dir = false;
			GPIOPort port = gpio.Ports[1];
			Assert.Equal(1, pin.Port);
			Assert.Equal(1 << 1, port.Value);
			port.Dir = 0xF0;
			port.Value = 0x3F;
			Assert.Equal(0x32, port.Value);
			Assert.Equal(0xF0, port.Dir);
			Assert.True(gpio.Pins[36].Dir);
			Assert.Null(gpio.Ports[2]);
		}

		[Fact]
		public void GpioNamesModesAndSelections()
		{
			GPIO gpio = Boards.Connect(Board).GPIO;
			GPIOPin pin = gpio.Pins[3];
			Assert.Equal("LED", pin.Name);
			Assert.Equal("GPIO4", gpio.Pins[4].Name);
			Assert.Equal(new[] { "In", "Out", "Alt" }, pin.ModeNames);
			Assert.Equal(new[] { "GPIO", "Alternate" }, pin.SelectionNames);
			pin.Mode = 2;
			pin.Selection = 1;
			Assert.Equal(2, pin.Mode);
			Assert.Equal(1, pin.Selection);
			pin.Mode = 3;
			Assert.Equal(-1, gpio.Status);
			gpio.Throwable = true;
			Assert.Throws<BridgeboardException>(() => pin.Selection = 2);
			Assert.Equal(2, pin.Mode);
		}
	}
}
