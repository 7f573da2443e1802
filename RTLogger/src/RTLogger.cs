using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace RTLogger
{
    /// <summary>
    /// See interface ILogger
    /// </summary>
    public class RTLogger : ILogger
    {
        /// <summary>
        /// Logger instances
        /// </summary>
        static List<RTLogger> instances = new List<RTLogger>();

        /// <summary>
        /// Readonly property for all Logger instances
        /// </summary>
        /// <value>The instances.</value>
        public static IReadOnlyList<RTLogger> Instances
        {
            // AsReadOnly wraps the live list rather than copying it, so loggers created later also
            // appear through a wrapper obtained earlier.
            get { return instances.AsReadOnly(); }
        }

        /// <summary>
        /// Guards writer and initialized together, so lines from different threads are never
        /// interleaved and Uninitialize cannot close the writer during a write.
        /// </summary>
        readonly object sync = new object();
        StreamWriter writer;
        bool initialized = false;

        /// <summary>
        /// See class LogEventArgs definition. It will be raised when any message was logged.
        /// Use for advance application which has GUI
        /// </summary>
        public event EventHandler<LogEventArgs> LogEventHandlers;

        /// <summary>
        /// Create logger with owner
        /// </summary>
        /// <param name="owner">Owner.</param>
        public RTLogger(string owner, LogLevel level = LogLevel.All, LogOption option = LogOption.All)
        {
            Owner = owner;
            LogLevel = level;
            LogOption = option;

            // Every constructed logger is registered globally. Nothing here removes it, so
            // instances stay reachable for the life of the process.
            lock (instances) instances.Add(this);
        }

        /// <summary>
        /// Logger owner
        /// </summary>
        public string Owner { get; private set; }

        /// <summary>
        /// Logger level
        /// </summary>
        public LogLevel LogLevel { get; private set; }

        /// <summary>
        /// Logger option
        /// </summary>
        public LogOption LogOption { get; private set; }

        /// <summary>
        /// Get logger file path
        /// </summary>
        public string LogFilePath { get; private set; }

        /// <summary>
        /// Set how many stack frame to skip .
        /// 
        /// Default value is 0, it mean the caller of logger function.
        /// Usually we won't change this property, it suit for case which the 
        /// RTLogger was called by other wrapper function.
        /// </summary>
        /// <value>The skip frame.</value>
        public int SkipFrame { get; set; } = 0;

        /// <summary>
        /// Initialize logger system
        /// </summary>
        /// <param name="logDirectory">Log file directory.</param>
        /// <param name="logFileNamePrefix">Log file name prefix. And use a timestamp behind the prefix name</param>
        /// <param name="createNotExist">If set to <c>true</c> create directory when directory not exist.</param>
        public void Initialize(string logDirectory, string logFileNamePrefix, bool createNotExist = true)
        {
            if (!System.IO.Directory.Exists(logDirectory)) {
                if (createNotExist) {
                    SystemHelper.DirectoryCreate(logDirectory);
                } else {
                    throw new DirectoryNotFoundException("Log directory (" + logDirectory + ") not found");
                }            
            }

            // With prefix "app" the name becomes "app" + "yyyy-MM-dd HH-mm-ss" + ".log". Hyphens
            // replace colons because colons are not allowed in Windows file names. Two
            // initializations in the same second get the same name and append to one file.
            var fileName = logFileNamePrefix + 
                           DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + 
                           ".log";

            // Passing false makes this an append, so a name collision adds to the file instead of
            // erasing it.
            Initialize(Path.Combine(logDirectory, fileName), false);
        }

        /// <summary>
        /// Initialize logger system
        /// </summary>
        /// <param name="logFilePath">Log file fullpath.</param>
        /// <param name="overWrite">If set to <c>true</c> overwrite file.</param>
        public void Initialize(string logFilePath, bool overWrite = true)
        {
            lock (sync) {
                // The second argument of StreamWriter is append, so overWrite = false appends to
                // an existing file. A header line is written on every Initialize, which marks each
                // session in an appended file. A writer from an earlier Initialize is closed first.
                writer?.Close();
                writer = new StreamWriter(logFilePath, !overWrite);
                writer.WriteLine($"~~~~~~~~~~~~~~~~ LogLevel = {LogLevel}, LogOption = {LogOption}, " +
                                 $"Overwrite = {overWrite} ~~~~~~~~~~~~~~~~");
                writer.Flush();

                LogFilePath = logFilePath;
                initialized = true;
            }
        }

        /// <summary>
        /// Uninitialize logger
        /// </summary>
        public void Uninitialize()
        {
            lock (sync) {
                writer.Close();
                // After this, every log call throws InvalidOperationException until Initialize is
                // called again.
                initialized = false;
            }
        }

        string FormatLogMessage(LogLevel logLevel, 
                                string message,
                                out DateTime dateTime, 
                                out string source,
                                out string caller)
        {
            string logString = "";
            // Frame 0 is FormatLogMessage, 1 is WriteLine, 2 is the public Debug/Error/... method,
            // and 3 is the user code that called it. Each public method must call WriteLine
            // directly, or source and caller point at the wrong method. SkipFrame adds one frame
            // for each wrapper layer above the public method.
            var method = new StackFrame(SkipFrame + 3).GetMethod();
            dateTime = DateTime.Now;
            source = method.Module.Name;
            caller = method.ReflectedType.Name + "." + method.Name;

            // Columns always appear in the order time, level, source, caller, and each one ends
            // with a trailing space before the message.
            if ((LogOption & LogOption.DateTime) != LogOption.None) {
                logString += dateTime.ToString("[yyyy-MM-dd HH:mm:ss.fff] ");
            }

            if ((LogOption & LogOption.LogLevel) != LogOption.None) {
                logString += $"[{logLevel}] ";
            }

            if ((LogOption & LogOption.Source) != LogOption.None) {
                logString += $"[{source}] ";
            }

            if ((LogOption & LogOption.Caller) != LogOption.None) {
                logString += $"[{caller}] ";
            }

            logString += message;

            return logString;
        }

        void WriteLine(LogLevel logLevel, string message, out DateTime dateTime, out string source, out string caller)
        {
            lock (sync) {
                // The stack walk and formatting run before the initialized check and the level
                // filter. So a filtered message still costs a stack walk, and any message throws
                // if the logger is not initialized.
                string logString = FormatLogMessage(logLevel, message, out dateTime, out source, out caller);

                if (!initialized) {
                    throw new System.InvalidOperationException("The logger has not been initialized");
                }

                // LogLevel is a flags mask, not a threshold. With UpperWarning (7), a Debug (16)
                // message gives 16 & 7 = 0 and is dropped. WriteLine returns normally in that
                // case, so the calling method still raises LogEventHandlers for filtered messages.
                if ((logLevel & LogLevel) == 0) {
                    return;
                }

                writer.WriteLine(logString);
                // Flushing after each line keeps the file complete if the process dies, at the
                // cost of one write per message.
                writer.Flush();
            }
        }

        /// <summary>
        /// Debug the specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        public void Debug(string message)
        {
            this.WriteLine(LogLevel.Debug, message, out var dateTime, out var source, out var caller);
            // The event is raised outside the lock, so handlers may log again without deadlocking.
            // Handlers run on the logging thread.
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Debug, source, caller, message));
        }

        /// <summary>
        /// Debug the specified message with details.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        public void DebugEx(string message, object details)
        {
            this.WriteLine(LogLevel.Debug, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Debug, source, caller, message, details));
        }

        /// <summary>
        /// Debug message with formatted string.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void Debug(string format, params object[] args)
        {
            // string.Format throws FormatException on a bad format before anything is written or
            // raised.
            var message = string.Format(format, args);

            this.WriteLine(LogLevel.Debug, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Debug, source, caller, message));
        }

        /// <summary>
        /// Debug with details loggeded with formatted string.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void DebugEx(object details, string format, params object[] args)
        {
            var message = string.Format(format, args);

            this.WriteLine(LogLevel.Debug, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Debug, source, caller, message, details));
        }

        /// <summary>
        /// Log error with speciifed message 
        /// </summary>
        /// <param name="message">Message.</param>
        public void Error(string message)
        {
            this.WriteLine(LogLevel.Error, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Error, source, caller, message));
        }

        /// <summary>
        /// Log error with specified message
        /// 本函数可以指定"動態型別的參數 (Object類別)"，而不會使LOG變得難看
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        public void ErrorEx(string message, object details)
        {
            WriteLine(LogLevel.Error, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Error, source, caller, message, details));         
        }

        /// <summary>
        /// Log error with formatted string.
        /// 本函數封裝了參數類別，使用起來跟 Console.WriteLine() 一樣方便
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void Error(string format, params object[] args)
        {
            var message = string.Format(format, args);

            this.WriteLine(LogLevel.Error, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Error, source, caller, message));
        }

        /// <summary>
        /// Log error  with formatted string and details.
        /// 本函數可以指定"動態型別的參數 (Object類別)"，而不會使LOG變得難看
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void ErrorEx(object details, string format, params object[] args)
        {
            var message = string.Format(format, args);

            WriteLine(LogLevel.Error, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Error, source, caller, message, details));
        }

        /// <summary>
        /// Log message with specified message.
        /// See also Information(format, params args)
        /// </summary>
        /// <param name="message">Message.</param>
        public void Information(string message)
        {
            this.WriteLine(LogLevel.Information, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Information, source, caller, message));

        }

        /// <summary>
        /// Log message with specified message.
        /// See also ErrorEx(message, details)
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        public void InformationEx(string message, object details)
        {
            this.WriteLine(LogLevel.Information, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Information, source, caller, message, details));
        }

        /// <summary>
        /// Log message with formatted string.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="args">Arguments.</param>
        public void Information(string format, params object[] args)
        {            
            var message = string.Format(format, args);

            this.WriteLine(LogLevel.Information, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Information, source, caller, message));
        }

        /// <summary>
        /// Log message with formatted string and details.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void InformationEx(object details, string format, params object[] args)
        {
            var message = string.Format(format, args);

            this.WriteLine(LogLevel.Information, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Information, source, caller, message, details));
        }


        /// <summary>
        /// Warning the specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        public void Warning(string message)
        {
            this.WriteLine(LogLevel.Warning, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Warning, source, caller, message));
        }

        /// <summary>
        /// Warning the specified message and details.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        public void WarningEx(string message, object details)
        {
            this.WriteLine(LogLevel.Warning, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Warning, source, caller, message, details));
        }

        /// <summary>
        /// Warning message with formatted string.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="args">Arguments.</param>
        public void Warning(string format, params object[] args)
        {
            var message = string.Format(format, args);
            
            this.WriteLine(LogLevel.Warning, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Warning, source, caller, message));
        }

        /// <summary>
        /// Warning messag with formatted string and details.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void WarningEx(object details, string format, params object[] args)
        {
            var message = string.Format(format, args);
            
            this.WriteLine(LogLevel.Warning, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Warning, source, caller, message, details));
        }

        /// <summary>
        /// Log exception with specified message.
        /// </summary>
        /// <param name="message">Message.</param>
        public void Exception(string message)
        {
            this.WriteLine(LogLevel.Exception, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message));
        }

        /// <summary>
        /// Log exception with specified message and details.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="details">Details.</param>
        public void ExceptionEx(string message, object details)
        {
            this.WriteLine(LogLevel.Exception, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message, details));
        }

        /// <summary>
        /// Log exception message with formatted string
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void Exception(string format, params object[] args)
        {
            var message = string.Format(format, args);
            
            this.WriteLine(LogLevel.Exception, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message));
        }

        /// <summary>
        /// Log exception message with formatted string and details.
        /// </summary>
        /// <param name="details">Details.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public void ExceptionEx(object details, string format, params object[] args)
        {
            var message = string.Format(format, args);
            
            this.WriteLine(LogLevel.Exception, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message, details));
        }

        /// <summary>
        /// Log exception with specified exception.
        /// </summary>
        /// <param name="ex">Ex.</param>
        public void Exception(Exception ex)
        {
            // StackTrace is null for an exception that was never thrown. Concatenation turns the
            // null into an empty string, so only the message and a newline remain.
            var message = ex.Message + "\n" + ex.StackTrace;

            this.WriteLine(LogLevel.Exception, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message));
        }

        /// <summary>
        /// Log exception with specified exception and details.
        /// </summary>
        /// <param name="ex">Ex.</param>
        /// <param name="details">Details.</param>
        public void ExceptionEx(Exception ex, object details)
        {
            var message = ex.Message + "\n" + ex.StackTrace;
            
            this.WriteLine(LogLevel.Exception, message, out var dateTime, out var source, out var caller);
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message, details));
        }

        /// <summary>
        /// Expand specified exception and all inner exceptions.
        /// Inner exceptions will be written but no invoke LogEventHandlers.
        /// </summary>
        /// <param name="ex">Ex.</param>
        public void ExpandException(Exception ex)
        {
            // Each exception in the InnerException chain is written as its own entry, but only one
            // event is raised. The event message joins all entries with no separator between them.
            string message = "";
            DateTime dateTime = DateTime.Now;
            string source = null;
            string caller = null;

            while (ex != null)
            {
                var logLine = ex.Message + "\n" + ex.StackTrace;
                
                message += logLine;
                WriteLine(LogLevel.Exception, logLine, out dateTime, out source, out caller);

                ex = ex.InnerException;
            }

            // dateTime, source and caller come from the last entry written. If ex is null, nothing
            // is written and the event carries an empty message, null source and caller, and the
            // time set before the loop.
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message));
        }

        /// <summary>
        /// Expand specified exception and all inner exceptions with details.
        /// Inner exceptions will be written but no invoke LogEventHandlers.
        /// </summary>
        /// <param name="ex">Ex.</param>
        /// <param name="details">Details.</param>
        public void ExpandExceptionEx(Exception ex, object details)
        {
            string message = "";
            var dateTime = DateTime.Now;
            string source = null;
            string caller = null;

            while (ex != null)
            {
                var logLine = ex.Message + "\n" + ex.StackTrace;
                
                message += logLine;
                this.WriteLine(LogLevel.Exception, logLine, out dateTime, out source, out caller);

                ex = ex.InnerException;
            }

            // The same single-event rule as ExpandException applies. Details goes only to the
            // event, not to the file.
            this.LogEventHandlers?.Invoke(this, new LogEventArgs(Owner, dateTime, LogLevel.Exception, source, caller, message, details));
        }
    }
}
