/*
 * Shows a one-off user-presence notification picked by the first command-line argument, then
 * exits. Main maps the argument to a message type and scans the current user's packages to set the
 * two installed flags. It then either sends a broker request through MessageDispatcher and waits
 * for it, or builds a local toast with Win10Toast. On the local path, a Windows Forms message loop
 * keeps the process alive until the toast's Activated, Dismissed or Failed handler calls
 * Application.Exit. When the package in VANTAGE_PFN is absent, a temporary Start menu shortcut
 * carrying DUMMY_SHORTCUT_APPID is created before the toast, and its removal is attempted
 * afterward.
 */
using HPDMessage;
using HPDToast.Properties;
using MessageToast;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Windows.Data.Xml.Dom;
using Windows.Management.Deployment;
using Windows.UI.Notifications;

namespace HPDMessage
{
    public class HPDToastMessage
    {
        const string LC_APP_ID = "E046963F.LenovoCompanion_k1h2ywk1493x8!App";
        const string LP_APP_ID = "LenovoCorporation.LenovoSettings_4642shxvsv8s2!App";
        const string LE_APP_ID = "E046963F.LenovoSettingsforEnterprise_k1h2ywk1493x8!App";
        const string DUMMY_SHORTCUT_APPID = "LenovoVantage.Dummy";
        const string DUMMY_SHORTCUT_APPNAME = "Lenovo Vantage";

        /// <summary>
        /// Holds one of the APP_LAUNCHED_TYPE_* values, set in Main before any branch reads it.
        /// </summary>
        private static int iMsgType;

        /// <summary>
        /// The numeric values (VANTAGE 0, ENTERPRISE 1) are cast to int and passed to
        /// MessageDispatcher, which declares its own enum in the same order; reordering either one
        /// breaks the match.
        /// </summary>
        enum AppVersion
        {
            VANTAGE,
            ENTERPRISE
        };
        const string VANTAGE_PFN = "E046963F.LenovoCompanion_k1h2ywk1493x8";
        const string ENTERPRISE_PFN = "E046963F.LenovoSettingsforEnterprise_k1h2ywk1493x8";
        /// <summary>
        /// Both flags are set only by CheckUwpAppExist and are read by Main and Win10Toast, so the
        /// package scan has to run before either of them.
        /// </summary>
        static bool IsVantageInstalled = false;
        static bool IsEnterpriseInstalled = false;

        const int APP_LAUNCHED_TYPE_HPD_AUTOLOCK = 0x1;
        const int APP_LAUNCHED_TYPE_HPD_AIRPLANEMODE_ON = 0x2;
        const int APP_LAUNCHED_TYPE_HPD_CAMERA_SHUTTER_CLOSED = 0x3;


        [STAThread]
        static void Main(string[] args)
        {
            IsVantageInstalled = false;
            IsEnterpriseInstalled = false;
            // With no arguments the airplane-mode toast is the default; an argument matching none
            // of the three names ends the process at once, with nothing shown.
            iMsgType = APP_LAUNCHED_TYPE_HPD_AIRPLANEMODE_ON;
            if (args.Length != 0)
            {
                if (args[0].CompareTo("HPD_AUTOLOCK") == 0)
                {
                    iMsgType = APP_LAUNCHED_TYPE_HPD_AUTOLOCK;
                }
                else if (args[0].CompareTo("HPD_AIRPLANEMODE") == 0)
                {
                    iMsgType = APP_LAUNCHED_TYPE_HPD_AIRPLANEMODE_ON;
                }
                else if (args[0].CompareTo("HPD_CAMERA_SHUTTER_CLOSED") == 0)
                {
                    iMsgType = APP_LAUNCHED_TYPE_HPD_CAMERA_SHUTTER_CLOSED;
                }
                else
                {
                    return;
                }
            }

            // Runs before the branches because both the broker path and the toast path choose
            // their target from the flags it sets.
            CheckUwpAppExist();
            if (iMsgType == APP_LAUNCHED_TYPE_HPD_AUTOLOCK)
            {
                // Enterprise wins when both packages are found; when neither is found, the
                // autolock case shows nothing and Main returns.
                if (IsEnterpriseInstalled == true) { ShowToastByImcPluginAsync((int)AppVersion.ENTERPRISE).Wait(); }
                else if (IsVantageInstalled == true) { ShowToastByImcPluginAsync((int)AppVersion.VANTAGE).Wait(); }
            }
            else if (iMsgType == APP_LAUNCHED_TYPE_HPD_AIRPLANEMODE_ON)
            {
                // CreateUserPresenceToast returns true at its end, so Application.Run starts a
                // message loop that lasts until a toast event handler calls Application.Exit;
                // false selects the airplane-mode body text and true the shutter-closed text.
                if (Win10Toast.CreateUserPresenceToast(false) == true)
                    Application.Run();
            }
            else if (iMsgType == APP_LAUNCHED_TYPE_HPD_CAMERA_SHUTTER_CLOSED)
            {
                if (Win10Toast.CreateUserPresenceToast(true) == true)
                    Application.Run();
            }
        }

