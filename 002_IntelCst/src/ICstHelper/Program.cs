/*
 * Command-line helper that reads one numeric command and an optional numeric argument, applies one
 * setting change through a ClientBackendLink, reads the setting back and reports the outcome as
 * the process exit code. Every run first writes PrivacyEnabled false, then resets the
 * ADAPTIVEDIMMING DimmingInterval to 20000 if it reads a different value, and only then dispatches
 * on the command. Each enable, disable and set case follows the same order: Reset on the shared
 * HupListener, the Enable, Disable or SetOption call, WaitLog(2000), then a GetOptions read-back
 * whose value decides between a normal exit (0) and an ICST_ERROR code. Failures are unwrapped to
 * their inner message, logged through Trace and mapped to exit codes, with message text telling
 * version and service-down failures apart only for the connection check. The event-monitor command
 * instead merges an event name into the enabled events and blocks until a key press.
 */
using System;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Policy;
using Intel.Cst.Client;
using System.Diagnostics;

namespace ICstHelper
{
    /// <summary>
    /// Holds the whole helper: Main does the work, CheckConnect turns a pending options request
    /// into a status, and the two private enums define the accepted command numbers and the exit
    /// codes.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Runs one command per process. args[0] is a decimal command number matched against
        /// ICST_CMD; args[1], when the command needs it, is a decimal integer. The result is
        /// reported only through the exit code: a run that reaches the end of Main returns normally
        /// and exits 0, and each failure path calls Environment.Exit with an ICST_ERROR value, for
        /// example 5 when a read-back does not match what was written.
        /// </summary>
        private static void Main(string[] args)
        {
            // The same listener instance is handed to the link and is also driven directly below
            // through Reset, WaitLog, SetRegStatus and WaitConnect, so the link and Main share it
            // for the whole run.
            HupListener hupListener = new HupListener();
            ClientBackendLink clientBackendLink = new ClientBackendLink(hupListener, null);

           // Log lines are written as the local time, a comma and the message, a format each later
           // Trace call repeats.
           Trace.WriteLine(DateTime.Now.ToString() + ",Start ICstHelper");

            // This write comes before the arguments are parsed, so even a run with bad arguments
            // issues it first; an exception here exits -1 before anything else happens.
            try
            {
                clientBackendLink.SetOption(FeatureType.APPLICATION,
                    FeatureProperty.PrivacyEnabled,
                    false,
                    SettingsAccessType.LOCAL);
            }
            catch (Exception ex)
            {
                // Service errors come back wrapped, so the useful text is in InnerException; an
                // exception without one gives its own.
                Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("Error: {0}", (ex.InnerException ?? ex).Message));
                Environment.Exit((int)ICST_ERROR.Failed);
                return;
            }

            // for parameters change check
            int commandType = (int)ICST_CMD.CMD_NONE;
            // commandType keeps CMD_NONE when no arguments are given, so a bare run only does the
            // privacy write and the DimmingInterval check and exits 0. commandValue is a count of
            // seconds for the timer commands and a raw value for CMD_AD_DIM_TARGET.
            int commandValue = 0;
            // extDisplayEnabled is read only by CMD_AD_EXT_DISP, and setMispredictionWaits only by
            // CMD_AD_OS_V, which shares its case with CMD_AD_OS.
            bool extDisplayEnabled = false;
            bool setMispredictionWaits = false;

