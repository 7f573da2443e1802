using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MockingboardFWInfoParser.Interfaces;
using MockingboardFWProgramCaller;
using MockingboardFWProgramCaller.Interfaces;
using Xunit;

// The boards file is named by a process-wide environment variable, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MockingboardFWProgramCaller.Tests
{
	public class ProgramCallerTests
	{
		const string CfwPath = @"\\?\hid#vid_29cf&pid_8826#cfw";
		readonly List<string> log = new List<string>();
		readonly string dir = Path.Combine(Path.GetTempPath(), "caller_" + Guid.NewGuid().ToString("N"));
		readonly ProgramCaller caller;

		public ProgramCallerTests()
		{
			Directory.CreateDirectory(dir);
			var logger = new RTLogger.RTLogger("caller tests");
			logger.Initialize(dir, "log");
			logger.LogEventHandlers += (s, e) => log.Add(e.Message);
			caller = new ProgramCaller(logger);
		}

		/// <summary>
		/// Writes the boards file for the native and downloader stand-ins and points RTBB_BOARDS at it.
		/// </summary>
		void Use(params string[] boards)
		{
			string path = Path.Combine(dir, "rtbb_boards.cfg");
			File.WriteAllText(path, string.Concat(boards));
			Environment.SetEnvironmentVariable("RTBB_BOARDS", path);
		}

		static string Board(int pid, string devicePath, string extra = "", int vid = 10703) =>
			$"[board]\nVendorName=Fenbeno\nBoardName=Mockingboard\nDevicePath={devicePath}\nVID={vid}\nPID={pid}\n{extra}\n";

		/// <summary>
		/// A Mockingboard with customized firmware answering CFW command 0x300 with a TDM 1.2.3 record.
		/// </summary>
		static string CfwBoard(string devicePath = CfwPath)
		{
			var r = new byte[128];
			r[1] = 2; r[2] = 1; r[3] = 2; r[4] = 3;
			Encoding.ASCII.GetBytes("UAC1 48K").CopyTo(r, 0x05);
			Encoding.ASCII.GetBytes("SRD").CopyTo(r, 0x7D);
			return Board(34854, devicePath, "Capability=0x800\nCFWVendor=Fenbeno\nCFWVersion=1\nCFWRecord=" + BitConverter.ToString(r));
		}

		string Bin(params byte[] image)
		{
			string path = Path.Combine(dir, "fw image.bin");
			File.WriteAllBytes(path, image);
			return path;
		}

		[Fact]
		public void Refresh_CfwMockingboard_ReadsInfoByCfwCommand()
		{
			Use(CfwBoard());

			var (code, bbEx, bb, fwInfo) = caller.Refresh();

			Assert.Equal(ProgramCallerErr.Success, code);
			Assert.Null(bbEx);
			Assert.Equal(CfwPath, bb.BridgeboardInfo.DevicePath);
			Assert.Equal(ParsingError.Success, fwInfo.ParsingError);
			Assert.Equal(FWCategory.TDM, fwInfo.FWCategory);
			Assert.Equal(new Version(1, 2, 3), fwInfo.Version);
			Assert.Equal("UAC1 48K", fwInfo.Format);
		}

		[Theory]
		[InlineData("2.4.6", ParsingError.Success, "2.4.6", false)]
		[InlineData("2.4b", ParsingError.InvalidVersionFormat, "2.0.0", true)]
		public void Refresh_StandardMockingboard_ReadsFirmwareInfoText(string text, ParsingError error, string version, bool logged)
		{
			Use(Board(34857, "std", "FirmwareInfo=" + text));

			var (code, _, bb, fwInfo) = caller.Refresh();

			Assert.Equal(ProgramCallerErr.Success, code);
			Assert.NotNull(bb);
			Assert.Equal(error, fwInfo.ParsingError);
			Assert.Equal(Version.Parse(version), fwInfo.Version);
			Assert.Equal(logged, log.Any(m => m.Contains("invalid standard fw version format") && m.Contains(text)));
		}

		[Theory]
		[InlineData(0, ProgramCallerErr.NoMockingboardFound)]
		[InlineData(1, ProgramCallerErr.MultiMockingboardsFound)]
		[InlineData(2, ProgramCallerErr.NoMockingboardFound)]
		public void Refresh_NeedsExactlyOneMockingboard(int setup, ProgramCallerErr error)
		{
			if (setup == 0)
				Use();
			else if (setup == 1)
				Use(CfwBoard(), Board(34856, "std", "FirmwareInfo=1.0.0"));
			else
				Use(Board(34854, "other", vid: 0x1234));

			var (code, bbEx, bb, fwInfo) = caller.Refresh();

			Assert.Equal(error, code);
			Assert.Null(bbEx);
			Assert.Null(bb);
			Assert.Null(fwInfo);
		}

		[Fact]
		public void Program_RebootsThenWritesImage()
		{
			Use(CfwBoard());
			var bb = caller.Refresh().bb;

			var (code, bbEx, pcEx) = caller.Program(bb, Bin(1, 2, 3));

			Assert.Equal(ProgramCallerErr.Success, code);
			Assert.Null(bbEx);
			Assert.Null(pcEx);
		}

		[Fact]
		public void Program_MissingBinFileOrBoard()
		{
			Use(CfwBoard());

			var (code, _, pcEx) = caller.Program(caller.Refresh().bb, Path.Combine(dir, "none.bin"));

			Assert.Equal(ProgramCallerErr.FileNotFound, code);
			Assert.Null(pcEx);

			// With no board attached, Refresh gives none to program.
			Use();
			(code, _, pcEx) = caller.Program(caller.Refresh().bb, Bin(1));
			Assert.Equal(ProgramCallerErr.NoMockingboardFound, code);
			Assert.Null(pcEx);
		}

		[Theory]
		[InlineData(true, "FIND_NO_USB_PATH", -0x1ffffffe)]
		[InlineData(false, "INVALID_FILE", -0x1ffffff8)]
		public void Program_DownloaderFailure_NamesTheError(bool boardMoved, string name, int exitCode)
		{
			Use(CfwBoard());
			var bb = caller.Refresh().bb;
			if (boardMoved)
				Use(CfwBoard("hid#vid_29cf&pid_8826#elsewhere"));

			var (code, _, pcEx) = caller.Program(bb, boardMoved ? Bin(1) : Bin());

			Assert.Equal(ProgramCallerErr.ProgramConsoleErr, code);
			Assert.Equal(name, pcEx.ErrorString);
			Assert.Equal(exitCode, pcEx.ErrorCode);
			Assert.Contains(log, m => m.Contains("\"" + name + "\""));
		}

		[Fact]
		public void ProgramConsoleError_UnknownExitCode_GetsHexName()
		{
			Assert.Equal("UNKNOWN_ERRCODE_0x5", new ProgramConsoleError(5).ErrorString);
		}
	}
}
