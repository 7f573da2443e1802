/*
 * Each public call creates a fresh FWInfoParserV0 with the logger given at construction and
 * returns its result unchanged. No parse state is kept between calls.
 */
using System.Collections.Generic;
using MockingboardFWInfoParser.Interfaces;
using RTLogger;
using MockingboardFWInfoParser.Parsers;

namespace MockingboardFWInfoParser
{
    public class MainParser : IFWParser
    {
        private ILogger logger;

        public MainParser(ILogger existingLogger)
        {
            logger = existingLogger;
        }

        public IFWInfo Parse(string infoFilePath)
        {
            return new FWInfoParserV0(logger).Parse(infoFilePath);
        }

        public IFWInfo Parse(List<byte> infoRawData)
        {
            return new FWInfoParserV0(logger).Parse(infoRawData);
        }

        public List<IFWInfo> ParseFolder(string folderPath)
        {
            return new FWInfoParserV0(logger).ParseFolder(folderPath);
        }

        /// <summary>
        /// Chooses a parser from the header version byte at index 0. A value of 0 gives the version
        /// 0 parser, and any other value gives null.
        /// </summary>
        private IFWParser GetProperParser(List<byte> infoRawData)
        {
            if (infoRawData[0] == 0)
            {
                return new FWInfoParserV0(logger);
            }

            return null;
        }

        public IFWInfo Parse(Fenbeno.RTBBLib.BridgeboardInfo bbInfo)
        {
            return new FWInfoParserV0(logger).Parse(bbInfo);
        }
    }
}
