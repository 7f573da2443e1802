/*
 * Returns canned DemoInfo records whatever the input is. Each single parse gives one record
 * numbered 0, and a folder parse gives records 0, 1 and 2.
 */
using System.Collections.Generic;
using MockingboardFWInfoParser.Interfaces;
using MockingboardFWInfoParser.Infos;

namespace MockingboardFWInfoParser.Parsers
{
    public class DemoParser : IFWParser
    {
        public IFWInfo Parse(string infoFilePath)
        {
            return new DemoInfo(0);
        }

        public List<IFWInfo> ParseFolder(string folderPath)
        {
            return new List<IFWInfo>()
            {
                new DemoInfo(0),
                new DemoInfo(1),
                new DemoInfo(2)
            };
        }

        public IFWInfo Parse(List<byte> infoRawData)
        {
            return new DemoInfo(0);
        }

        public IFWInfo Parse(Fenbeno.RTBBLib.BridgeboardInfo bbInfo)
        {
            return new DemoInfo(0);
        }
    }
}