        /// <summary>
        /// Main waits for this, so the process lives until the broker has answered or the request
        /// has failed.
        /// </summary>
        async private static Task ShowToastByImcPluginAsync(int version)
        {
            // Exceptions from the dispatcher are dropped here, so the Wait in Main returns
            // normally instead of throwing an AggregateException.
            try
            {
                await new MessageDispatcher().SendToastMessageAsync(version);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passing an empty string to FindPackagesForUser enumerates the current user's packages;
        /// each match on a family name sets its flag, and an exception stops the scan with whatever
        /// flags were already set.
        /// </summary>
        private static string CheckUwpAppExist()
        {
            string result = "";

            PackageManager manager = new PackageManager();
            Console.WriteLine("CheckUwpAppExist");

            try
            {
                var packages = manager.FindPackagesForUser(string.Empty);
                Console.WriteLine("packages");

                foreach (var package in packages)
                {
                    if (package.Id.FamilyName == ENTERPRISE_PFN)
                    {
                        IsEnterpriseInstalled = true;
                        Console.WriteLine("enterprise installed");
                    }
                    if (package.Id.FamilyName == VANTAGE_PFN)
                    {
                        IsVantageInstalled = true;
                        Console.WriteLine("vantage installed");
                    }
                    Console.WriteLine("none installed");
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        private class Win10Toast
        {
            public static bool CreateUserPresenceToast(bool shutter_closed)
            {
                // A desktop process can raise toasts only under an AppUserModelID that a Start
                // menu shortcut declares, so when the package is absent a shortcut with the dummy
                // ID is put in place.
                if (IsVantageInstalled == false)
                {
                    Shortcut.CheckInstallShortcut(DUMMY_SHORTCUT_APPNAME + ".lnk", DUMMY_SHORTCUT_APPID);
                }

                // Waits five seconds on every call before the toast is built, whether or not a
                // shortcut was just created.
                System.Threading.Thread.Sleep(5 * 1000);

                // build toast notification
                var logofilepath = GetLogoFilePath();
                string messageTitle = Resources.UserPresenceTitle;
                string messageBody;

                if (shutter_closed == true)
                {
                    messageBody = Resources.CameraShutterClosedMessage;
                }
                else
                {
                    messageBody = Resources.UserPresenceMessage;
                }

                // Title and body text are spliced straight into the markup; if GetLogoFilePath
                // returns null, the concatenation leaves an empty src.
                var binding = @"
                    <visual>
                        <binding template='ToastGeneric'>
                            <text hint-maxLines='2'>" + messageTitle + @"</text>
                            <image placement='appLogoOverride' src='" + logofilepath + @"'/>
                            <group>
			                    <subgroup>
			                    <text hint-maxLines='10' hint-wrap='true' hint-style='body'>" + messageBody + @"</text>
                                </subgroup>
                            </group>
                        </binding>
                    </visual>";
                var content = @"
                <toast activationType='background'>
                    " + binding + @"
                </toast>
                ";

                var xml = new XmlDocument();
                xml.LoadXml(content);

                var notification = new ToastNotification(xml);
                // The toast expires 30 seconds after this line runs.
                notification.ExpirationTime = DateTime.Now.AddSeconds(30);
                // Each of the three handlers calls Application.Exit, which ends the message loop
                // Main started after this method returned.
                notification.Activated += ToastActivated;
                notification.Dismissed += ToastDismissed;
                notification.Failed += ToastFailed;

                Console.WriteLine("IsVantageInstalled:" + IsVantageInstalled);

                // Uses LC_APP_ID when the package was found, otherwise the dummy shortcut's ID;
                // Show is skipped if no notifier comes back.
                var notificationToast = ToastNotificationManager.CreateToastNotifier(IsVantageInstalled ? LC_APP_ID : DUMMY_SHORTCUT_APPID);
                notificationToast?.Show(notification);

                // The shortcut is removed one second after Show, so it exists only around the
                // moment the toast is raised.
                if (IsVantageInstalled == false)
                {
                    System.Threading.Thread.Sleep(1 * 1000);
                    Shortcut.DeleteShortcut(DUMMY_SHORTCUT_APPNAME + ".lnk", DUMMY_SHORTCUT_APPID);
                }

                return true;
            }

            /// <summary>
            /// Builds the logo path beside the running assembly; for example, an assembly at
            /// X:\Tools\HPDToast.exe gives X:\Tools\HPDToastLogo.png, and the result is null when
            /// no directory can be derived.
            /// </summary>
            public static string GetLogoFilePath()
            {
                Assembly asm = Assembly.GetExecutingAssembly();

                if (asm == null)
                {
                    return null;
                }

                string directory = null;
                if (asm.Location != null)
                {
                    directory = Path.GetDirectoryName(asm.Location);
                }
                if (directory != null)
                {
                    return directory + @"\HPDToastLogo.png";
                }

                return null;
            }
        }

        /// <summary>
        /// The three handlers all end the message loop, so whichever event comes first ends the
        /// process.
        /// </summary>
        private static void ToastActivated(ToastNotification sender, object e)
        {
            Application.Exit();
            return;
        }
        private static void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs e)
        {
            Application.Exit();
            return;
        }
        private static void ToastFailed(ToastNotification sender, ToastFailedEventArgs e)
        {
            Application.Exit();
            return;
        }
    }

    /// <summary>
    /// Creates and deletes a .lnk in the current user's Start menu Programs folder through two
    /// functions from a native helper library.
    /// </summary>
    internal class Shortcut
    {
        internal static class SafeNativeMethods
        {
            [DllImport("HPDToastHelper.dll", CharSet = CharSet.Unicode)]
            internal static extern bool Create(string path_start, string path_dest, string appID);

            [DllImport("HPDToastHelper.dll", CharSet = CharSet.Unicode)]
            internal static extern bool Check(string shortcutPath, string appID);
        }

        public static void DeleteShortcut(string ShortcutFileName, string ShortcutAppID)
        {
            // The path is built from the user's own application data folder, wherever the profile
            // lives.
            String ShortcutPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Start Menu\Programs\", ShortcutFileName);
            // The file is deleted only when it exists and the helper's Check returns true for this
            // path and app ID.
            if (File.Exists(ShortcutPath) == true &&
                SafeNativeMethods.Check(ShortcutPath, ShortcutAppID) == true)
            {
                File.Delete(ShortcutPath);
            }
        }
        /// <summary>
        /// Creates the shortcut only when no file exists at the path, so an existing file of that
        /// name is kept as is; Create receives the running assembly's location as the target.
        /// </summary>
        public static void CheckInstallShortcut(string ShortcutFileName, string ShortcutAppID)
        {
            String ShortcutPath =
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Windows\Start Menu\Programs\", ShortcutFileName);
            if (File.Exists(ShortcutPath) == false)
            {
                SafeNativeMethods.Create(ShortcutPath,
                                         Assembly.GetExecutingAssembly().Location,
                                         ShortcutAppID);
            }
        }
    }
}
