using System;
using System.IO;
using Fenbeno.RTBBLib;
using Xunit;

// The boards file is named by a process-wide environment variable, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenbeno.RTBBLib.Tests
{
	/// <summary>
	/// Writes a boards file for the native stand-in and points RTBB_BOARDS at it.
	/// </summary>
	public static class Boards
	{
		public static string Use(string text)
		{
			string path = Path.Combine(Path.GetTempPath(), "rtbb_" + Guid.NewGuid().ToString("N") + ".cfg");
			File.WriteAllText(path, text);
			Environment.SetEnvironmentVariable("RTBB_BOARDS", path);
			return path;
		}

		/// <summary>
		/// Uses the given boards file and connects to its first bridge board.
		/// </summary>
		public static Bridgeboard Connect(string text)
		{
			Use(text);
			return new Enumerator().Bridgeboards[0];
		}
	}
}
