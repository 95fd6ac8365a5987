/*
 * Checks that constructing the app's exceptions writes to TraceLog. A plain code logs at Error, a
 * code passed through SetWarning logs at Warning, and the false flag logs nothing. Message is
 * writable, DumpException includes the inner cause, and BackupException keeps the wrapped error
 * code.
 */
using System.Collections.Concurrent;
using App.Messaging;
using Xunit;

namespace AlbeTec.Tests
{
    public class MyAppExceptionTests
    {
        [Fact]
        public void Constructing_LogsTheError_AndSetWarningMarksItsCode()
        {
            // Tests running beside this one log too: a snapshot is read while they add.
            var logged = new ConcurrentQueue<string>();
            // Prefixing the level lets the assertions tell Error lines from Warning lines.
            TraceLog.TraceHandler handler = (sw, level, text) => { logged.Enqueue(level + ":" + text); return 0; };
            TraceLog.AddHandler(handler);
            try
            {
                new MyAppException(7001, "disk gone");
                // SetWarning marks code 7002 so that both the log level and IsWarning report it as
                // a warning.
                var warning = new ArchiveException(MyAppException.SetWarning(7002), "skipped");
                var quiet = new PathException(7003, "not logged", false);

                Assert.Contains(logged, l => l.StartsWith("Error:") && l.Contains("7001") && l.Contains("disk gone"));
                Assert.Contains(logged, l => l.StartsWith("Warning:") && l.Contains("7002"));
                // The false argument keeps code 7003 out of the log entirely.
                Assert.DoesNotContain(logged, l => l.Contains("7003"));
                Assert.True(warning.IsWarning());
                Assert.False(quiet.IsWarning());
            }
            finally
            {
                TraceLog.RemoveHandler(handler);
            }
        }

        [Fact]
        public void Message_IsSettable_AndDumpNamesTheInnerCause()
        {
            var e = new MyAppException(42, "outer", new System.IO.IOException("inner cause"));
            e.Message = "changed";
            Assert.Equal("changed", e.Message);
            Assert.Contains("inner cause", MyAppException.DumpException(e));
            // Wrapping e must carry its code 42 into the new exception.
            Assert.Equal(42, new BackupException(e).ErrorCode);
        }
    }
}
