/*
 * Builds a firmware record filled with fixed sample values, so code that consumes IFWInfo can run
 * without reading any file. The parameterless constructor sets every field. The numbered
 * constructor chains to it and then changes only Format and Description. Unlike the parsed
 * records, every property here has a public setter.
 */
using System;
using System.Collections.Generic;
using MockingboardFWInfoParser.Interfaces;

namespace MockingboardFWInfoParser.Infos
{
    public class DemoInfo : IFWInfo
    {
        public DemoInfo()
        {
            FWCategory = FWCategory.Unknown;
            Version = new Version(1, 0, 0);
            Format = "Demo";
            Description = "Description";
            Commit = "abcd123";
            InfoFilePath = "InfoFilePath";
            BinFilePath = "BinFilePath";
            RawData = new List<byte>();
            ParsingError = ParsingError.Success;
        }

        public DemoInfo(int id)
            :this()
        {
            // The id is appended to both texts. For example, DemoInfo(2) gives Format "Demo #2"
            // and Description "Description #2".
            Format = String.Format("Demo #{0}", id);
            Description = String.Format("Description #{0}", id);
        }

        public FWCategory FWCategory { get; set; }
        public Version Version { get; set; }
        public string Format { get; set; }
        public string Description { get; set; }
        public string Commit { get; set; }
        public string InfoFilePath { get; set; }
        public string BinFilePath { get; set; }
        public List<byte> RawData { get; set; }
        public ParsingError ParsingError { get; set; }
    }
}
