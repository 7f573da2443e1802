// Stand-in for the vendor's downloader RTWarblerboardDownloader.exe, which reboots a Mockingboard into
// its bootloader (-hid_path P -reboot) and then writes a firmware image to it (-file_path "F").
// The boards it sees are the [board] sections of the boards file the native RTBridgeBoard stand-in
// reads (RTBB_BOARDS, else rtbb_boards.cfg in the working directory), read with that stand-in's
// SimBoard; only their DevicePath lines matter here. It exits with 0 or with the matching code of ProgramConsoleError.KnownErrors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MockingboardFWProgramCaller;

static class Program
{
	static int Code(string name) => ProgramConsoleError.KnownErrors.First(e => e.Value == name).Key;

	static int Main(string[] args)
	{
		if (args.Length == 3 && args[0] == "-hid_path" && args[2] == "-reboot")
		{
			List<string> paths = DevicePaths();
			// Mono splits the command line with shell rules, which eat the backslashes of a Windows
			// device path (\\?\hid#...), so paths are compared without them.
			bool found = paths.Any(p => p.Replace("\\", "") == args[1].Replace("\\", ""));
			return paths.Count == 0 ? Code("ENUMERATE_NO_BOARD") : found ? 0 : Code("FIND_NO_USB_PATH");
		}
		if (args.Length != 2 || args[0] != "-file_path")
			return Code("PARSING_ERROR_FORMAT_WRONG");
		byte[] image;
		try
		{
			image = File.ReadAllBytes(args[1]);
		}
		catch (UnauthorizedAccessException)
		{
			return Code("ACCESS_DENY");
		}
		catch (IOException)
		{
			return Code("NO_FILE");
		}
		return image.Length == 0 ? Code("INVALID_FILE") : 0;
	}

	/// <summary>
	/// DevicePath of every [board] section; no boards file means no board.
	/// </summary>
	static List<string> DevicePaths()
	{
		return SimBoard.Load("board").Select(b => b.Get("DevicePath")).Where(p => p != null).ToList();
	}
}
