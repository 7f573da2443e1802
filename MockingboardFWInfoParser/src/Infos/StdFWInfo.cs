/*
 * Describes firmware on a standard mockingboard, which is recognised by product id rather than by
 * an info file. Its commit and paths stay "-", and only Version and the error fields are later set
 * from the device's version string.
 */
using System;
using System.Collections.Generic;
using MockingboardFWInfoParser.Interfaces;

namespace MockingboardFWInfoParser.Infos
{
    public class StdFWInfo : IFWInfo
    {
        /// <summary>
        /// Product ids that are compared against the bridgeboard's PID to choose this record type.
        /// Any other PID is reported as OutOfParsingRules.
        /// </summary>
        public const int MockingboardPidStdUAC1_48KHZ = 0x8828;
        public const int MockingboardPidStdUAC2 = 0x8829;
        public FWCategory FWCategory { get; internal set; }
        public Version Version { get; internal set; }
        public string Format { get; internal set; }
        public string Description { get; internal set; }
        public string Commit { get; internal set; }
        public string InfoFilePath { get; set; }
        public string BinFilePath { get; internal set; }
        public List<byte> RawData { get; internal set; }
        public ParsingError ParsingError { get; internal set; }

        internal StdFWInfo()
        {
            FWCategory = FWCategory.StandardMockingboard;
            Version = new Version(0, 0, 0);
            Format = "Standard mockingboard";
            Description = "Standard mockingboard";
            Commit = "-";
            InfoFilePath = "-";
            BinFilePath = "-";
            RawData = new List<byte>();
            ParsingError = ParsingError.Success;
        }
    }
}
