using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using global::log4net.Appender;
using global::log4net.Config;
using Talralor.DotNETLibrary.Log;
using Xunit;
using ConsoleLogProvider = Talralor.DotNETLibrary.Log.iOS.LogProvider;
using DummyLogProvider = Talralor.DotNETLibrary.Log.Dummy.LogProvider;
using Log4NetLogProvider = Talralor.DotNETLibrary.Log.log4net.LogProvider;

namespace Talralor.DotNETLibrary.Tests
{
    /// <summary>
    /// LogManager is static, so these tests run in one collection and put the provider and the
    /// default level back. Entries are filtered by logger name, because other tests log too.
    /// </summary>
    [Collection("LogManager")]
    public class LoggingTests
    {
        private static List<LogEntry> LogThrough(ILogProvider provider, string name, Action<ILog> write)
        {
            var oldProvider = LogManager.LogProvider;
            var oldLevel = LogManager.DefaultLevel;
            var entries = new List<LogEntry>();
            EventHandler<LogWrittenEventArgs> handler = (s, e) =>
            {
                if (((ILog)s).Name == name)
                    lock (entries) entries.Add(e.Entry);
            };
            try
            {
                LogManager.LogProvider = provider;
                LogManager.DefaultLevel = LogLevel.Info;
                LogManager.LogWritten += handler;
                using (var log = LogManager.GetLogger(name))
                {
                    Assert.Contains(log, LogManager.Find(name));
                    write(log);
                }
                Assert.Empty(LogManager.Find(name));
            }
            finally
            {
                LogManager.LogWritten -= handler;
                LogManager.LogProvider = oldProvider;
                LogManager.DefaultLevel = oldLevel;
            }
            return entries;
        }

        [Fact]
        public void Dummy_provider_forwards_entries_at_or_above_the_default_level_to_LogWritten()
        {
            var entries = LogThrough(new DummyLogProvider(), "Tests.Dummy", log =>
            {
                log.Info("hello");
                log.WarnFormat("value {0}", 42);
                log.Debug("too detailed");
            });

            Assert.Equal(new[] { "hello", "value 42" }, entries.Select(e => e.Message.ToString()));
            Assert.Equal(new[] { LogLevel.Info, LogLevel.Warn }, entries.Select(e => e.Level));
        }

        [Fact]
        public void Log4net_provider_writes_to_the_appender_and_to_LogWritten()
        {
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(global::log4net.LogManager.GetRepository(typeof(Log4NetLogProvider).Assembly), appender);

            var entries = LogThrough(new Log4NetLogProvider(), "Tests.Log4net", log =>
            {
                log.Error("disk full", new IOException("io"));
                log.Debug("too detailed");
            });

            var written = appender.GetEvents().Where(e => e.LoggerName == "Tests.Log4net").ToArray();
            Assert.Equal("disk full", Assert.Single(written).RenderedMessage);
            Assert.IsType<IOException>(written[0].ExceptionObject);
            Assert.Equal("disk full", Assert.Single(entries).Message);
        }

        [Fact]
        public void Console_provider_writes_the_line_to_the_console_and_to_LogWritten()
        {
            var oldOut = Console.Out;
            var console = new StringWriter();
            List<LogEntry> entries;
            try
            {
                Console.SetOut(console);
                entries = LogThrough(new ConsoleLogProvider(), "Tests.Console", log =>
                {
                    log.InfoFormat("{0} devices", 3);
                    log.Debug("too detailed");
                });
            }
            finally
            {
                Console.SetOut(oldOut);
            }

            Assert.Contains("Tests.Console: 3 devices", console.ToString());
            Assert.DoesNotContain("too detailed", console.ToString());
            Assert.Equal("3 devices", Assert.Single(entries).Message);
        }

        [Theory]
        [InlineData(LogLevel.Error, LogLevel.Fatal, true)]
        [InlineData(LogLevel.Error, LogLevel.Error, true)]
        [InlineData(LogLevel.Error, LogLevel.Warn, false)]
        [InlineData(LogLevel.DEBUG, LogLevel.Debug, true)]
        [InlineData(LogLevel.Info, LogLevel.Debug, false)]
        [InlineData(LogLevel.Trace, LogLevel.Debug, true)]
        public void Logger_writes_an_entry_when_its_level_is_at_least_the_entry_level(LogLevel threshold, LogLevel entryLevel, bool written)
        {
            var entries = new List<LogEntry>();
            var log = new DummyLogProvider().CreateLogger("Tests.Level");
            log.Level = threshold;
            log.LogWritten += (s, e) => entries.Add(e.Entry);

            switch (entryLevel)
            {
                case LogLevel.Fatal: log.Fatal("m"); break;
                case LogLevel.Error: log.Error("m"); break;
                case LogLevel.Warn: log.Warn("m"); break;
                case LogLevel.Debug: log.Debug("m"); break;
            }

            Assert.Equal(written, entries.Count == 1);
        }
    }
}
