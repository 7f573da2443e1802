using System;

namespace RTLogger
{
    /// <summary>
    /// Logger system
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Debug specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        void Debug(string message);
        
        /// <summary>
        /// Debug the specified message with details.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        void DebugEx(string message, object details);

        /// <summary>
        /// Debug message with formatted string
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void Debug(string format, params object[] args);

        /// <summary>
        /// Debug with details loggeded with formatted string.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void DebugEx(object details, string format, params object[] args);

        /// <summary>
        /// Log message 
        /// </summary>
        /// <param name="message">Message.</param>
        void Information(string message);

        /// <summary>
        /// Log message with details
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        void InformationEx(string message, object details);

        /// <summary>
        /// Log message with formatted string.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void Information(string format, params object[] args);

        /// <summary>
        /// Log message with formatted string and details.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void InformationEx(object details, string format, params object[] args);

        /// <summary>
        /// Warning the specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        void Warning(string message);

        /// <summary>
        /// Warning the specified message and details.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        void WarningEx(string message, object details);

        /// <summary>
        /// Warning message with formatted string.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="args">Arguments.</param>
        void Warning(string format, params object[] args);

        /// <summary>
        /// Warning messag with formatted string and details.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void WarningEx(object details, string format, params object[] args);

        /// <summary>
        /// Error the specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        void Error(string message);

        /// <summary>
        /// Error the specified message and details.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        void ErrorEx(string message, object details);

        /// <summary>
        /// Error message with formatted string.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="args">Arguments.</param>
        void Error(string format, params object[] args);

        /// <summary>
        /// Error messag with formatted string and details.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void ErrorEx(object details, string format, params object[] args);
        
        /// <summary>
        /// Log exception with specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        void Exception(string message);

        /// <summary>
        /// Log exception with specified message and details.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        void ExceptionEx(string message, object details);

        /// <summary>
        /// Log exception message with formatted string
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void Exception(string format, params object[] args);

        /// <summary>
        /// Log exception message with formatted string and details.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        void ExceptionEx(object details, string format, params object[] args);
        
        /// <summary>
        /// Log exception with specified exception.
        /// </summary>
        /// <param name="ex">Ex.</param>
        void Exception(Exception ex);

        /// <summary>
        /// Log exception with specified exception and details.
        /// </summary>
        /// <param name="ex">Ex.</param>
        /// <param name="details">Details.</param>
        void ExceptionEx(Exception ex, object details);

        /// <summary>
        /// Expand specified exception and all inner exceptions.
        /// Inner exceptions will be written but no invoke LogEventHandlers.
        /// </summary>
        /// <param name="ex">Ex.</param>
        void ExpandException(Exception ex);

        /// <summary>
        /// Expand specified exception and all inner exceptions with details.
        /// Inner exceptions will be written but no invoke LogEventHandlers.
        /// </summary>
        /// <param name="ex">Ex.</param>
        /// <param name="details">Details.</param>
        void ExpandExceptionEx(Exception ex, object details);

        /// <summary>
        /// Logger message event handlers.
        /// Events will be raised when logger message logging.
        /// </summary>
        event EventHandler<LogEventArgs> LogEventHandlers;
    }
}
