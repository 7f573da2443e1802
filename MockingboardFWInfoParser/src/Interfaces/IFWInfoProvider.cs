/*
 * Defines the read-only firmware record that parsers return. It also defines the parser contract,
 * with four entry points: one info file, every info file in a folder, raw bytes, or bridgeboard
 * details.
 */
using System;
using System.Collections.Generic;

namespace MockingboardFWInfoParser.Interfaces
{
    public interface IFWInfo
    {
        FWCategory FWCategory { get; }
        Version Version { get; }
        string Format { get; }
        string Description { get; }
        string Commit { get; }
        string InfoFilePath { get; }
        string BinFilePath { get; }
        List<byte> RawData { get; }
        ParsingError ParsingError { get; }
    }

    public interface IFWParser
    {
        IFWInfo Parse(string infoFilePath);
        List<IFWInfo> ParseFolder(string folderPath);
        IFWInfo Parse(List<byte> infoRawData);
        IFWInfo Parse(Fenbeno.RTBBLib.BridgeboardInfo bbInfo);
    }

}