            // Parsing is decimal, so the hex enum values are passed in decimal form:
            // CMD_LEAVE_FAST (0x23) is given as 35 and CMD_IS_CONNECTED (0x100) as 256. Arguments
            // beyond the second are ignored.
            if (args.Length > 0)
            {
                try
                {
                    // A non-numeric or out-of-range first argument throws FormatException or
                    // OverflowException, both SystemExceptions, so the catch below exits -1. A
                    // number matching no ICST_CMD value passes here and later matches no switch
                    // case, so it only gets the DimmingInterval check and exits 0.
                    commandType = int.Parse(args[0]);
                    if ((commandType == (int)ICST_CMD.CMD_AD_OS)
                       || (commandType == (int)ICST_CMD.CMD_AD_OS_V)
                       || (commandType == (int)ICST_CMD.CMD_LEAVE_FAST)
                       || (commandType == (int)ICST_CMD.CMD_LEAVE_MID)
                       || (commandType == (int)ICST_CMD.CMD_LEAVE_SLOW)
                       || (commandType == (int)ICST_CMD.CMD_AD_DIM_TARGET))
                    {
                        // These commands need a second argument, and a missing one throws
                        // IndexOutOfRangeException, a SystemException, so it exits with -1 rather
                        // than going on with commandValue still 0.
                        commandValue = int.Parse(args[1]);
                    }
                    else if (commandType == (int)ICST_CMD.CMD_AD_EXT_DISP)
                    {
                        // Only the exact value 1 enables; 0, 2 or any other integer gives false,
                        // so "9 2" asks for the option to be turned off.
                        extDisplayEnabled = (int.Parse(args[1]) == 1) ? true : false;
                    }
                    // CMD_AD_OS_V differs from CMD_AD_OS only by this flag, which adds the four
                    // misprediction wait times in their shared case.
                    if (commandType == (int)ICST_CMD.CMD_AD_OS_V)
                    {
                        setMispredictionWaits = true;
                    }
                }
                catch (SystemException ex)
                {
                   Trace.WriteLine(ex.Message);
                    Environment.Exit((int)ICST_ERROR.Failed);
                    return;
                }
            }

