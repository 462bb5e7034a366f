/*
 * Runs the built ICstHelper.exe under mono with numeric commands as arguments, against a service
 * process started fresh for each test. It checks exit codes, the helper's output, and the setting
 * changes that the service prints to its console. Some runs go through script, which gives the
 * helper a terminal; the key-waiting event monitor needs one. NowSetting parses read-back values
 * from the helper's "now setting:" line. Side effects are awaited in the service's log with
 * WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ICstHelper.Tests
{
    /// <summary>
    /// Runs the real ICstHelper.exe against the stand-in service, one service per test.
    /// </summary>
    public class CommandTests
    {
        private static readonly string Helper = Programs.Exe("002_IntelCst/src/ICstHelper", "ICstHelper.exe");
        private static readonly string Service = Programs.Exe("stubs/IntelCstService", "IntelCstService.exe");

        /// <summary>
        /// The service prints its banner before it creates the pipe server, so the extra 300 ms
        /// gives the pipe time to start listening before the helper connects.
        /// </summary>
        private static Programs StartService(string version = "")
        {
            // An empty version passes no argument, so the service keeps its built-in SDK version;
            // any given version is what it reports in the handshake.
            var service = Programs.Start("mono", $"\"{Service}\" {version}");
            service.WaitFor("IntelCstService stand-in");
            Thread.Sleep(300);
            return service;
        }

        // A terminal that Mono knows, as a user's: script gives the helper one.
        private static readonly Dictionary<string, string> Terminal = new Dictionary<string, string> { { "TERM", "xterm" } };

        private static string InTerminal(string arguments)
        {
            // script runs the command with -q (quiet), -f (flush), -e (pass back the child's exit
            // code) and -c (the command). The typescript goes to /dev/null, and the helper's
            // output still reaches the captured stdout.
            return $"-qfec \"mono '{Helper}' {arguments}\" /dev/null";
        }

        private static (int ExitCode, string Output) RunHelper(string arguments, bool inTerminal = false)
        {
            // Without a terminal, the helper runs straight under mono with the inherited
            // environment.
            return inTerminal
                ? Programs.Run("script", InTerminal(arguments), null, Terminal)
                : Programs.Run("mono", $"\"{Helper}\" {arguments}");
        }

        /// <summary>
        /// Checks the exit code, and shows all that the helper wrote when it differs.
        /// </summary>
        private static void AssertExit(int expected, (int ExitCode, string Output) result)
        {
            Assert.True(result.ExitCode == expected, $"exit code {result.ExitCode}, not {expected}:\n{result.Output}");
        }

        /// <summary>
        /// The value a change command read back, once it ended well.
        /// </summary>
        private static string NowSetting((int ExitCode, string Output) result)
        {
            AssertExit(0, result);
            // Multiline makes $ match at each line end, and the lazy group followed by " *" drops
            // trailing spaces. For example, "now setting:1000, 1000  " yields "1000, 1000", and
            // only the first such line counts.
            var match = Regex.Match(result.Output, "now setting:(.*?) *$", RegexOptions.Multiline);
            Assert.True(match.Success, result.Output);
            return match.Groups[1].Value;
        }

        [Fact]
        public void EveryRunTurnsPrivacyOffAndSetsTheDimmingIntervalWhenItDiffers()
        {
            using var service = StartService();

            var first = RunHelper("");
            AssertExit(0, first);
            // The first run has an empty command, and the helper still changes the service's
            // starting interval of 0 to 20000.
            Assert.Contains("AD dimminterval:now 0, set 20000", first.Output);
            service.WaitFor("ADAPTIVEDIMMING.DimmingInterval = 20000");
            service.WaitFor("APPLICATION.PrivacyEnabled = false");

            // The same service already holds 20000, so the second run must not print the dimming
            // line at all.
            var second = RunHelper("0");
            AssertExit(0, second);
            Assert.DoesNotContain("AD dimminterval", second.Output);
        }

        [Theory]
        [InlineData("1", "2")]
        [InlineData("17", "18")]
        [InlineData("33", "34")]
        [InlineData("49", "50")]
        [InlineData("65", "66")]
        public void OnAndOffCommandsChangeTheSettingTheServiceHolds(string on, string off)
        {
            using var service = StartService();

            // Each pair turns one feature flag on and then off, and the read-back must be the
            // boolean text True, then False.
            Assert.Equal("True", NowSetting(RunHelper(on)));
            Assert.Equal("False", NowSetting(RunHelper(off)));
        }

        [Theory]
        [InlineData("3", "1000, 1000")]
        [InlineData("4", "3000, 3000")]
        [InlineData("5", "10000, 10000")]
        [InlineData("6 7", "7000, 7000")]
        [InlineData("8 40", "40")]
        [InlineData("9 1", "True")]
        [InlineData("35 10", "10000")]
        public void ValueCommandsSetTheValueAndReadItBack(string arguments, string readBack)
        {
            using var service = StartService();

            // Commands 3 to 5 take no value and set a fixed pair. "6 7" reads back "7000, 7000",
            // so that value is given in seconds and stored in milliseconds in both fields.
            Assert.Equal(readBack, NowSetting(RunHelper(arguments)));
        }

        [Fact]
        public void DimWaitWithMispredictionsSetsTheFourMispredictionWaits()
        {
            using var service = StartService();

            // "7 5" sets the dim wait to 5000, and the service log then shows the four
            // misprediction waits at 10000 to 25000, 5000 apart.
            Assert.Equal("5000, 5000", NowSetting(RunHelper("7 5")));
            service.WaitFor("Misprediction1DimWaitTime = 10000");
            service.WaitFor("Misprediction2DimWaitTime = 15000");
            service.WaitFor("Misprediction3DimWaitTime = 20000");
            service.WaitFor("Misprediction4DimWaitTime = 25000");
        }

        [Fact]
        public void ConnectionCheckTellsConnectedStoppedAndIncompatibleApart()
        {
            // No service is running yet, so the connection check exits 1 both with and without a
            // terminal.
            AssertExit(1, RunHelper("256"));
            AssertExit(1, RunHelper("256", inTerminal: true));
            // Other commands give no detail: any failure is -1.
            AssertExit(255, RunHelper("1"));

            // Leaving the using block kills that service before the next one starts on the same
            // pipe name.
            using (StartService())
            {
                AssertExit(0, RunHelper("256"));
            }
            // A service reporting 2.0.0 refuses a helper of another major version, and the check
            // exits 6. This relies on the helper's SDK major not being 2.
            using (StartService("2.0.0"))
            {
                AssertExit(6, RunHelper("256"));
                AssertExit(6, RunHelper("256", inTerminal: true));
            }
        }

        [Fact]
        public void BadArgumentsExitWithMinusOne()
        {
            using var service = StartService();

            // "abc" is not a command number and "6" lacks its value; both exit -1, which shows up
            // as 255.
            AssertExit(255, RunHelper("abc"));
            AssertExit(255, RunHelper("6"));
        }

        [Fact]
        public void EventMonitorLogsTheServiceEventsUntilAKeyIsPressed()
        {
            using var service = StartService();
            // The monitor waits for a key, so it needs a terminal.
            using var monitor = Programs.Start("script", InTerminal("512"), null, Terminal);
            // The monitor enables the AdaptiveDimming event on start, and the service drops events
            // that are not enabled. Waiting for this log line makes sure the event typed next is
            // sent.
            service.WaitFor("APPLICATION.EnabledEvents = [\"AdaptiveDimming\"]");

            // The line is given as subscription name then payload, and the monitor must log the
            // payload parsed as True.
            service.WriteLine("AdaptiveDimming true");
            monitor.WaitFor("OnEvent: APPLICATION, EVENT_ADAPTIVE_DIMMING, True");
            // Any line on the monitor's input serves as the key press that stops it with exit code
            // 0.
            monitor.WriteLine("x");

            Assert.Equal(0, monitor.WaitForExit());
        }
    }
}
