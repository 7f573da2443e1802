using System;

namespace RTLogger
{
    /// <summary>
    /// Event arguments 
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Create event arguments of log
        /// </summary>
        /// <param name="owner">The owner of logger</param>
        /// <param name="dateTime">The timestamp of logger occurring</param>
        /// <param name="source">The source of logger, usually is module name</param>
        /// <param name="caller">The caller of the log, usually is Class.Method</param>
        /// <param name="message">Log message.</param>
        /// <param name="details">Log message details, use for strong type message</param>
        public LogEventArgs(string owner, DateTime dateTime, LogLevel level, string source, string caller, string message, object details = null)
        {
            // Details is kept only here for event handlers. The logger never writes it to the log
            // file.
            Owner = owner;
            DateTime = dateTime;
            Level = level;
            Source = source;
            Caller = caller;
            Message = message;
            Details = details;
        }

        /// <summary>
        /// Get owner of logger
        /// </summary>
        /// <value>The owner.</value>
        public string Owner { get; }

        /// <summary>
        /// Get the timestamp of logger occurring
        /// </summary>
        /// <value>The date time.</value>
        public DateTime DateTime { get; }

        /// <summary>
        /// Get LogLevel
        /// </summary>
        /// <value>The level.</value>
        public LogLevel Level { get; }

        /// <summary>
        /// Get the source of logger
        /// </summary>
        /// <value>The source.</value>
        public string Source { get; }

        /// <summary>
        /// Get the caller code of logger
        /// </summary>
        /// <value>The caller.</value>
        public string Caller { get; }

        /// <summary>
        /// Get logger message
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; }

        /// <summary>
        /// Get details of logger message,使用于強型別訊息
        /// </summary>
        /// <value>The details.</value>
        public object Details { get; }
    }
}
