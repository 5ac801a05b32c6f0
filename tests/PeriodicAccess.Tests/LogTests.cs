/*
 * Checks Log's line format, where it writes and its level filter by sending the console to a
 * StringWriter for each test. Dispose restores the console and resets Log's static fields, which
 * would otherwise carry over into later tests.
 */
using System;
using System.IO;
using Xunit;

namespace PeriodicAccess.Tests
{
    public class LogTests : IDisposable
    {
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();
        private readonly string file = Path.GetTempFileName();

        public LogTests()
        {
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Log.isFileOut = false;
            Log.logFileName = "system.log";
            Log.logLevel = Log.LogLevel.DEBUG;
            File.Delete(file);
        }

        [Fact]
        public void OutputWritesAFormattedLineToTheConsoleOrAppendsToTheFile()
        {
            Log.Output("to console", Log.LogLevel.WARN);
            // The line holds the date, the time, the level padded to five characters and then
            // [Class.Method:line] of the caller.
            Assert.Matches(@"^\S+ \S+ WARN  \[.+\..+:\d+\] - to console$", output.ToString().TrimEnd());
            Log.Warn("through a wrapper");
            // Through the Warn wrapper, the recorded caller is still the test method and not Warn.
            Assert.Matches(@"\[LogTests\.Output\w+:\d+\] - through a wrapper", output.ToString());

            Log.isFileOut = true;
            Log.logFileName = file;
            Log.Output("first", Log.LogLevel.INFO);
            Log.Output("second", Log.LogLevel.INFO);
            string[] lines = File.ReadAllLines(file);
            // The temp file starts empty, so exactly two lines shows that each call appends one
            // line.
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("- first", lines[0]);
            Assert.EndsWith("- second", lines[1]);
            // With file output on, nothing reaches the console.
            Assert.DoesNotContain("first", output.ToString());
        }

        [Fact]
        public void MessageLessSevereThanLogLevelWritesNothing()
        {
            Log.logLevel = Log.LogLevel.WARN;
            Log.Output("hidden", Log.LogLevel.INFO);
            Log.Output("shown", Log.LogLevel.WARN);
            Assert.DoesNotContain("hidden", output.ToString());
            Assert.Contains("shown", output.ToString());
        }
    }
}
