/*
 * Launches the built HPDToast.exe under mono on a virtual X display, with one argument and a
 * comma-separated list of installed package families passed through the environment. Each test
 * then checks the exit code, the captured output and the files left in its own temporary folder.
 * Package family names and shortcut names are read by reflection from private static fields of
 * HPDToastMessage, so the tests follow whatever values the program holds. The assembly attribute
 * turns off parallel test collections, so runs happen one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HPDMessage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HPDToast.Tests
{
    /// <summary>
    /// Runs the real HPDToast.exe as the README starts it, each time in a new working folder, with
    /// the installed apps given to the package manager stand-in.
    /// </summary>
    public class LaunchTests : IDisposable
    {
        /// <summary>
        /// Resolved once for the whole class; Programs.Exe decides which build folder it comes
        /// from.
        /// </summary>
        private static readonly string Toast = Programs.Exe("001_MessageToast/src/HPDMessage", "HPDToast.exe");
        /// <summary>
        /// If HPDToastMessage has no such field, the static initializer throws and every test in
        /// the class fails.
        /// </summary>
        private static readonly string VantagePfn = Constant("VANTAGE_PFN");
        private static readonly string EnterprisePfn = Constant("ENTERPRISE_PFN");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder
        /// and no shortcuts or output carry over between tests.
        /// </summary>
        private readonly string workDir = Path.Combine(Path.GetTempPath(), "HPDToast.Tests." + Guid.NewGuid());

        public LaunchTests()
        {
            Directory.CreateDirectory(workDir);
        }

        public void Dispose()
        {
            // The recursive delete also removes the Start Menu folder tree that the program or a
            // test created.
            Directory.Delete(workDir, true);
        }

        private static string Constant(string name)
        {
            // The field must be static and non-public; otherwise GetField returns null and the
            // call to GetValue throws.
            return (string)typeof(HPDToastMessage).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Where the program keeps the shortcut it raises its toasts under: in the user's application
        /// data folder, here each run's working folder.
        /// </summary>
        private string ShortcutPath()
        {
            return Path.Combine(workDir, @"Microsoft\Windows\Start Menu\Programs\", Constant("DUMMY_SHORTCUT_APPNAME") + ".lnk");
        }

        private (int ExitCode, string Output) Run(string argument, params string[] installed)
        {
            // With no apps given, the variable is set to an empty string rather than left out;
            // XDG_CONFIG_HOME points Mono's application data folder at workDir.
            var environment = new Dictionary<string, string> { { "INSTALLED_PACKAGE_FAMILIES", string.Join(",", installed) }, { "XDG_CONFIG_HOME", workDir } };
            // xvfb-run -a picks a free display. The exe path is quoted but the argument is not, so
            // Run("") leaves the program with no arguments at all.
            return Programs.Run("xvfb-run", $"-a mono \"{Toast}\" {argument}", workDir, environment);
        }

        [Theory]
        [InlineData(true, "1C1D2E2C-8364-DA4E-A4B6-00BDECAD6345", "ENTERPRISE_PFN")]
        [InlineData(false, "FC3D39B3-60A7-67DB-60AC-FC1A325C0208", "VANTAGE_PFN")]
        public void AutoLockSendsTheMessageOfTheInstalledAppEnterpriseFirst(bool enterpriseInstalled, string messageId, string app)
        {
            // Vantage is in the list in both cases, so the enterprise case proves that Enterprise
            // is chosen when both apps are installed.
            var result = enterpriseInstalled ? Run("HPD_AUTOLOCK", VantagePfn, EnterprisePfn) : Run("HPD_AUTOLOCK", VantagePfn);

            Assert.Equal(0, result.ExitCode);
            Assert.Contains($"Result: queued message {messageId} for {Constant(app)} from ValvoFen", result.Output);
        }

        [Fact]
        public void AutoLockSendsNothingWhenNeitherAppIsInstalled()
        {
            // With no package families the program must still exit 0 and must print no Result
            // line.
            var result = Run("HPD_AUTOLOCK");

            Assert.Equal(0, result.ExitCode);
            Assert.DoesNotContain("Result:", result.Output);
        }

        [Fact]
        public void WithoutVantageTheToastIsRaisedUnderTheShortcutMadeForIt()
        {
            // With no argument and no apps, the toast carries the same airplane-mode text that
            // HPD_AIRPLANEMODE gives below.
            var result = Run("");

            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Toast for " + Constant("DUMMY_SHORTCUT_APPID"), result.Output);
            Assert.Contains("text: User presence detection", result.Output);
            Assert.Contains("text: Airplane mode is on, so user presence detection is paused.", result.Output);
            Assert.Matches("image: .*HPDToastLogo.png", result.Output);
            // TimedOut shows that the run waited for the toast to close without any click.
            Assert.Contains("Toast dismissed: TimedOut", result.Output);
            // The shortcut's folder was made, and the shortcut removed again.
            Assert.True(Directory.Exists(Path.GetDirectoryName(ShortcutPath())));
            Assert.False(File.Exists(ShortcutPath()));
        }

        [Fact]
        public void WithVantageTheToastIsRaisedUnderItsAppWithNoShortcut()
        {
            var result = Run("HPD_AIRPLANEMODE", VantagePfn);

            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Toast for " + Constant("LC_APP_ID"), result.Output);
            Assert.Contains("text: Airplane mode is on, so user presence detection is paused.", result.Output);
            // Nothing at all may appear in the working folder, not even the Start Menu folders,
            // when the toast uses Vantage's app ID.
            Assert.Empty(Directory.GetFileSystemEntries(workDir));
        }

        [Fact]
        public void CameraShutterClosedShowsItsMessage()
        {
            var result = Run("HPD_CAMERA_SHUTTER_CLOSED", VantagePfn);

            Assert.Equal(0, result.ExitCode);
            Assert.Contains("text: The camera shutter is closed, so user presence detection is paused.", result.Output);
        }

        [Fact]
        public void AnUnknownArgumentDoesNothing()
        {
            // This run uses plain mono, with no virtual display and no environment variables. The
            // program must exit 0 and print nothing, not even whitespace once trimmed.
            var result = Programs.Run("mono", $"\"{Toast}\" HPD_SOMETHING");

            Assert.Equal((0, string.Empty), (result.ExitCode, result.Output.Trim()));
        }

        [Fact]
        public void AShortcutOfAnotherAppIsLeftAlone()
        {
            // A file with another target and app ID sits where the program's own shortcut would
            // go, and the run must leave its text byte for byte unchanged.
            Directory.CreateDirectory(Path.GetDirectoryName(ShortcutPath()));
            File.WriteAllText(ShortcutPath(), "Target=other.exe\nAppID=Other.App\n");

            var result = Run("");

            Assert.Equal(0, result.ExitCode);
            Assert.Equal("Target=other.exe\nAppID=Other.App\n", File.ReadAllText(ShortcutPath()));
        }
    }
}
