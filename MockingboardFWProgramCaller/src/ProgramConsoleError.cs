/*
 * Wraps a downloader exit code as an exception that carries both the code and a readable name. The
 * constructor looks the code up in KnownErrors through CodeToString and falls back to a
 * hex-formatted UNKNOWN_ERRCODE string; ProgramCaller reads the same table to widen truncated Unix
 * exit codes.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace MockingboardFWProgramCaller
{
    public class ProgramConsoleError :  Exception
    {
        /// <summary>
        /// The 14 keys run consecutively upward from -0x20000000, so each has a distinct low byte,
        /// from 0x00 to 0x0D.
        /// </summary>
        internal static Dictionary<int, string> KnownErrors = new Dictionary<int, string>()
        {
            { -0x20000000, "PARSING_ERROR_FORMAT_WRONG" },
            { -0x1fffffff, "ENUMERATE_NO_BOARD" },
            { -0x1ffffffe, "FIND_NO_USB_PATH" },
            { -0x1ffffffd, "CONNECT_BOARD_FAIL" },
            { -0x1ffffffc, "HAS_NO_BOOTLOADER" },
            { -0x1ffffffb, "NOT_SUPPORT_BOARD" },
            { -0x1ffffffa, "REBOOT_FAIL" },
            { -0x1ffffff9, "NO_FILE" },
            { -0x1ffffff8, "INVALID_FILE" },
            { -0x1ffffff7, "FILE_CRC_WRONG" },
            { -0x1ffffff6, "WRONG_BOOTLOADER" },
            { -0x1ffffff5, "DRIVE_WRONG" },
            { -0x1ffffff4, "ACCESS_DENY" },
            { -0x1ffffff3, "HAS_NO_MEMORY" }
        };

        public ProgramConsoleError(int errCode)
        {
            ErrorCode = errCode;
            if (CodeToString(errCode, out string errStr))
            {
                ErrorString = errStr;
            }
            else
            {
                // Negative codes format in two's complement, so an unlisted -1 gives
                // UNKNOWN_ERRCODE_0xFFFFFFFF.
                ErrorString = string.Format("UNKNOWN_ERRCODE_0x{0:X}", errCode);
            }
        }

        public int ErrorCode { get;  }
        public string ErrorString { get;  }
        /// <summary>
        /// Builds a fresh list on each read: one error per table entry, then one with a random code
        /// not in the table, so the last item always takes the UNKNOWN_ERRCODE form.
        /// </summary>
        public static List<ProgramConsoleError> ExampleErrors
        {
            get
            {
                Random rand = new Random();
                int randErrCode = rand.Next();
                List<ProgramConsoleError> exampleErrors = KnownErrors.Select(pair => new ProgramConsoleError(pair.Key)).ToList();

                while (KnownErrors.ContainsKey(randErrCode))
                {
                    randErrCode = rand.Next();
                }

                exampleErrors.Add(new ProgramConsoleError(randErrCode));
                
                return exampleErrors;
            }
        }

        /// <summary>
        /// Returns whether code is in KnownErrors; the constructor uses the result to choose
        /// between the table name and the fallback.
        /// </summary>
        private static bool CodeToString(int code, out string errStr)
        {
            if (KnownErrors.TryGetValue(code, out string str))
            {
                errStr = str;
                return true;
            }
            else
            {
                errStr = str;
                return false;
            }
        }
    }
}
