using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Fenbeno.RTBBLib;
using MockingboardFWInfoParser;
using MockingboardFWInfoParser.Interfaces;
using Xunit;

namespace MockingboardFWInfoParser.Tests
{
	public class ParserTests
	{
		readonly List<string> errors = new List<string>();
		readonly MainParser parser;
		readonly string dir = Path.Combine(Path.GetTempPath(), "fwinfo_" + Guid.NewGuid().ToString("N"));

		public ParserTests()
		{
			Directory.CreateDirectory(dir);
			var logger = new RTLogger.RTLogger("parser tests");
			logger.Initialize(dir, "log");
			logger.LogEventHandlers += (s, e) => { if (e.Level == RTLogger.LogLevel.Error) errors.Add(e.Message); };
			parser = new MainParser(logger);
		}

		/// <summary>
		/// A version 0 record: header version, category, version, format, description, commit, magic "SRD".
		/// </summary>
		public static byte[] Record(byte category, string format, string description, string commit, byte header = 0, string magic = "SRD")
		{
			var r = new byte[128];
			r[0] = header;
			r[1] = category;
			r[2] = 1; r[3] = 2; r[4] = 3;
			Encoding.ASCII.GetBytes(format).CopyTo(r, 0x05);
			Encoding.ASCII.GetBytes(description).CopyTo(r, 0x15);
			Encoding.ASCII.GetBytes(commit).CopyTo(r, 0x76);
			Encoding.ASCII.GetBytes(magic).CopyTo(r, 0x7D);
			return r;
		}

		[Fact]
		public void ParseFolder_ReadsEachRecordAndChecksItsImage()
		{
			string folder = Directory.CreateDirectory(Path.Combine(dir, "bins")).FullName;
			File.WriteAllBytes(Path.Combine(folder, "a.info"), Record(2, "UAC2 TDM", "Eight channel TDM", "abc1234"));
			File.WriteAllBytes(Path.Combine(folder, "a.bin"), new byte[] { 1 });
			File.WriteAllBytes(Path.Combine(folder, "b.info"), Record(1, "UAC1", "Offline", "def5678"));

			var infos = parser.ParseFolder(folder).OrderBy(i => i.InfoFilePath).ToList();

			Assert.Equal(2, infos.Count);
			IFWInfo a = infos[0], b = infos[1];
			Assert.Equal(ParsingError.Success, a.ParsingError);
			Assert.Equal(FWCategory.TDM, a.FWCategory);
			Assert.Equal(new Version(1, 2, 3), a.Version);
			Assert.Equal("UAC2 TDM", a.Format);
			Assert.Equal("Eight channel TDM", a.Description);
			Assert.Equal("abc1234", a.Commit);
			Assert.Equal(Path.Combine(folder, "a.bin"), a.BinFilePath);
			Assert.Equal(128, a.RawData.Count);
			Assert.Equal(ParsingError.BinFileNotFound, b.ParsingError);
			Assert.Equal("Offline", b.Description);
		}

		[Fact]
		public void MissingInfoFileAndFolder()
		{
			string missing = Path.Combine(dir, "none.info");
			IFWInfo info = parser.Parse(missing);
			Assert.Equal(ParsingError.InfoFileNotFound, info.ParsingError);
			Assert.Equal(missing, info.InfoFilePath);

			Assert.Null(parser.ParseFolder(Path.Combine(dir, "no folder")));
			Assert.Contains(errors, m => m.StartsWith("ParseFolder fail"));
		}

		[Theory]
		[InlineData(100, 0, "SRD", ParsingError.InvalidMagicCode)]
		[InlineData(128, 0, "SRX", ParsingError.InvalidMagicCode)]
		[InlineData(128, 1, "SRD", ParsingError.UnknownHeaderVersion)]
		public void Parse_RejectsBadRecords(int length, byte header, string magic, ParsingError error)
		{
			var raw = Record(0, "F", "D", "C", header, magic).Take(length).ToList();

			IFWInfo info = parser.Parse(raw);

			Assert.Equal(error, info.ParsingError);
			Assert.Equal(FWCategory.Unknown, info.FWCategory);
			Assert.Equal(length, info.RawData.Count);
		}

		[Theory]
		[InlineData("1.2.3", ParsingError.Success, FWCategory.StandardMockingboard, "1.2.3")]
		[InlineData("1.2", ParsingError.InvalidVersionFormat, FWCategory.Unknown, "1.2.0")]
		[InlineData("1.x.3", ParsingError.InvalidVersionFormat, FWCategory.Unknown, "1.0.3")]
		public void Parse_StandardBoardVersionText(string text, ParsingError error, FWCategory category, string version)
		{
			var bbInfo = new BridgeboardInfo { PID = 34857, FirmwareInfo = text };

			IFWInfo info = parser.Parse(bbInfo);

			Assert.Equal(error, info.ParsingError);
			Assert.Equal(category, info.FWCategory);
			Assert.Equal(Version.Parse(version), info.Version);
		}
	}
}
