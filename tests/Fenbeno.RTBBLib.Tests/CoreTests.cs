using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Fenbeno.RTBBLib.Tests
{
	/// <summary>
	/// Enumerating, connecting, board info, detach, Helper, CFW, isolated boards and the PEC.
	/// </summary>
	public class CoreTests
	{
		const string Record = "0000010203554143315f34384b00000000000000004261636b67726f756e6420616c776179732d6f6e2073616d706c6500000000000000000000000000000000"
			+ "00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000035653166306332535244";

		const string Mock = "[board]\nVendorName=Fenbeno\nBoardName=Fenbeno Mockingboard\nFirmwareInfo=1.2.3\n"
			+ "DevicePath=\\\\?\\hid#vid_29cf&pid_8826#mb0\nVID=10703\nPID=34854\nSerialNumber=0x10001\nCapability=0x809\n"
			+ "I2CCount=1\nCFWVendor=Fenbeno\nCFWVersion=0x0102\nCFWRecord=" + Record + "\n";

		const string Bridge = "[board]\nVendorName=Fenbeno\nBoardName=Fenbeno Bridgeboard\nControllerName=FB32F407\n"
			+ "DevicePath=bb0\nVID=10703\nPID=34816\nCapability=0x160D\nGPIOPinCount=16\nI2CCount=2\nSPICount=1\n"
			+ "SMBusCount=2\nI3CCount=1\nSPMICount=1\nI2CSlaves.0=0x50,0x51\nI2CSlaves.1=0x20\n";

		const string Iso = "[isoboard]\nVendorName=Fenbeno\nBoardName=Fenbeno Isoboard\nDevicePath=iso0\nVID=10703\nPID=34880\n"
			+ "FirmwareName=Isoboard\nFirmwareVersion=0x0100\nI2CCount=1\nI2CSlaves.0=0x50\n"
			+ "[isoboard]\nBoardName=Other Isoboard\nDevicePath=iso1\n";

		static byte[] Hex(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

		[Fact]
		public void Enumerate_AllByCapabilityAndByName()
		{
			Boards.Use(Mock + Bridge + Iso);
			Assert.Equal(new[] { "Fenbeno Mockingboard", "Fenbeno Bridgeboard" }, new Enumerator().BridgeboardInfos.Select(i => i.BoardName));
			Assert.Equal(2, new Enumerator(0).BridgeboardInfos.Length);
			BridgeboardInfo[] cfw = new Enumerator(Bridgeboard.RT_BBCAP_CUSTOMIZED_COMMAND | Bridgeboard.RT_BBCAP_I2C).BridgeboardInfos;
			Assert.Equal("Fenbeno Mockingboard", cfw.Single().BoardName);
			Assert.Empty(new Enumerator(Bridgeboard.RT_BBCAP_CUSTOMIZED_COMMAND | Bridgeboard.RT_BBCAP_SPI).BridgeboardInfos);
			Assert.Equal("bb0", new Enumerator("Bridgeboard").BridgeboardInfos.Single().DevicePath);
			Assert.Single(new Enumerator("Fenbeno Bridgeboard").BridgeboardInfos);
			Assert.Empty(new Enumerator("bridgeboard").BridgeboardInfos);

			// The file is read afresh for each enumerator; no file means no board.
			Boards.Use(Bridge);
			Assert.Single(new Enumerator().BridgeboardInfos);
			Environment.SetEnvironmentVariable("RTBB_BOARDS", Path.Combine(Path.GetTempPath(), "rtbb_none.cfg"));
			Assert.Empty(new Enumerator().BridgeboardInfos);
		}

		[Fact]
		public void Connect_ReadsInfoAndBuildsBuses()
		{
			Boards.Use(Mock + Bridge);
			Bridgeboard bb = new Enumerator().Bridgeboards[1];
			BridgeboardInfo info = bb.BridgeboardInfo;
			Assert.Equal("Fenbeno Bridgeboard", bb.Name);
			Assert.Equal("bb0", bb.DevicePath);
			Assert.Equal(("Fenbeno", "FB32F407", null, 10703, 34816, 0x160D, 16, 1), (info.VendorName, info.ControllerName, info.LibraryName, info.VID, info.PID, info.Capability, info.GPIOPinCount, info.IndexOfDevice));
			Assert.Equal(new[] { 2, 1, 2, 1, 1, 1 }, new[] { bb.I2Cs.Length, bb.SPIs.Length, bb.SMBuses.Length, bb.I3Cs.Length, bb.Sidebands.Length, bb.SPMIs.Length });

			// A filtered enumerator connects the board it lists, not the board at the same index of all boards.
			bb = new Enumerator("Bridgeboard").Bridgeboards[0];
			Assert.Equal(0, bb.I2Cs[1].ScanSlaveDevice(out byte[] slaves));
			Assert.Equal(new byte[] { 0x20 }, slaves);
			Assert.True(bb.Connected);

			Bridgeboard mb = new Enumerator().Bridgeboards[0];
			Assert.Equal(("\\\\?\\hid#vid_29cf&pid_8826#mb0", "1.2.3", 0x10001u), (mb.DevicePath, mb.BridgeboardInfo.FirmwareInfo, mb.BridgeboardInfo.SerialNumber));
			Assert.Equal(new[] { 1, 0, 0, 0, 0 }, new[] { mb.I2Cs.Length, mb.SPIs.Length, mb.SMBuses.Length, mb.I3Cs.Length, mb.SPMIs.Length });
		}

		[Fact]
		public void Detach_RaisesEventAndReconnectNeedsTheBoardBack()
		{
			string path = Boards.Use(Mock + Bridge);
			Bridgeboard bb = new Enumerator().Bridgeboards[1];
			Bridgeboard mb = new Enumerator().Bridgeboards[0];
			Bridgeboard detached = null;
			var raised = new ManualResetEventSlim();
			bb.DeattachEvnet += b => { detached = b; raised.Set(); };
			bool otherRaised = false;
			mb.DeattachEvnet += b => otherRaised = true;
			Assert.True(bb.Reconnect());

			File.WriteAllText(path, Mock);
			Assert.True(raised.Wait(2000));
			Assert.Same(bb, detached);
			Assert.False(bb.Connected);
			Assert.False(bb.Reconnect());
			Assert.True(mb.Connected);
			Assert.False(otherRaised);
			// Calls on a detached board fail with the USB error.
			Assert.Equal(Bridgeboard.RT_BB_USB_COMMUNICATION_FAILED, bb.CFW.CheckFirmwareVendor("Fenbeno"));

			// Back in the file it stays detached until Reconnect; then it works and can detach again.
			File.WriteAllText(path, Mock + Bridge);
			Assert.False(bb.Connected);
			Assert.True(bb.Reconnect());
			Assert.True(bb.Connected);
			raised.Reset();
			File.WriteAllText(path, "");
			Assert.True(raised.Wait(2000));
			Assert.False(mb.Connected);
		}

		[Fact]
		public void Helper_TextsVersionsAndApiList()
		{
			Assert.Equal("no acknowledge; failed to access device", Helper.GetErrorMsg(Bridgeboard.RT_BB_NO_ACK));
			Assert.Equal("operation success", Helper.GetErrorMsg(0));
			Assert.Equal("timeout", Helper.GetErrorMsg(Bridgeboard.RT_BB_BUS_TIMEOUT));
			Assert.StartsWith("When start with Repeated Start", Helper.GetErrorMsg(Bridgeboard.RT_BB_I3C_PEC_SHOULD_NOT_EN));
			Assert.Contains("vendor", Helper.GetErrorMsg(Bridgeboard.RT_BB_VENDOR_DEFINIED_ERROR_END));
			Assert.Contains("undefined", Helper.GetErrorMsg(-46));
			Assert.Contains("undefined", Helper.GetErrorMsg(1));
			Assert.Equal("Hardware not support", new BridgeboardException(Bridgeboard.RT_BB_HARDWARE_NOT_SUPPORT).ErrorString);

			Helper.APIInfo[] apis = Helper.APIInfos;
			Assert.Contains(apis, a => a.Name == "CFW");
			Assert.All(apis, a => Assert.False(string.IsNullOrEmpty(a.Name)));
			Assert.Equal(apis.Length, apis.Select(a => a.Name).Distinct().Count());
			Assert.Equal(0x1000, Helper.WrapperVer);
			Assert.Equal(0, Helper.BBUtilVerCheck);
			Assert.True(Helper.CoreLibVer > 0 && Helper.BBUtilVer > 0);
		}

		[Fact]
		public void CFW_VendorVersionAndTransact()
		{
			CFW cfw = Boards.Connect(Mock).CFW;
			Assert.Equal("Fenbeno", cfw.FirmwareVendor);
			Assert.Equal(0x0102, cfw.FirmwareVersion);
			Assert.Equal(0, cfw.CheckFirmwareVendor("Fenbeno"));
			Assert.True(cfw.CheckFirmwareVendor("Other") < 0);

			int cmd = 0x300;
			Assert.Equal(0, cfw.Transact(ref cmd, new byte[0], out byte[] read));
			Assert.Equal(Hex(Record), read);
			cmd = 0x12;
			Assert.Equal(0, cfw.Transact(ref cmd, new byte[] { 1, 2, 3 }, out read));
			Assert.Equal(0x12, cmd);
			Assert.Equal(new byte[] { 1, 2, 3 }, read);

			var t = new CFWTranscation { Cmd = 0x300, DataLength = 2 };
			Assert.Equal(0, cfw.Transact(t));
			Assert.Equal(128, t.DataLength);
			Assert.Equal("SRD", new string(t.Data.Skip(0x7D).Take(3).Select(b => (char)b).ToArray()));

			// A board without the customized-command capability refuses, and read stays null.
			CFW plain = Boards.Connect(Bridge).CFW;
			cmd = 0x300;
			Assert.Equal(Bridgeboard.RT_BB_HARDWARE_NOT_SUPPORT, plain.Transact(ref cmd, new byte[0], out read));
			Assert.Null(read);
			plain.Throwable = true;
			Assert.Equal(Bridgeboard.RT_BB_HARDWARE_NOT_SUPPORT, Assert.Throws<BridgeboardException>(() => plain.FirmwareVendor).ErrorCode);
		}

		[Fact]
		public void IsoBoards_ByNamePingTransactAndAsBridge()
		{
			string path = Boards.Use(Bridge + Iso);
			Assert.Empty(new IsoEnumerator(new[] { "Fenbeno Bridgeboard" }).IsoBoardInfos);
			var isoEnum = new IsoEnumerator(new[] { "Fenbeno Isoboard", "Missing" });
			IsoboardInfo info = isoEnum.IsoBoardInfos.Single();
			Assert.Equal(("iso0", "Isoboard", 0x100, 34880), (info.DevicePath, info.FirmwareName, info.FirmwareVersion, info.PID));

			IsoBoard iso = isoEnum.Isoboards[0];
			Assert.Equal("Fenbeno Isoboard", iso.IsoboardInfo.BoardName);
			Assert.True(iso.Connected);
			int cmd = 7;
			Assert.Equal(0, iso.Transact(ref cmd, new byte[] { 9, 8 }, out byte[] read));
			Assert.Equal(7, cmd);
			Assert.Equal(new byte[] { 9, 8 }, read);
			var t = new CFWTranscation { Cmd = 5, DataLength = 1 };
			t.Data[0] = 0x42;
			Assert.Equal(0, iso.Transact(t));
			Assert.Equal((5, 1, (byte)0x42), (t.Cmd, t.DataLength, t.Data[0]));

			Bridgeboard asBridge = isoEnum.Bridgeboards[0];
			Assert.Equal(("Fenbeno Isoboard", 1), (asBridge.Name, asBridge.I2Cs.Length));
			Assert.True(asBridge.Connected);

			File.WriteAllText(path, Bridge);
			Assert.False(iso.Connected);
			// Transfers fail once the core library has noticed the board left.
			Assert.True(SpinWait.SpinUntil(() => iso.Transact(ref cmd, new byte[1], out read) < 0, 2000));
			Assert.Null(read);
		}

		[Fact]
		public void I2C_PecCoversAddressCommandAndData()
		{
			I2C i2c = Boards.Connect(Bridge).I2Cs[0];
			var t = new I2CTranscation { SlaveAddr = 0x50, Cmd = 0x10, DataLength = 3 };
			new byte[] { 1, 2, 3 }.CopyTo(t.Data, 0);
			Assert.Equal(0, i2c.WriteWithPEC(t));
			byte[] back = new byte[4];
			Assert.Equal(0, i2c.Read(0x50, 0x10, ref back));
			// CRC-8/SMBus (poly 0x07) of A0 10 01 02 03.
			Assert.Equal(0xDC, back[3]);

			// A read's PEC also covers the repeated address with the read bit: A0 10 A1 01 02 03.
			Assert.Equal(-43, i2c.ReadWithPEC(t));
			Assert.Equal(0, i2c.Write(0x50, 0x13, new byte[] { 0x44 }));
			Assert.Equal(0, i2c.ReadWithPEC(t));
		}
	}
}
