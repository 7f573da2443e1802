/*
 * FWCategory lists the firmware kinds a parse can report. ParsingError lists outcomes, where
 * Success means no check failed.
 */
namespace MockingboardFWInfoParser.Interfaces
{
    public enum FWCategory
    {
        BckAlwaysOn,
        OfflinePattern,
        TDM,
        StandardMockingboard,
        Unknown
    }

    public enum ParsingError
    {
        Success,
        InvalidMagicCode,
        UnknownHeaderVersion,
        InfoFileNotFound,
        BinFileNotFound,
        InfoSizeTooSmall,
        InvalidVersionFormat,
        OutOfParsingRules
    }
}
