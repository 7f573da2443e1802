/*
 * Turns fixed 128-byte version 0 info blocks into FWInfoV0 objects, and turns bridgeboard details
 * into StdFWInfo records. A file parse reads the leading bytes, hands them to the byte parse, and
 * then sets the info and bin paths. A folder parse repeats the file parse for each .info file.
 * Checks that fail are recorded in ParsingError rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MockingboardFWInfoParser.Interfaces;
using MockingboardFWInfoParser.Infos;
using RTLogger;

namespace MockingboardFWInfoParser.Parsers
{
    public class FWInfoParserV0 : IFWParser
    {
        #region Raw struct
        /// <summary>
        /// Block layout: byte 0 is the header version, byte 1 the category, bytes 2 to 4 the
        /// version, 5 to 20 the format, 21 to 60 the description, 118 to 124 the commit and 125 to
        /// 127 the magic. Every field must stay inside RawStructSize.
        /// </summary>
        public const int RawStructSize = 128;
        private const int HeaderVerionIndex = 0;
        private const int CategoryIndex = 0x1;
        private const int VersionIndex = 0x2; 
        private const int FormatIndex = 0x5;
        private const int DescriptionIndex = 0x15; // align(5 + 16 = 21)
        private const int ReservedIndex = 0x3d; // align(21 + 40 = 61)
        private const int CommitIndex = 0x76;  // align(61 + 57 = 118), so thats why 0x76, not 0x75
        private const int MagicIndex = 0x7D;
        #endregion

        private ILogger logger;

        public FWInfoParserV0(ILogger existingLogger)
        {
            logger = existingLogger;
        }

        /// <summary>
        /// A missing file returns an InfoFileNotFound record that carries the path. Otherwise the
        /// paths are set after the byte parse, because that parse writes "-" into both.
        /// </summary>
        public IFWInfo Parse(string infoFilePath)
        {
            IFWInfo fwInfo = null;

            if (!File.Exists(infoFilePath))
            {
                fwInfo = new FWInfoV0(ParsingError.InfoFileNotFound);
                ((FWInfoV0)fwInfo).InfoFilePath = infoFilePath;
                 return fwInfo;
            }

            var readLength = 0;
            byte[] rawFileBytes;
            string binFilePath;

            using (FileStream fileStream = new FileStream(infoFilePath, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(fileStream))
            {
                // Longer files are cut at 128 bytes, so any trailing data is ignored.
                readLength = (int)Math.Min(RawStructSize, fileStream.Length); // Prevent read past end of file

                rawFileBytes = reader.ReadBytes(readLength);
            }

            fwInfo = Parse(rawFileBytes.ToList());
            ((FWInfoV0)fwInfo).InfoFilePath = infoFilePath;

            // The bin path is the info path with its extension swapped, so fw.info becomes fw.bin.
            // A missing bin file replaces any error the byte parse reported.
            binFilePath = Path.ChangeExtension(infoFilePath, "bin");
            ((FWInfoV0)fwInfo).BinFilePath = binFilePath;
            if (!File.Exists(binFilePath))
            {
                ((FWInfoV0)fwInfo).ParsingError = ParsingError.BinFileNotFound;
            }

            return fwInfo;
        }

        /// <summary>
        /// Works on a copy so the caller's list is never padded. RawData also receives an unpadded
        /// copy of the input.
        /// </summary>
        public IFWInfo Parse(List<byte> infoRawData)
        {
            FWInfoV0 fwInfo = new FWInfoV0();

            List<byte> cloneRawData = infoRawData.ToList();

            bool isParsingError = false;
            if (cloneRawData.Count < RawStructSize)
            {
                isParsingError = true;
                fwInfo.ParsingError = ParsingError.InfoSizeTooSmall;
                while(cloneRawData.Count < RawStructSize)
                {
                    cloneRawData.Add(0);
                }
            }

            // The checks run in order and each failure overwrites ParsingError, so the last
            // failing check is the one reported. Any failure also forces FWCategory to Unknown.
            if (!CheckHeaderVersion(cloneRawData))
            {
                isParsingError = true;
                fwInfo.ParsingError = ParsingError.UnknownHeaderVersion;
            }

            if (!CheckMagicCode(cloneRawData))
            {
                isParsingError = true;
                fwInfo.ParsingError = ParsingError.InvalidMagicCode;
            }
           
            // Bytes 2, 3 and 4 become major, minor and build. For example, 01 02 0A gives 1.2.10.
            // The version and text fields are decoded even when a check failed.
            fwInfo.Version = new Version(
                cloneRawData[VersionIndex], 
                cloneRawData[VersionIndex + 1], 
                cloneRawData[VersionIndex + 2]
            );
            fwInfo.Format = FetchString(cloneRawData, FormatIndex, 16, false);
            fwInfo.Description = FetchString(cloneRawData, DescriptionIndex, 40, false);
            fwInfo.Commit = FetchString(cloneRawData, CommitIndex, 7, false);

            fwInfo.InfoFilePath = "-";
            fwInfo.BinFilePath = "-";
            fwInfo.RawData = infoRawData.ToList();

            if (isParsingError)
            {
                fwInfo.FWCategory = FWCategory.Unknown;
            }
            else
            {
                fwInfo.FWCategory = FetchFWCategory(cloneRawData);
            }

            return fwInfo;
        }

        /// <summary>
        /// Every *.info file in the folder is parsed, including those whose bin file is missing. An
        /// exception while listing or parsing logs its message, drops the partial list and returns
        /// null.
        /// </summary>
        public List<IFWInfo> ParseFolder(string folderPath)
        {
            List<IFWInfo> fwInfoList = new List<IFWInfo>();

            try
            {
                var infoFiles = Directory.GetFiles(folderPath, "*.info");

                foreach (var infoFile in infoFiles)
                {
                    fwInfoList.Add(Parse(infoFile));
                }
            }
            catch (Exception ex)
            {
                logger.Error("ParseFolder fail: " + ex.Message);
                return null;
            }
            
            return fwInfoList;
        }

        /// <summary>
        /// Only the two standard PIDs are decoded. Any other PID returns a default FWInfoV0 marked
        /// OutOfParsingRules.
        /// </summary>
        public IFWInfo Parse(Fenbeno.RTBBLib.BridgeboardInfo bbInfo)
        {
            IFWInfo fwInfo = null;
            if (bbInfo.PID == StdFWInfo.MockingboardPidStdUAC1_48KHZ ||
                bbInfo.PID == StdFWInfo.MockingboardPidStdUAC2)
            {
                fwInfo = ParseStdFWInfo(bbInfo);
            }
            else
            {
                fwInfo = new FWInfoV0(ParsingError.OutOfParsingRules);
            }

            return fwInfo;
        }

        public IFWInfo ParseStdFWInfo(Fenbeno.RTBBLib.BridgeboardInfo bbInfo)
        {
            StdFWInfo ret = new StdFWInfo();

            var intList = bbInfo.FirmwareInfo
                                .Split('.')
                                .ToList()
                                .Select((intStr) => {
                                        // The lambda writes the error fields while ToList
                                        // evaluates it, which happens before the count check.
                                        int versionPart;
                                        if (!Int32.TryParse(intStr, out versionPart))
                                        {
                                            versionPart = 0;
                                            ret.FWCategory = FWCategory.Unknown;
                                            ret.ParsingError = ParsingError.InvalidVersionFormat;
                                        }
                                        return versionPart;
                                    })
                                .ToList();
            if (intList.Count != 3)
            {
                ret.FWCategory = FWCategory.Unknown;
                ret.ParsingError = ParsingError.InvalidVersionFormat;
                while(intList.Count < 3)
                {
                    intList.Add(0);
                }
            }

            ret.Version = new Version(intList[0], intList[1], intList[2]);

            return ret;
        }

        /// <summary>
        /// Maps category byte 0, 1 or 2 to its FWCategory. Any other value gives Unknown.
        /// </summary>
        private FWCategory FetchFWCategory(List<byte> infoRawData)
        {
            switch (infoRawData[CategoryIndex])
            {
                case 0:
                    return FWCategory.BckAlwaysOn;

                case 1:
                    return FWCategory.OfflinePattern;

                case 2:
                    return FWCategory.TDM;
            }

            return FWCategory.Unknown;
        }

        /// <summary>
        /// Reads up to maxLength bytes from start and stops at the first zero. Each byte is cast to
        /// a char, so a 16-byte field with no zero yields all 16 characters.
        /// </summary>
        private string FetchString(List<byte> infoRawData, int start, int maxLength, bool shouldReverse)
        {
            string ret = "";

            for (var i = 0; i < maxLength; ++i)
            {
                byte c = infoRawData[start + i];
                if (c == 0x00)
                {
                    break;
                }
                ret += ((char)c).ToString();
            }

            if (shouldReverse)
            {
                ret = ret.Reverse().ToString();
            }

            return ret;
        }

        private bool CheckHeaderVersion(List<byte> infoRawData)
        {
            if (infoRawData[HeaderVerionIndex] == 0x00)
            {
                return true;
            }
            return false;
        }

        private bool CheckMagicCode(List<byte> infoRawData)
        {
            if ((infoRawData[MagicIndex] == 0x53) &&    // "S"
                (infoRawData[MagicIndex + 1] == 0x52) && // "R"
                (infoRawData[MagicIndex + 2] == 0x44))   // "D"
            {
                return true;
            }
            return false;
        }
    }
}
