/*
 * Runs the Athena plug-in end to end against small Unix tools. Each test writes an Athena.xml
 * config into a Plugins folder under the base directory, then builds a fresh AthenaPlugin with
 * this object as both host and report. Results are checked through the Message lines collected per
 * instance and through the log text captured by a shared in-memory log4net appender.
 */
using BLM;
using log4net.Appender;
using log4net.Config;
using Plugins.Athena;
using Plugins.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Athena.Tests
{
    public class AthenaPluginTests : IProductionProject, IPrintReport
    {
        /// <summary>
        /// Static because log4net is configured once, in the static constructor; the instance
        /// constructor clears it so that one test's events do not show up in the next.
        /// </summary>
        private static readonly MemoryAppender Appender = new MemoryAppender();
        private readonly List<string> messages = new List<string>();

        static AthenaPluginTests()
        {
            BasicConfigurator.Configure(Appender);
        }

        public AthenaPluginTests()
        {
            Appender.Clear();
        }

        string IProductionProject.GetPrinterName() => "Test printer";

        void IPrintReport.Message(string message) => messages.Add(message);

        /// <summary>
        /// Joins the rendered log messages with newlines so that Contains can match a substring of
        /// any logged line.
        /// </summary>
        private string Logged => string.Join("\n", Appender.GetEvents().Select(e => e.RenderedMessage));

        /// <summary>
        /// The mode value is raw XML placed before FilePath, so an empty string leaves the Mode
        /// element out. SuccessValue is fixed at OK and CardType at Smart.
        /// </summary>
        private void Encode(string mode, string filePath, string parameters, int timeoutSecs = 5)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
            Directory.CreateDirectory(folder);
            // The same file is overwritten on every call, so two Encode calls in one test each run
            // with their own settings.
            File.WriteAllText(Path.Combine(folder, "Athena.xml"),
                $"<AthenaConfig>{mode}<FilePath>{filePath}</FilePath><Parameters>{parameters}</Parameters>"
                + $"<SuccessValue>OK</SuccessValue><TimeoutSecs>{timeoutSecs}</TimeoutSecs>"
                + "<CardType>Smart</CardType></AthenaConfig>");

            ISmartCardPlugin plugin = new AthenaPlugin(this);
            plugin.Encode(new PrintRowEventArgs { Report = this });
        }

        [Fact]
        public void ValidatedEncodingWithModeLeftOutAcceptsExpectedOutput()
        {
            // echo -n prints OK with no trailing newline, while plain echo adds one; both must be
            // reported as expected.
            Encode("", "/bin/echo", "-n OK");
            Encode("", "/bin/echo", "OK");

            Assert.Equal(2, messages.Count(m => m == "Result is as expected: OK"));
            Assert.Contains("card moved to station Smart", Logged);
        }

        [Fact]
        public void WaitForExitEncodingWaitsForToolToClose()
        {
            Encode("<Mode>WaitForExit</Mode>", "/bin/true", "");

            Assert.Contains("External application was closed", messages);
        }

        [Fact]
        public void OutputDifferentFromSuccessValueThrowsAndEjectsCard()
        {
            // With -n, the output is exactly KO, which fails the comparison against OK; the card
            // must be ejected before the exception reaches the caller.
            Exception ex = Assert.Throws<Exception>(() => Encode("", "/bin/echo", "-n KO"));

            Assert.Contains("KO is different from expected: OK", ex.Message);
            Assert.Contains("card ejected", Logged);
        }

        [Fact]
        public void ToolRunningPastTimeoutThrowsTimeout()
        {
            // sleep runs for 5 seconds, but TimeoutSecs is 1, so the plug-in must give up with a
            // TimeoutException.
            Assert.Throws<TimeoutException>(() => Encode("", "/bin/sleep", "5", 1));
        }

        [Fact]
        public void WaitForExitToolFailingThrows()
        {
            // false exits with a nonzero code, which in WaitForExit mode must surface as an
            // exception.
            Exception ex = Assert.Throws<Exception>(() => Encode("<Mode>WaitForExit</Mode>", "/bin/false", ""));

            // This is compared with Equal, so any change to the thrown text breaks the test.
            Assert.Equal("Error retruned from Athena plugin", ex.Message);
        }

        [Fact]
        public void MissingFilePathIsRefusedBeforeCardMoves()
        {
            // A tool path that does not exist must raise ArgumentException, and no station move
            // may be logged, so the path check must come before the card moves.
            Assert.Throws<ArgumentException>(() => Encode("", "/no/such/tool", ""));

            Assert.DoesNotContain("card moved", Logged);
        }
    }
}
