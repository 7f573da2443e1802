/*
 * Defines the firmware-info command code and the two console operations.
 */
namespace MockingboardFWProgramCaller
{
    public enum MockingboardCfwCmd : int
    {
        GetFWInfo                   = 0x300
    };

    public enum ProgramConsoleCmd
    {
        RebootToBootloader,
        StartProgram
    };
}
