/*
 * Flag enums read by RTLogger: LogLevel bits pick which levels get written, and LogOption bits
 * pick which prefixes each line gets.
 */
using System;

namespace RTLogger
{
    /// <summary>
    /// LogLevel
    /// </summary>
    [Flags]
    public enum LogLevel
    {
        Exception = 1,
        Error = 2,
        Warning = 4,
        Information = 8,
        Debug = 16,
        /// <summary>
        /// Each Upper value adds the next lower level, for example UpperWarning is 1|2|4 = 7 and
        /// All is 31.
        /// </summary>
        UpperError = LogLevel.Exception | LogLevel.Error,
        UpperWarning = UpperError | LogLevel.Warning,
        UpperInformation = UpperWarning | LogLevel.Information,
        All = UpperInformation | LogLevel.Debug
    }

    /// <summary>
    /// LogOption (log option)
    /// </summary>
    [Flags]
    public enum LogOption
    {
        None = 0,
        DateTime = 1,
        LogLevel = 2,
        Source = 8,
        Caller = 16,
        All = DateTime | LogLevel | Source | Caller
    }    
}
