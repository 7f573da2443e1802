/*
 * Holds the result of parsing a version 0 info block: category, version triple, text fields, file
 * paths, the raw bytes and the parse outcome. Setters are internal, so only the library fills
 * them. InfoFilePath is the exception, because the file-based parse sets it after the byte parse.
 */
using System;
using System.Collections.Generic;
using MockingboardFWInfoParser.Interfaces;

namespace MockingboardFWInfoParser.Infos
{
    public class FWInfoV0 : IFWInfo
    {
        public FWCategory FWCategory { get; internal set; }
        public Version Version { get; internal set; }
        public string Format { get; internal set; }
        public string Description { get; internal set; }
        public string Commit { get; internal set; }
        public string InfoFilePath { get; set; }
        public string BinFilePath { get; internal set; }
        public List<byte> RawData { get; internal set; }
        public ParsingError ParsingError { get; internal set; }

        internal FWInfoV0()
        {
            FWCategory = FWCategory.Unknown;
            Version = new Version(0, 0, 0);
            Format = "";
            Description = "";
            Commit = "";
            InfoFilePath = "";
            BinFilePath = "";
            RawData = new List<byte>();
            ParsingError = ParsingError.Success;
        }

        /// <summary>
        /// Used for early failures. Every field keeps its empty default, and only the error is
        /// recorded.
        /// </summary>
        internal FWInfoV0(ParsingError parsingError)
            : this()
        {
            ParsingError = parsingError;
        }
    }
}
