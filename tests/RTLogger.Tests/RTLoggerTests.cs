using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace RTLogger.Tests
{
    public class RTLoggerTests
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "rtlogger_" + Guid.NewGuid().ToString("N"));
        readonly List<LogEventArgs> events = new List<LogEventArgs>();

        // Sessions begun in the same second share a file name, so each logger here gets its own prefix.
        RTLogger Start(LogLevel level, LogOption option, string prefix = "app")
        {
            var log = new RTLogger("owner", level, option);
            log.LogEventHandlers += (s, e) => events.Add(e);
            log.Initialize(dir, prefix);
            return log;
        }

        // Closes the session and returns the file's lines after the header.
        static string[] Finish(RTLogger log)
        {
            log.Uninitialize();
            return File.ReadAllLines(log.LogFilePath).Skip(1).ToArray();
        }

        [Fact]
        public void SessionFileIsNamedByPrefixAndTimeAndStartsWithHeader()
        {
            Assert.Throws<DirectoryNotFoundException>(() => new RTLogger("owner").Initialize(dir, "app", false));
            var before = DateTime.Now.AddSeconds(-1);
            var log = Start(LogLevel.All, LogOption.All);
            var name = Path.GetFileName(log.LogFilePath);

            Assert.Equal(dir, Path.GetDirectoryName(log.LogFilePath));
            Assert.Matches(@"^app\d{4}-\d\d-\d\d \d\d-\d\d-\d\d\.log$", name);
            var stamp = DateTime.ParseExact(name.Substring(3, 19), "yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture);
            Assert.InRange(stamp, before, DateTime.Now);

            log.Information("started");
            log.Uninitialize();
            // A second session on the same file appends after its own header; overwriting starts anew.
            log.Initialize(log.LogFilePath, false);
            log.Uninitialize();
            var header = "~~~~~~~~~~~~~~~~ LogLevel = All, LogOption = All, Overwrite = False ~~~~~~~~~~~~~~~~";
            var lines = File.ReadAllLines(log.LogFilePath);
            Assert.Equal(3, lines.Length);
            Assert.Equal(header, lines[0]);
            Assert.Equal(header, lines[2]);

            log.Initialize(log.LogFilePath);
            Assert.Empty(Finish(log));
            Assert.Equal(header.Replace("False", "True"), File.ReadAllLines(log.LogFilePath).Single());
        }

        [Fact]
        public void LevelMaskDropsUnselectedLinesButStillRaisesTheirEvents()
        {
            var log = Start(LogLevel.UpperWarning, LogOption.LogLevel);
            log.Debug("d");
            log.Information("i");
            log.Warning("w");
            log.Error("e");
            log.Exception("x");

            Assert.Equal(new[] { "[Warning] w", "[Error] e", "[Exception] x" }, Finish(log));
            Assert.Equal(new[] { LogLevel.Debug, LogLevel.Information, LogLevel.Warning, LogLevel.Error, LogLevel.Exception },
                         events.Select(e => e.Level).ToArray());
        }

        [Fact]
        public void OptionColumnsAppearInFixedOrder()
        {
            var all = Start(LogLevel.All, LogOption.All);
            all.Information("m");
            var line = Finish(all).Single();
            var e = events.Single();
            Assert.Equal(e.DateTime.ToString("[yyyy-MM-dd HH:mm:ss.fff] ") +
                         "[Information] [RTLogger.Tests.dll] [RTLoggerTests.OptionColumnsAppearInFixedOrder] m", line);
            Assert.Equal(("owner", "RTLogger.Tests.dll", "RTLoggerTests.OptionColumnsAppearInFixedOrder", "m"),
                         (e.Owner, e.Source, e.Caller, e.Message));

            var some = Start(LogLevel.All, LogOption.Source | LogOption.Caller, "some");
            some.Warning("m");
            Assert.Equal("[RTLogger.Tests.dll] [RTLoggerTests.OptionColumnsAppearInFixedOrder] m", Finish(some).Single());

            var none = Start(LogLevel.All, LogOption.None, "none");
            none.Debug("m");
            Assert.Equal("m", Finish(none).Single());
        }

        [Fact]
        public void FormatAndDetailsOverloadsWriteTheMessageAndPassDetailsToTheEvent()
        {
            var details = new object();
            var log = Start(LogLevel.All, LogOption.Caller);
            log.Debug("a{0}{1}", 1, "b");
            log.DebugEx(details, "c{0}", 2);
            log.InformationEx("d", details);
            log.Warning("e{0}", 3);
            log.ErrorEx(details, "f{0}", 4);
            log.ExceptionEx("g", details);
            Assert.Throws<FormatException>(() => log.Error("{1}", 0));

            var caller = "[RTLoggerTests.FormatAndDetailsOverloadsWriteTheMessageAndPassDetailsToTheEvent] ";
            Assert.Equal(new[] { "a1b", "c2", "d", "e3", "f4", "g" }.Select(m => caller + m), Finish(log));
            Assert.Equal(new[] { null, details, details, null, details, details }, events.Select(e => e.Details));
        }

        [Fact]
        public void ExpandExceptionWritesEveryInnerExceptionAndRaisesOneEvent()
        {
            Exception ex;
            try {
                throw new InvalidOperationException("outer", new ArgumentException("mid", new Exception("inner")));
            } catch (Exception caught) {
                ex = caught;
            }
            var details = new object();
            var log = Start(LogLevel.All, LogOption.LogLevel);
            log.ExpandExceptionEx(ex, details);

            var lines = Finish(log);
            Assert.Equal(new[] { "[Exception] outer", "[Exception] mid", "[Exception] inner" },
                         lines.Where(l => l.StartsWith("[")));
            Assert.Contains(lines, l => l.Contains(nameof(ExpandExceptionWritesEveryInnerExceptionAndRaisesOneEvent)));
            var e = events.Single();
            Assert.Equal(LogLevel.Exception, e.Level);
            Assert.Same(details, e.Details);
            Assert.Equal("outer\n" + ex.StackTrace + "mid\ninner\n", e.Message);
            Assert.Equal("RTLoggerTests.ExpandExceptionWritesEveryInnerExceptionAndRaisesOneEvent", e.Caller);
        }

        [Fact]
        public void LoggingOutsideASessionThrows()
        {
            var log = new RTLogger("owner");
            log.LogEventHandlers += (s, e) => events.Add(e);
            Assert.Throws<InvalidOperationException>(() => log.Information("early"));
            log.Initialize(dir, "app");
            log.Information("inside");
            log.Uninitialize();
            Assert.Throws<InvalidOperationException>(() => log.Error("late"));
            Assert.Equal("inside", events.Single().Message);
        }
    }
}
