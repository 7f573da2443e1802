/*
 * Plain data record for one parsed firmware file, filled by FWDownloaderViewModel and wrapped by
 * FWInfoViewModel. ParsingError holds the parser's result name as text, and IsDownloadEnabled
 * starts true only when that text is Success.
 */
using MockingboardFWInfoParser.Interfaces;
using System;

namespace Mockingboard_FW_Selector
{
    /// <summary>
    /// Represents a MockingboardBin file data core
    /// </summary>
    public class FWInfo
    { 
        public string  FWCategory {get; set;}
        public Version FWVersion {get; set;}
        public string  FWFormat {get; set;}
        public string  FWDescription {get; set;}
        public string  Commit {get; set;}
        public string  BinFilePath {get; set;}
        public string  ParsingError {get; set;}

        public bool IsDownloadEnabled { get; set; }
    }
}