            // Every exception inside this block, including the AggregateException that Task.Wait
            // throws when a request faults, lands in the catch below, which unwraps one level
            // through InnerException.
            try
            {
                // When the earlier write did not throw but the service cannot be reached, the
                // failure surfaces in the Wait on this read, before the switch; for
                // CMD_IS_CONNECTED it is this exception that the catch maps to an exit code.
                int adInterval = 20000;
                var fstADCheck = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                fstADCheck.Wait();
                var fsADCheck = fstADCheck.Result;
                // A result of another type skips the check without error. The corrective write is
                // awaited, so the interval is in place before the command's own request is sent.
                if (fsADCheck is AdaptiveDimmingFeatures)
                {
                    if (((AdaptiveDimmingFeatures)fsADCheck).DimmingInterval != adInterval)
                    {
                       Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("AD dimminterval:now {0}, set {1} ",
                            ((AdaptiveDimmingFeatures)fsADCheck).DimmingInterval,
                            adInterval));
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.DimmingInterval,
                            adInterval,
                            SettingsAccessType.LOCAL).Wait();
                    }
                }

                // Commands with no matching case do nothing here. Each case that changes a setting
                // resets the listener first and calls WaitLog(2000) between the change and the
                // read-back, so the GetOptions that follows is issued only after that call
                // returns.
                switch (commandType)
                {
                    case (int)ICST_CMD.CMD_NONE:
                       Trace.WriteLine(DateTime.Now.ToString() + ",End ICstHelper");
                        break;

                    // Runs until a key is pressed instead of exiting after one change. The list
                    // starts with "AdaptiveDimming" and then gains each already-enabled event not
                    // yet in it, keeping their order and dropping duplicates; existing events
                    // ["A", "AdaptiveDimming", "B"] give the written list ["AdaptiveDimming", "A",
                    // "B"].
                    case (int)ICST_CMD.CMD_EVENT_MONITOR:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Monitor ICstHelper event");
                        // Reset runs here and again inside CheckConnect, so on this path the
                        // listener is reset twice before the first wait.
                        hupListener.Reset();

                        List<string> enabledEvents = new List<string>();
                        enabledEvents.Add("AdaptiveDimming");

                        // The request is started here but awaited inside CheckConnect, which turns
                        // its outcome into an ICST_ERROR value.
                        var fstApp = clientBackendLink.GetOptions(FeatureType.APPLICATION, SettingsAccessType.LOCAL);
                        // Any result other than Success, ServiceStopped and Failed alike, takes
                        // the wait path: the registration status is cleared, WaitConnect is
                        // called, the faulted task is disposed and the request is issued again and
                        // awaited. A second failure throws into the outer catch and exits -1.
                        if (CheckConnect(fstApp, hupListener) != (int)ICST_ERROR.Success)
                        {
                            Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("ICstService not running"));
                            hupListener.SetRegStatus(false);
                            hupListener.WaitConnect();
                            fstApp.Dispose();
                            fstApp = clientBackendLink.GetOptions(FeatureType.APPLICATION, SettingsAccessType.LOCAL);
                            fstApp.Wait();
                        }

                        Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("ICstConnected "));
                        hupListener.SetRegStatus(true);

                        // fstApp has completed by this point on both paths, either inside
                        // CheckConnect or through the Wait above, so Result returns at once.
                        var fsApp = fstApp.Result;
                        if (fsApp is AppFeatures)
                        {
                            Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("AppFeatures "));
                            foreach (string enabledEvent in ((AppFeatures)fsApp).EnabledEvents)
                            {
                                if (!enabledEvents.Contains(enabledEvent))
                                {
                                    enabledEvents.Add(enabledEvent);
                                }
                            }
                        }

                        // The merged list is written back as the APPLICATION EnabledEvents option
                        // before the process waits for the key press.
                        clientBackendLink.SetOption(FeatureType.APPLICATION,
                            FeatureProperty.EnabledEvents,
                            enabledEvents,
                            SettingsAccessType.LOCAL);

                        // keep monitoring until a key is pressed
                        Console.ReadKey(true);

                        break;

                    // Only reads the ADAPTIVEDIMMING options and marks the listener registered
                    // when they come back as AdaptiveDimmingFeatures. This path exits 0; failures
                    // arrive as exceptions and are sorted by message text in the outer catch into
                    // 6, 1 or -1.
                    case (int)ICST_CMD.CMD_IS_CONNECTED:
                    {
                            Trace.WriteLine(DateTime.Now.ToString() + ",confirm iCST connected");
                            hupListener.Reset();
                            var fstConnect = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                            fstConnect.Wait();
                            var fsConnect = fstConnect.Result;
                            if (fsConnect is AdaptiveDimmingFeatures)
                            {
                                hupListener.SetRegStatus(true);
                                Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("connected "));
                            }
                        }
                        break;

                    // A read-back still showing the feature off exits with EnableError (2); a
                    // read-back of an unexpected type skips the check and the run exits 0.
                    case (int)ICST_CMD.CMD_ADAPTIVEDIM_ENABLED:
                       Trace.WriteLine(DateTime.Now.ToString() +",Calling EnableAdaptiveDimming");
                        hupListener.Reset();
                        clientBackendLink.Enable(FeatureType.ADAPTIVEDIMMING);
                        hupListener.WaitLog(2000);

                        var fstADE = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADE.Wait();
                        var fsADE = fstADE.Result;
                        if (fsADE is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                               ((AdaptiveDimmingFeatures)fsADE).ADEnabled));
                            
                            if (((AdaptiveDimmingFeatures)fsADE).ADEnabled == false)
                            {
                                Environment.Exit((int)ICST_ERROR.EnableError);
                            }
                        }

                        break;

                    // Here the read-back is cast without a type test, so a result that is not
                    // AdaptiveDimmingFeatures throws InvalidCastException and exits -1 through the
                    // outer catch; a value still true exits with DisableError (3).
                    case (int)ICST_CMD.CMD_ADAPTIVEDIM_DISABLED:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling DisableAdaptiveDimming");
                        hupListener.Reset();
                        clientBackendLink.Disable(FeatureType.ADAPTIVEDIMMING);
                        hupListener.WaitLog(2000);

                        var fstADD = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADD.Wait();
                        var fsADD = fstADD.Result;

                       Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                            ((AdaptiveDimmingFeatures)fsADD).ADEnabled ));
                        
                        if (((AdaptiveDimmingFeatures)fsADD).ADEnabled == true)
                        {
                            Environment.Exit((int)ICST_ERROR.DisableError);
                        }

                        break;
                    // The three fixed presets write the same value to both wait times, 1000 here,
                    // 3000 and 10000 in the next two cases, but compare only NotPresentDimWaitTime
                    // with it; DisengagedDimWaitTime is logged and not checked. A mismatch exits
                    // with SetOptionError (5).
                    case (int)ICST_CMD.CMD_AD_FAST:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD Wait Fast");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.NotPresentDimWaitTime,
                            1000,
                            SettingsAccessType.LOCAL);

                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.DisengagedDimWaitTime,
                            1000,
                            SettingsAccessType.LOCAL);

                        hupListener.WaitLog(2000);

                        var fstADADF = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADADF.Wait();
                        var fsADDF = fstADADF.Result;
                        if (fsADDF is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0}, {1} ",
                                ((AdaptiveDimmingFeatures)fsADDF).NotPresentDimWaitTime,
                                ((AdaptiveDimmingFeatures)fsADDF).DisengagedDimWaitTime));

                            if (((AdaptiveDimmingFeatures)fsADDF).NotPresentDimWaitTime != 1000)
                            {
                                Environment.Exit((int)ICST_ERROR.SetOptionError);
                            }
                        }

                        break;
                    case (int)ICST_CMD.CMD_AD_MID:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD Wait Mid");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.NotPresentDimWaitTime,
                            3000,
                            SettingsAccessType.LOCAL);

                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.DisengagedDimWaitTime,
                            3000,
                            SettingsAccessType.LOCAL);

                        hupListener.WaitLog(2000);

                        var fstADADM = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADADM.Wait();
                        var fsADADM = fstADADM.Result;
                        if (fsADADM is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0}, {1} ",
                                ((AdaptiveDimmingFeatures)fsADADM).NotPresentDimWaitTime,
                                ((AdaptiveDimmingFeatures)fsADADM).DisengagedDimWaitTime));

                            if (((AdaptiveDimmingFeatures)fsADADM).NotPresentDimWaitTime != 3000)
                            {
                                Environment.Exit((int)ICST_ERROR.SetOptionError);
                            }
                        }
                        break;
                    case (int)ICST_CMD.CMD_AD_SLOW:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD Wait Slow");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.NotPresentDimWaitTime,
                            10000,
                            SettingsAccessType.LOCAL);

                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.DisengagedDimWaitTime,
                            10000,
                            SettingsAccessType.LOCAL);

                        hupListener.WaitLog(2000);

                        var fstADADS = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADADS.Wait();
                        var fsADADS = fstADADS.Result;
                        if (fsADADS is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0}, {1} ",
                                ((AdaptiveDimmingFeatures)fsADADS).NotPresentDimWaitTime,
                                ((AdaptiveDimmingFeatures)fsADADS).DisengagedDimWaitTime));
                            if (((AdaptiveDimmingFeatures)fsADADS).NotPresentDimWaitTime != 10000)
                            {
                                Environment.Exit((int)ICST_ERROR.SetOptionError);
                            }
                        }
                        break;

                    case (int)ICST_CMD.CMD_AD_OS:
                    case (int)ICST_CMD.CMD_AD_OS_V:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD Wait OS");
                        hupListener.Reset();
                        // commandValue is in seconds and the service takes milliseconds, so an
                        // argument of 5 gives 5000 ms here. The int multiply is unchecked, so values
                        // above int.MaxValue / 1000 (about 2147483 seconds) wrap around.
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.NotPresentDimWaitTime,
                            commandValue*1000,
                            SettingsAccessType.LOCAL);

                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.DisengagedDimWaitTime,
                            commandValue*1000,
                            SettingsAccessType.LOCAL);

                        // The misprediction waits scale the same base by 2 through 5: an argument
                        // of 5 gives 10000, 15000, 20000 and 25000 ms for levels 1 to 4, while the
                        // two base waits get 5000.
                        if (setMispredictionWaits == true)
                        {
                            clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.Misprediction1DimWaitTime,
                            commandValue * 1000*2,
                            SettingsAccessType.LOCAL);

                            clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.Misprediction2DimWaitTime,
                            commandValue * 1000 * 3,
                            SettingsAccessType.LOCAL);

                            clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.Misprediction3DimWaitTime,
                            commandValue * 1000 * 4,
                            SettingsAccessType.LOCAL);

                            clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.Misprediction4DimWaitTime,
                            commandValue * 1000 * 5,
                            SettingsAccessType.LOCAL);

                        }


                        hupListener.WaitLog(2000);

                        var fstADADO = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADADO.Wait();
                        var fsADADO = fstADADO.Result;
                        if (fsADADO is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0}, {1} ",
                                ((AdaptiveDimmingFeatures)fsADADO).NotPresentDimWaitTime,
                                ((AdaptiveDimmingFeatures)fsADADO).DisengagedDimWaitTime));

                            // Only NotPresentDimWaitTime is checked, against the same commandValue
                            // * 1000 expression used for the write, so a wrapped product is
                            // compared with the same wrapped value.
                            if (((AdaptiveDimmingFeatures)fsADADO).NotPresentDimWaitTime != commandValue * 1000)
                            {
                                Environment.Exit((int)ICST_ERROR.SetOptionError);
                            }
                        }

                        break;
                    // The dim target is written exactly as given, with no seconds scaling, and
                    // must read back equal or the run exits 5; "8 40" writes 40 and expects 40.
                    case (int)ICST_CMD.CMD_AD_DIM_TARGET:

                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD Dim Target");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.DimTarget,
                            commandValue,
                            SettingsAccessType.LOCAL);
                        hupListener.WaitLog(2000);

                        var fstADADT = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADADT.Wait();
                        var fsADADT = fstADADT.Result;
                        if (fsADADT is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((AdaptiveDimmingFeatures)fsADADT).DimTarget));
                            if (((AdaptiveDimmingFeatures)fsADADT).DimTarget != commandValue)
                            {
                                Environment.Exit((int)ICST_ERROR.SetOptionError);
                            }
                        }

                        break;


                    // The read-back property EnableAdaptiveDimmingWithExternalMonitor is compared
                    // with the boolean written through EnableWithExtMonitor; a difference in
                    // either direction exits 5.
                    case (int)ICST_CMD.CMD_AD_EXT_DISP:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD with ExtDisp");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.EnableWithExtMonitor,
                            extDisplayEnabled,
                            SettingsAccessType.LOCAL);
                        hupListener.WaitLog(2000);

                        var fstADADX = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstADADX.Wait();
                        var fsADADX = fstADADX.Result;
                        if (fsADADX is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((AdaptiveDimmingFeatures)fsADADX).EnableAdaptiveDimmingWithExternalMonitor));
                            if (((AdaptiveDimmingFeatures)fsADADX).EnableAdaptiveDimmingWithExternalMonitor != extDisplayEnabled)
                            {
                                Environment.Exit((int)ICST_ERROR.SetOptionError);
                            }
                        }

                        break;

                    // The WAKE and LOCK enable and disable cases repeat the pattern on their own
                    // feature types: a read-back still showing the old state exits 2 after an
                    // enable and 3 after a disable, and a read-back of another type skips the
                    // check.
                    case (int)ICST_CMD.CMD_APPROACH_ENABLED:
                       Trace.WriteLine(DateTime.Now.ToString() +",Calling EnableWakeOnApproach");
                        hupListener.Reset();
                        clientBackendLink.Enable(FeatureType.WAKE);
                        hupListener.WaitLog(2000);

                        var fstAE = clientBackendLink.GetOptions(FeatureType.WAKE, SettingsAccessType.LOCAL);
                        fstAE.Wait();
                        var fsAE = fstAE.Result;
                        if (fsAE is WakeFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                               ((WakeFeatures)fsAE).WOAEnabled));

                            if (((WakeFeatures)fsAE).WOAEnabled == false)
                            {
                                Environment.Exit((int)ICST_ERROR.EnableError);
                            }
                        }
                        break;

                    case (int)ICST_CMD.CMD_APPROACH_DISABLED:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling DisableWakeOnApproach");
                        hupListener.Reset();
                        clientBackendLink.Disable(FeatureType.WAKE);
                        hupListener.WaitLog(2000);

                        var fstAD = clientBackendLink.GetOptions(FeatureType.WAKE, SettingsAccessType.LOCAL);
                        fstAD.Wait();
                        var fsAD = fstAD.Result;
                        if (fsAD is WakeFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((WakeFeatures)fsAD).WOAEnabled));

                            if (((WakeFeatures)fsAD).WOAEnabled == true)
                            {
                                Environment.Exit((int)ICST_ERROR.DisableError);
                            }
                        }
                        break;

                    case (int)ICST_CMD.CMD_LEAVE_ENABLED:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling EnableWalkAwayLock");
                        hupListener.Reset();
                        clientBackendLink.Enable(FeatureType.LOCK);
                        hupListener.WaitLog(2000);

                        var fstLE = clientBackendLink.GetOptions(FeatureType.LOCK, SettingsAccessType.LOCAL);
                        fstLE.Wait();
                        var fsLE = fstLE.Result;
                        if (fsLE is LockFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                               ((LockFeatures)fsLE).WALEnabled ));

                            if (((LockFeatures)fsLE).WALEnabled == false)
                            {
                                Environment.Exit((int)ICST_ERROR.EnableError);
                            }
                        }

                        break;

                    case (int)ICST_CMD.CMD_LEAVE_DISABLED:

                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling DisableWalkAwayLock");
                        hupListener.Reset();
                        clientBackendLink.Disable(FeatureType.LOCK);
                        hupListener.WaitLog(2000);

                        var fstLD = clientBackendLink.GetOptions(FeatureType.LOCK, SettingsAccessType.LOCAL);
                        fstLD.Wait();
                        var fsLD = fstLD.Result;
                        if (fsLD is LockFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                               ((LockFeatures)fsLD).WALEnabled));

                            if (((LockFeatures)fsLD).WALEnabled == true)
                            {
                                Environment.Exit((int)ICST_ERROR.DisableError);
                            }
                        }

                        break;

                    // The three timer commands run identical code; the interval comes only from
                    // args[1], so "35 5", "36 5" and "37 5" all write a PreDimInterval of 5000 ms
                    // and expect it back, exiting 5 otherwise.
                    case (int)ICST_CMD.CMD_LEAVE_FAST:
                    case (int)ICST_CMD.CMD_LEAVE_MID:
                    case (int)ICST_CMD.CMD_LEAVE_SLOW:
                        Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set LOCK Timer");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.LOCK,
                            FeatureProperty.PreDimInterval,
                            commandValue * 1000,
                            SettingsAccessType.LOCAL);

                        hupListener.WaitLog(2000);

                        var fstLPI = clientBackendLink.GetOptions(FeatureType.LOCK, SettingsAccessType.LOCAL);
                        fstLPI.Wait();
                        var fsLPI = fstLPI.Result;
                        if (fsLPI is LockFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((LockFeatures)fsLPI).PreDimInterval));

                            if (((LockFeatures)fsLPI).PreDimInterval != commandValue * 1000)
                            {
                                Environment.Exit((int)ICST_ERROR.SetOptionError);
                            }
                        }

                        break;

                    // The ignore-HID and zero-refresh-rate cases write a fixed boolean and read it
                    // back; in each of the four cases a mismatch exits with EnableError (2), the
                    // cases writing false included.
                    case (int)ICST_CMD.CMD_AD_IGNORE_HID_ENABLED:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD IgnoreHID enabled");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.IgnoreHidInput,
                            true,
                            SettingsAccessType.LOCAL);
                        hupListener.WaitLog(2000);

                        var fstAIE = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstAIE.Wait();
                        var fsAIE = fstAIE.Result;
                        if (fsAIE is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((AdaptiveDimmingFeatures)fsAIE).IgnoreHidInput));
                            if (((AdaptiveDimmingFeatures)fsAIE).IgnoreHidInput == false)
                            {
                                Environment.Exit((int)ICST_ERROR.EnableError);
                            }
                        }

                        break;


                    case (int)ICST_CMD.CMD_AD_IGNORE_HID_DISABLED:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set AD IgnoreHID disabled");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.ADAPTIVEDIMMING,
                            FeatureProperty.IgnoreHidInput,
                            false,
                            SettingsAccessType.LOCAL);
                        hupListener.WaitLog(2000);

                        var fstAID = clientBackendLink.GetOptions(FeatureType.ADAPTIVEDIMMING, SettingsAccessType.LOCAL);
                        fstAID.Wait();
                        var fsAID = fstAID.Result;
                        if (fsAID is AdaptiveDimmingFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((AdaptiveDimmingFeatures)fsAID).IgnoreHidInput));

                            if (((AdaptiveDimmingFeatures)fsAID).IgnoreHidInput == true)
                            {
                                Environment.Exit((int)ICST_ERROR.EnableError);
                            }
                        }

                        break;


                    // These two cases target USERBASEDREFRESHRATE and read back
                    // UserBasedRefreshRateFeatures rather than the ADAPTIVEDIMMING options.
                    case (int)ICST_CMD.CMD_OS_ZRR_ENABLED:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set OS ZRR enabled");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.USERBASEDREFRESHRATE,
                            FeatureProperty.ZeroRefreshRateEnabled,
                            true,
                            SettingsAccessType.LOCAL);
                        hupListener.WaitLog(2000);

                        var fstRRRE = clientBackendLink.GetOptions(FeatureType.USERBASEDREFRESHRATE, SettingsAccessType.LOCAL);
                        fstRRRE.Wait();
                        var fsRRRE = fstRRRE.Result;
                        if (fsRRRE is UserBasedRefreshRateFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((UserBasedRefreshRateFeatures)fsRRRE).ZeroRefreshRateEnabled));
                            if (((UserBasedRefreshRateFeatures)fsRRRE).ZeroRefreshRateEnabled == false)
                            {
                                Environment.Exit((int)ICST_ERROR.EnableError);
                            }
                        }

                        break;


                    case (int)ICST_CMD.CMD_OS_ZRR_DISABLED:
                       Trace.WriteLine(DateTime.Now.ToString() + ",Calling Set OS ZRR disabled");
                        hupListener.Reset();
                        clientBackendLink.SetOption(FeatureType.USERBASEDREFRESHRATE,
                            FeatureProperty.ZeroRefreshRateEnabled,
                            false,
                            SettingsAccessType.LOCAL);
                        hupListener.WaitLog(2000);

                        var fstRRRD = clientBackendLink.GetOptions(FeatureType.USERBASEDREFRESHRATE, SettingsAccessType.LOCAL);
                        fstRRRD.Wait();
                        var fsRRRD = fstRRRD.Result;
                        if (fsRRRD is UserBasedRefreshRateFeatures)
                        {
                           Trace.WriteLine(DateTime.Now.ToString() + "," + string.Format("now setting:{0} ",
                                ((UserBasedRefreshRateFeatures)fsRRRD).ZeroRefreshRateEnabled));

                            if (((UserBasedRefreshRateFeatures)fsRRRD).ZeroRefreshRateEnabled == true)
                            {
                                Environment.Exit((int)ICST_ERROR.EnableError);
                            }
                        }

                        break;
                }

            }
            catch (Exception ex)
            {
               // Task.Wait wraps a failure in an AggregateException, so the inner exception's
               // message is the one logged and matched; an exception thrown directly is used as
               // is.
               Trace.WriteLine(DateTime.Now.ToString()+","+string.Format("Error: {0}", (ex.InnerException ?? ex).Message));

                // Only the connection check turns message text into distinct codes: "not
                // compatible" gives VersionIncompatible (6), "not running" gives ServiceStopped
                // (1), anything else -1. The match is a case-sensitive substring search tested in
                // that order, so a message containing both phrases gives 6.
                if(commandType == (int)ICST_CMD.CMD_IS_CONNECTED)
                {
                    if((ex.InnerException ?? ex).Message.Contains("not compatible"))
                    {
                        Environment.Exit((int)ICST_ERROR.VersionIncompatible);
                    }
                    else if ((ex.InnerException ?? ex).Message.Contains("not running"))
                    {
                        Environment.Exit((int)ICST_ERROR.ServiceStopped);
                    }
                    else
                    {
                        Environment.Exit((int)ICST_ERROR.Failed);
                    }
                        
                }
                else
                {
                    Environment.Exit((int)ICST_ERROR.Failed);
                }
            }
            finally
            {
                // Runs when the try or catch finishes normally, which for the event monitor is
                // after the key press, so the link stays alive for the whole monitoring period.
                clientBackendLink.Dispose();
            }
        }

        /// <summary>
        /// Awaits a pending options request and reduces its outcome to an ICST_ERROR value: Success
        /// if it completes, ServiceStopped if the unwrapped failure message contains "not running",
        /// Failed for any other failure. Every exception is caught and logged here, and the faulted
        /// task is left for the caller to dispose.
        /// </summary>
        private static int CheckConnect(Task<FeatureSetting> fsTask, HupListener hupListener)
        {
            int result = (int)ICST_ERROR.Failed;
            try{
                    hupListener.Reset();
                    fsTask.Wait();
                    result = (int)ICST_ERROR.Success;
                }
            catch (Exception ex)
                {
                    Trace.WriteLine(DateTime.Now.ToString()+","+string.Format("Error: {0}", (ex.InnerException ?? ex).Message));

                    if ((ex.InnerException ?? ex).Message.Contains("not running"))
                    {
                        result = (int)ICST_ERROR.ServiceStopped;
                    } 
                }
            return result;
        }
        /// <summary>
        /// Command numbers accepted in args[0]. The high digits group them by feature: 0x01 to 0x09
        /// for ADAPTIVEDIMMING settings, 0x1_ for WAKE, 0x2_ for LOCK, 0x3_ for IgnoreHidInput,
        /// 0x4_ for ZeroRefreshRateEnabled, and 0x100 and 0x200 for the connection check and event
        /// monitor. On the command line they are decimal, so 0x11 is 17 and 0x200 is 512.
        /// </summary>
        private enum ICST_CMD
        {
            CMD_NONE = 0x0,
            CMD_ADAPTIVEDIM_ENABLED = 0x01,
            CMD_ADAPTIVEDIM_DISABLED = 0x02,
            CMD_AD_FAST = 0x03,
            CMD_AD_MID = 0x04,
            CMD_AD_SLOW = 0x05,
            /// <summary>
            /// CMD_AD_OS, CMD_AD_OS_V and CMD_AD_DIM_TARGET need a second argument, as do
            /// CMD_AD_EXT_DISP and CMD_LEAVE_FAST to CMD_LEAVE_SLOW.
            /// </summary>
            CMD_AD_OS = 0x06,
            CMD_AD_OS_V = 0x07,
            CMD_AD_DIM_TARGET = 0x08,
            CMD_AD_EXT_DISP = 0x09,

            CMD_APPROACH_ENABLED = 0x11,
            CMD_APPROACH_DISABLED = 0x12,

            CMD_LEAVE_ENABLED = 0x21,
            CMD_LEAVE_DISABLED = 0x22,
            CMD_LEAVE_FAST = 0x23,
            CMD_LEAVE_MID = 0x24,
            CMD_LEAVE_SLOW = 0x25,

            CMD_AD_IGNORE_HID_ENABLED = 0x31,
            CMD_AD_IGNORE_HID_DISABLED = 0x32,

            CMD_OS_ZRR_ENABLED = 0x41,
            CMD_OS_ZRR_DISABLED = 0x42,

            CMD_IS_CONNECTED = 0x100,
            CMD_EVENT_MONITOR = 0x200,
        }
        /// <summary>
        /// Process exit codes. Success is never passed to Environment.Exit; it is the code of a run
        /// that returns from Main, and CheckConnect uses it as a return value.
        /// </summary>
        private enum ICST_ERROR
        {
            Success = (0),
            ServiceStopped = (1),
            EnableError = (2),
            DisableError = (3),
            GetOptionsError = (4),
            SetOptionError = (5),
            VersionIncompatible = (6),
            Failed = (-1),

        }
    }
}
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// The attribute classes below reuse names that C# nullable analysis looks up in
    /// System.Diagnostics.CodeAnalysis (NotNullWhen, MaybeNull, AllowNull, DoesNotReturnIf);
    /// declared internal, they are visible only inside this assembly. NullableAnnotationAttribute
    /// carries no data and may be applied more than once to the same target.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true)]
    internal sealed class NullableAnnotationAttribute : Attribute
    {
        public NullableAnnotationAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    internal sealed class NotNullWhenAttribute : Attribute
    {
        /// <summary>
        /// The stored flag is the return value for which the annotated parameter is known non-null,
        /// as with [NotNullWhen(true)] on the out parameter of a Try method.
        /// </summary>
        public NotNullWhenAttribute(bool returnValue)
        {
            ReturnValue = returnValue;
        }

        public bool ReturnValue { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
    internal sealed class MaybeNullAttribute : Attribute
    {
        public MaybeNullAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = false)]
    internal sealed class AllowNullAttribute : Attribute
    {
        public AllowNullAttribute() { }
    }
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal class DoesNotReturnIfAttribute : Attribute
    {
        /// <summary>
        /// ParameterValue is the argument value for which the annotated method does not return;
        /// [DoesNotReturnIf(false)] on a bool parameter marks calls passing false as ending the
        /// flow.
        /// </summary>
        public DoesNotReturnIfAttribute(bool parameterValue)
        {
            ParameterValue = parameterValue;
        }

        public bool ParameterValue { get; }
    }
}
