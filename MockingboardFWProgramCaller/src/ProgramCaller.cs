/*
 * Finds the single attached target board, reads its firmware information, and reflashes it by
 * running an external downloader executable twice. Refresh enumerates devices through
 * GetTargetBridgeBoard, then takes firmware info either from the enumeration record
 * (standard-firmware PIDs) or from a GetFWInfo command sent over the board's CFW channel. Program
 * expects a board such as Refresh returns; it stores the bin path in a field, then calls
 * CallProgramConsole to reboot the board into its bootloader and, only if that succeeds, to flash
 * the file. Failures these methods catch or detect are logged and returned as a ProgramCallerErr
 * code, with the library exception or downloader error attached where one exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RTLogger;
using System.IO;
using System.Diagnostics;
using Fenbeno.RTBBLib;
using MockingboardFWProgramCaller.Interfaces;
using MockingboardFWInfoParser;
using MockingboardFWInfoParser.Interfaces;

namespace MockingboardFWProgramCaller
{
    public class ProgramCaller : IProgramCaller
    {
        /// <summary>
        /// These are the four PIDs named by the constants below; a device must carry fenbenoVid and
        /// one of these to count as a target board.
        /// </summary>
        private static readonly IReadOnlyList<int> mockingboardPids =
            Array.AsReadOnly(new int[4] { mockingboardPidCfwUAC1_48KHZ, mockingboardPidCfwUAC2, mockingboardPidStdUAC1_48KHZ, mockingboardPidStdUAC2 });
        /// <summary>
        /// Receives the failure messages and is also handed to each MainParser this class creates.
        /// </summary>
        private ILogger logger;
        /// <summary>
        /// Set by Program before the two console calls and read by the StartProgram case of
        /// CallProgramConsole, so that case depends on Program having run first.
        /// </summary>
        private string binFilePath;
        /// <summary>
        /// Relative path of the downloader executable that CallProgramConsole launches.
        /// </summary>
        private string programConsolePath = ".\\RTWarblerboardDownloader\\RTWarblerboardDownloader.exe";
        const int fenbenoVid = 10703;
        /// <summary>
        /// The two Cfw PIDs get firmware info through GetFWInfoFromCfwCmd; the two Std PIDs are
        /// parsed from the enumeration record in Refresh.
        /// </summary>
        const int mockingboardPidCfwUAC1_48KHZ = 34854;
        const int mockingboardPidCfwUAC2 = 34855;
        const int mockingboardPidStdUAC1_48KHZ = 34856;
        const int mockingboardPidStdUAC2 = 34857;

        public ProgramCaller(ILogger existingLogger)
        {
            logger = existingLogger;
        }

        /// <summary>
        /// Input checks run before any device work, so a missing file returns FileNotFound even
        /// when bb is also null. The flash step is attempted only after the reboot invocation exits
        /// with code 0, and the first failing step's code, exception and console error are returned
        /// unchanged.
        /// </summary>
        public (ProgramCallerErr code, BridgeboardException bbEx, ProgramConsoleError pcEx) Program(Bridgeboard bb, string binFilePath)
        {
            string errPrefix = "ProgramCaller Program fail";
            ProgramCallerErr code = ProgramCallerErr.Success;
            ProgramConsoleError pcEx = null;
            BridgeboardException bbEx = null;

            if (!File.Exists(binFilePath))
            {
                logger.Error(errPrefix + ": bin file not found");
                return (ProgramCallerErr.FileNotFound, null, null);
            }

            // A failed Refresh leaves no board to program.
            if (bb == null)
            {
                logger.Error(errPrefix + ": no board");
                return (ProgramCallerErr.NoMockingboardFound, null, null);
            }

            // Stored so CallProgramConsole can build the -file_path argument; it stays set after
            // this call returns.
            this.binFilePath = binFilePath;

            (code, bbEx, pcEx) = CallProgramConsole(ProgramConsoleCmd.RebootToBootloader, bb);

            if (code != ProgramCallerErr.Success)
            {
                logger.Error(errPrefix);
                return (code, bbEx, pcEx);
            }

            (code, bbEx, pcEx) = CallProgramConsole(ProgramConsoleCmd.StartProgram, bb);

            if (code != ProgramCallerErr.Success)
            {
                logger.Error(errPrefix);
                return (code, bbEx, pcEx);
            }

            return (ProgramCallerErr.Success, null, null);
        }

        /// <summary>
        /// On an enumeration failure the board is null, with bbEx set only for RTBBErr; on a CFW
        /// command failure the found board is still returned with a null fwInfo, so a non-null bb
        /// alone does not mean success.
        /// </summary>
        public (ProgramCallerErr code, BridgeboardException bbEx, Bridgeboard bb, IFWInfo fwInfo) Refresh()
        {
            IFWInfo fwInfo = null;
            Bridgeboard bb = null;
            string errPrefix = "ProgramCaller Refresh fail";
            BridgeboardException bbEx = null;
            ProgramCallerErr code;

            (code, bbEx, bb) = GetTargetBridgeBoard();

            if (code != ProgramCallerErr.Success)
            {
                logger.Error(errPrefix);
                return (code, bbEx, bb, null);
            }

            if (bb.BridgeboardInfo.PID == mockingboardPidStdUAC1_48KHZ || bb.BridgeboardInfo.PID == mockingboardPidStdUAC2)
            {
                // Standard-firmware boards carry their version in the enumeration record, so no
                // device command is sent for them.
                fwInfo = new MainParser(logger).Parse(bb.BridgeboardInfo);
                
                // An unparseable version is only logged; the method still returns Success with the
                // parsed fwInfo.
                if (fwInfo.ParsingError == ParsingError.InvalidVersionFormat)
                {
                    logger.Information($"Found invalid standard fw version format. raw fw version value: \"{bb.BridgeboardInfo.FirmwareInfo}\".");
                }
            }
            else
            {
                (code, bbEx, fwInfo) = GetFWInfoFromCfwCmd(bb);

                if (code != ProgramCallerErr.Success)
                {
                    logger.Error(errPrefix);
                    return (code, bbEx, bb, fwInfo);
                }
            }

            return (ProgramCallerErr.Success, null, bb, fwInfo);
        }

        /// <summary>
        /// Creating the Enumerator lists the attached devices; BridgeboardInfos and Bridgeboards
        /// are read at the same index, so entry i of one is taken to describe entry i of the other.
        /// </summary>
        internal (ProgramCallerErr code, BridgeboardException bbEx, Bridgeboard bb) GetTargetBridgeBoard()
        {
            Bridgeboard returnedBB = null;
            string errPrefix = "ProgramCaller GetTargetBridgeBoard fail";
            int foundCount = 0;

            try
            {
                Enumerator enumerator = new Fenbeno.RTBBLib.Enumerator();

                for (int i = 0; i < enumerator.BridgeboardInfos.Length; i++)
                {
                    BridgeboardInfo bbInfo = enumerator.BridgeboardInfos[i];

                    if (bbInfo.VID == fenbenoVid && mockingboardPids.Contains(bbInfo.PID))
                    {
                        // may multiple found
                        returnedBB = enumerator.Bridgeboards[i];
                        foundCount++;
                    }
                }
            }
            catch (BridgeboardException ex)
            {
                // Library failures return RTBBErr and hand the exception back; any other exception
                // becomes UnknownErr, and only its message survives, in the log.
                errPrefix = string.Format("{0} by BridgeboardException. error code: \"{1}\", msg: \"{2}\"", errPrefix, ex.ErrorCode, ex.ErrorString);
                logger.Error(errPrefix);
                return (ProgramCallerErr.RTBBErr, ex, null);
            }
            catch (Exception ex)
            {
                errPrefix += ": \"" + ex.Message + "\"";
                logger.Error(errPrefix);
                return (ProgramCallerErr.UnknownErr, null, null);
            }

            // Exactly one match is required. Example: two boards with PIDs 34854 and 34857 give
            // foundCount 2 and MultiMockingboardsFound with a null board, even though returnedBB
            // holds the later one.
            if (foundCount == 0)
            {
                return (ProgramCallerErr.NoMockingboardFound, null, returnedBB);
            }
            else if (foundCount > 1)
            {
                return (ProgramCallerErr.MultiMockingboardsFound, null, null);
            }
            else if (returnedBB == null)
            {
                // Reached when the single match has a null Bridgeboards entry.
                return (ProgramCallerErr.NoMockingboardFound, null, returnedBB);
            }

            return (ProgramCallerErr.Success, null, returnedBB);
        }

        /// <summary>
        /// Sends command 0x300 (GetFWInfo) with an empty payload over the board's CFW channel and
        /// parses the reply bytes; exceptions are mapped to codes the same way as in
        /// GetTargetBridgeBoard.
        /// </summary>
        internal (ProgramCallerErr code, BridgeboardException bbEx, IFWInfo fwInfo) GetFWInfoFromCfwCmd(Bridgeboard bb)
        {
            IFWInfo fwInfo = null;
            string errPrefix = "ProgramCaller GetFWInfoFromCfwCmd fail";
            byte[] inBuff = new byte[0];
            byte[] outBuff = null;
            // Kept in a local because Transact takes the command by ref.
            int cmd = (int)MockingboardCfwCmd.GetFWInfo;

            try
            {
                MainParser parser = new MainParser(logger);

                bb.CFW.Transact(ref cmd, inBuff, out outBuff);
                // The reply array is copied into a List<byte> for the parser.
                fwInfo = parser.Parse(outBuff.ToList());
            }
            catch (BridgeboardException ex)
            {
                errPrefix = string.Format("{0} by BridgeboardException. error code: \"{1}\", msg: \"{2}\"", errPrefix, ex.ErrorCode, ex.ErrorString);
                logger.Error(errPrefix);
                return (ProgramCallerErr.RTBBErr, ex, null);
            }
            catch (Exception ex)
            {
                errPrefix += ": \"" + ex.Message + "\"";
                logger.Error(errPrefix);
                return (ProgramCallerErr.UnknownErr, null, null);
            }

            return (ProgramCallerErr.Success, null, fwInfo);
        }

        /// <summary>
        /// Runs the downloader once, synchronously, and maps its outcome: an exception while
        /// launching or waiting gives CallProcessFail, a non-zero exit code gives ProgramConsoleErr
        /// with a ProgramConsoleError, and exit code 0 gives Success.
        /// </summary>
        internal (ProgramCallerErr code, BridgeboardException bbEx, ProgramConsoleError pcEx) CallProgramConsole(ProgramConsoleCmd cmd, Bridgeboard bb)
        {
            string errPrefix = "ProgramCaller CallProgramConsole fail";
            using Process process = new Process();
            string devicePath = bb.BridgeboardInfo.DevicePath;
            bool redirectStdIo = false;
            ProgramCallerErr code;
            string args = "";

            switch (cmd)
            {
                case ProgramConsoleCmd.RebootToBootloader:

                    // Example: a device path P yields the argument string " -hid_path P -reboot".
                    args += " -hid_path " + devicePath;
                    args += " -reboot";
                    break;

                case ProgramConsoleCmd.StartProgram:

                    // Rejects an empty stored path without launching the downloader.
                    if (binFilePath.Length == 0)
                    {
                        code = ProgramCallerErr.InvalidBinFilePath;
                        logger.Error($"{errPrefix}: {code}");
                        return (code, null, null);
                    }

                    // The path is wrapped in double quotes so a path containing spaces reaches the
                    // downloader as one argument; this invocation passes only the file path, not
                    // the device path.
                    args += " -file_path \"" + binFilePath + "\"";
                    break;

                default:

                    // Reached only by a value outside the enum's two members, such as a cast
                    // integer.
                    code = ProgramCallerErr.UnknownProgramConsoleCmd;
                    logger.Error($"{errPrefix}: {code}");
                    return (code, null, null);
            }

            process.StartInfo.FileName = programConsolePath;
            process.StartInfo.Arguments = args;
            process.StartInfo.RedirectStandardOutput = redirectStdIo;
            process.StartInfo.RedirectStandardError = redirectStdIo;
            process.StartInfo.CreateNoWindow = true;

            if (redirectStdIo)
            {
                process.StartInfo.UseShellExecute = false;
            }

            try
            {
                process.Start();
                // Blocks with no timeout until the downloader exits; reading ExitCode below needs
                // the process to have exited.
                process.WaitForExit();
            }
            catch (Exception e)
            {
                logger.Error(errPrefix + ": call process fail, process exception: \"" + e.Message + "\"");
                return (ProgramCallerErr.CallProcessFail, null, null);
            }

            if (redirectStdIo)
            {
                string procStdOut = process.StandardOutput.ReadToEnd();

                if (procStdOut.Length > 0)
                {
                    logger.Debug("program console std output: " + procStdOut);
                }
            }

            if (redirectStdIo)
            {
                string procStdError = process.StandardError.ReadToEnd();

                if (procStdError.Length > 0)
                {
                    logger.Error("program console std error: " + procStdError);
                }
            }

            if (process.ExitCode != 0)
            {
                // Mono on Unix keeps only the low byte of an exit code; widen it back to the downloader's code.
                int widenedCode = ProgramConsoleError.KnownErrors.Keys.FirstOrDefault(k => Environment.OSVersion.Platform == PlatformID.Unix && (k & 0xff) == process.ExitCode);
                // Worked example on Unix: exit code 6 matches key -0x1ffffffa, whose low byte is
                // 0x06, so the error reads REBOOT_FAIL. Off Unix, or when no key matches,
                // FirstOrDefault yields 0 and the raw exit code is kept, so exit code 200 gives
                // UNKNOWN_ERRCODE_0xC8.
                ProgramConsoleError programConsoleError = new ProgramConsoleError(widenedCode != 0 ? widenedCode : process.ExitCode);

                logger.Error(errPrefix + ": program console error, \"" + programConsoleError.ErrorString + "\"");
                return (ProgramCallerErr.ProgramConsoleErr, null, programConsoleError);
            }

            return (ProgramCallerErr.Success, null, null);
        }
    }
}
