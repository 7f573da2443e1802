using MockingboardFWInfoParser.Interfaces;
using Fenbeno.RTBBLib;
using MockingboardFWProgramCaller;

namespace MockingboardFWProgramCaller.Interfaces
{
    public interface IProgramCaller
    {
        /*
         * Function: Refresh
         * Effect: get Mockingboard info
         * Return: information of the Mockingboard
         * Exception: 
         * 1. NoMockingboardFound // bridgeboard, fwInfo must be null
         * ... refer to ProgramCallerErr enum definition
         */
        (ProgramCallerErr code, BridgeboardException bbEx, Bridgeboard bb, IFWInfo fwInfo) Refresh();
     
        /*
         * Function: Program
         * Input: 
         *  bb: as name
         *  binFilePath: bin file
         * Effect: program the fw of the input Mockingboard
         * Exception: 
         * 1. FileNotFound // ProgramConsoleError must be null
         * ... refer to ProgramCallerErr enum definition
         */
        (ProgramCallerErr code, BridgeboardException bbEx, ProgramConsoleError pcEx) Program(Bridgeboard bb, string binFilePath);
    }
    /// <summary>
    /// Success must stay 0; the other values are distinct failure reasons, and their numbers follow
    /// declaration order.
    /// </summary>
    public enum ProgramCallerErr
    {
        Success = 0,
        UnknownErr,
        RTBBErr,
        NoMockingboardFound,
        MultiMockingboardsFound,
        NoWarblerboardBootloaderFound,
        NotMockingBoard,
        ProgramConsoleErr,
        CallProcessFail,
        InvalidBinFilePath,
        UnknownProgramConsoleCmd,
        FileNotFound,
        HandleUninitialized
    }
}
