/*
 * Gives a feature-level client API over an IPC command channel: each public request builds a
 * command string and payload, sends it through ExecuteCommand with retries on lost connection or
 * timeout, and deserializes the JSON reply into the requested type. Failures become an
 * ErrorException carrying an Error whose ErrorType names the operation that failed. Enable and
 * Disable do not throw; they report failures to the IFeatureCallback instead. Connection changes
 * raised by the message transport are forwarded to the same callback on a thread-pool task. Once
 * disposed, the transport handler is detached and further commands throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Intel.Cst.Ipc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Intel.Cst.Client
{
    /// <summary>
    /// Holds the callback, IPC client and transport for one client session; the public constructor
    /// also owns the service manager that created them.
    /// </summary>
    internal class ClientBackendLink : IDisposable
    {
        /// <summary>
        /// Milliseconds waited between attempts in ExecuteWithResiliency, since Task.Delay takes
        /// milliseconds.
        /// </summary>
        private const int RETRY_DELAY = 250;

        private readonly IFeatureCallback callback;
        private readonly ICstIpcClient ipcClient;
        private CstClientServiceManager serviceManager;
        private IClientMessageTransport<NamedPipeAppMessageTransport> messageTransport;
        /// <summary>
        /// One entry per FeatureType, each a JsonConvert.DeserializeObject&lt;T&gt; closed over
        /// that feature's settings class; GetOptions looks it up to build the concrete result.
        /// </summary>
        private Dictionary<FeatureType, MethodInfo> settingsBinder;
        private ILogger logger;
        /// <summary>
        /// Caps attempts per command; ExecuteWithResiliency makes at least one attempt even when
        /// this is 0.
        /// </summary>
        private readonly uint maxRetries;
        private bool disposedValue;

        /// <summary>
        /// Builds its own service manager and takes the transport, IPC client and logger from it,
        /// subscribing to connection changes before the transport's background task is started.
        /// </summary>
        public ClientBackendLink(IFeatureCallback callback, ClientBackendLinkOptions options = null)
        {
            if (options == null)
            {
                // A null options argument falls back to the default retry count.
                options = new ClientBackendLinkOptions(ClientBackendLinkOptions.DEFAULT_MAX_RETRIES);
            }

            this.maxRetries = options.MaxRetries;

            this.callback = callback;

            this.serviceManager = new CstClientServiceManager(callback);
            this.messageTransport = this.serviceManager.UserClientMessageTransport;

            this.messageTransport.OnIpcConnectionChange += this.HandleIpcConnectionChange;

            this.ipcClient = this.serviceManager.IpcClient;
            this.logger = this.serviceManager.logger;

            // The binder must be filled before GetOptions runs, so it is built in both
            // constructors.
            this.InitSettingsBinder();

            this.serviceManager.StartBackgroundTasks();
        }

        /// <summary>
        /// Takes every dependency directly; serviceManager stays null here, so no background task
        /// is started and Dispose has no manager to release.
        /// </summary>
        internal ClientBackendLink(ILogger logger, IFeatureCallback callback, ICstIpcClient ipcClient, ClientBackendLinkOptions options, IClientMessageTransport<NamedPipeAppMessageTransport> messageTransport)
        {
            if (options == null)
            {
                options = new ClientBackendLinkOptions(ClientBackendLinkOptions.DEFAULT_MAX_RETRIES);
            }

            this.logger = logger;
            this.callback = callback;
            this.ipcClient = ipcClient;
            this.messageTransport = messageTransport;
            this.messageTransport.OnIpcConnectionChange += this.HandleIpcConnectionChange;
            this.maxRetries = options.MaxRetries;
            this.InitSettingsBinder();
        }

        /// <summary>
        /// Normalizes failures for the task-returning APIs. An ErrorException keeps its Error but
        /// has its ErrorType replaced by the caller's. For example, exhausted retries inside
        /// SetOption surface as SetOptionError rather than ExecuteCommandError. Any other exception
        /// is wrapped in a new Error built by messageFormatter.
        /// </summary>
        private async Task ExecuteWithLegacyErrorHandling(Func<Task> method, ErrorType errorType, Func<string, string> messageFormatter)
        {
            try
            {
                await method().ConfigureAwait(false);
            }
            catch (ErrorException errorEx)
            {
                errorEx.ErrorObject.ErrorType = errorType;
                // pass exception thrown from the called method to the callback
                throw;
            }
            catch (Exception ex)
            {
                // The formatter only sees ex.Message; the full exception with its stack goes to
                // the debug log on the next lines.
                var errorMessage = messageFormatter(ex.Message);
                Error error = new Error { ErrorType = errorType, Description = errorMessage };
                logger?.LogError(error.Description);
                logger?.LogDebug($"{errorMessage} {ex}");

                // new error object to wrap errors thrown from exception to the callback in a common format
                throw new ErrorException(error);
            }
        }

        /// <summary>
        /// Same handling as the non-generic version, but passes the method's result through on
        /// success.
        /// </summary>
        private async Task<T> ExecuteWithLegacyErrorHandling<T>(Func<Task<T>> method, ErrorType errorType, Func<string, string> messageFormatter)
        {
            try
            {
                return await method().ConfigureAwait(false);
            }
            catch (ErrorException errorEx)
            {
                errorEx.ErrorObject.ErrorType = errorType;
                // pass exception thrown from the called method to the callback
                throw;
            }
            catch (Exception ex)
            {
                var errorMessage = messageFormatter(ex.Message);
                Error error = new Error { ErrorType = errorType, Description = errorMessage };
                logger?.LogError(error.Description);
                logger?.LogDebug($"{errorMessage} {ex}");

                // new error object to wrap errors thrown from exception to the callback in a common format
                throw new ErrorException(error);
            }
        }

        /// <summary>
        /// Blocks on SetOption, and GetResult rethrows the ErrorException itself rather than an
        /// AggregateException. No exception escapes: the ErrorType is rewritten to EnableError and
        /// the Error goes to callback.OnError, so with a null callback the failure is only logged.
        /// </summary>
        public void Enable(FeatureType featureType)
        {
            logger?.LogDebug($"Enabling feature {featureType}");

            try
            {
                // The value travels as a JSON text ("true"), not as a boolean.
                SetOption(featureType, FeatureProperty.FeatureEnabled, JsonConvert.SerializeObject(true), SettingsAccessType.LOCAL).GetAwaiter().GetResult();
            }
            catch (ErrorException errorEx)
            {
                errorEx.ErrorObject.ErrorType = ErrorType.EnableError;
                callback?.OnError(featureType, errorEx.ErrorObject);
            }
            catch (Exception ex)
            {
                Error error = new Error { ErrorType = ErrorType.EnableError, Description = $"Enable {featureType} error: {ex.Message}" };
                callback?.OnError(featureType, error);
                logger?.LogError(error.Description);
                logger?.LogDebug($"Error enabling {featureType}! {ex}");
            }
        }

        /// <summary>
        /// Mirror of Enable that sends false and reports failures as DisableError.
        /// </summary>
        public void Disable(FeatureType featureType)
        {
            logger?.LogDebug($"Disabling feature {featureType}");

            try
            {
                SetOption(featureType, FeatureProperty.FeatureEnabled, JsonConvert.SerializeObject(false), SettingsAccessType.LOCAL).GetAwaiter().GetResult();
            }
            catch (ErrorException errorEx)
            {
                errorEx.ErrorObject.ErrorType = ErrorType.DisableError;
                callback?.OnError(featureType, errorEx.ErrorObject);
            }
            catch (Exception ex)
            {
                Error error = new Error { ErrorType = ErrorType.DisableError, Description = $"Disable {featureType} error: {ex.Message}" };
                callback?.OnError(featureType, error);
                logger?.LogError(error.Description);
                logger?.LogDebug($"Error disabling {featureType}! {ex}");
            }
        }

        /// <summary>
        /// Sends one property change keyed by PayloadType names; any failure comes back as an
        /// ErrorException of type SetOptionError.
        /// </summary>
        public Task SetOption(FeatureType featureType, FeatureProperty property, object propertyValue, SettingsAccessType settingsMode = SettingsAccessType.LOCAL)
        {
            logger?.LogDebug($"Setting {property} for {featureType}");
            return ExecuteWithLegacyErrorHandling(async () =>
            {
                var command = CommandType.set_option.ToString();
                var data = new Dictionary<string, object>
                {
                    { PayloadType.FeatureType.ToString(), featureType },
                    { PayloadType.FeatureProperty.ToString(), property },
                    { PayloadType.PropertyValue.ToString(), propertyValue },
                    { PayloadType.SettingsAccessType.ToString(), settingsMode },
                };
                await ExecuteCommand(command, data).ConfigureAwait(false);

            }, ErrorType.SetOptionError, (exceptionMessage) => $"Failed to set option {featureType}.{property}! Error: {exceptionMessage}");
        }

        /// <summary>
        /// The reply is passed to the binder entry for featureType and invoked statically (null
        /// target), so the result is that feature's concrete settings class cast to FeatureSetting.
        /// A value missing from the binder throws KeyNotFoundException, which is reported as
        /// GetOptionsError.
        /// </summary>
        public Task<FeatureSetting> GetOptions(FeatureType featureType, SettingsAccessType settingsMode = SettingsAccessType.LOCAL)
        {
            logger?.LogDebug($"Getting options for {featureType}");

            return ExecuteWithLegacyErrorHandling(async () =>
            {
                var command = CommandType.get_options.ToString();

                var data = new Dictionary<string, object>
                {
                    { PayloadType.FeatureType.ToString(), featureType },
                    { PayloadType.SettingsAccessType.ToString(), settingsMode },
                };

                var optionsString = await ExecuteCommand(command, data).ConfigureAwait(false);

                // invoke deserializeObject with generics on the specific options
                return (FeatureSetting)settingsBinder[featureType].Invoke(null, new object[] { optionsString });
            },
            ErrorType.GetOptionsError,
            (exceptionMessage) => $"Error getting options for {featureType}! Error: {exceptionMessage}");
        }

        public Task<HumanPresenceStatus> GetHumanPresenceStatus(HumanPresenceStatusType presenceType)
        {
            logger?.LogDebug($"Sending human presence status request for {presenceType}");
            return ExecuteWithLegacyErrorHandling(async () =>
            {
                // The request kind is appended to the command name after a single space, and
                // presenceType travels as the payload.
                var command = CommandType.get_value.ToString() + " " + RequestType.HUMAN_PRESENCE_STATUS.ToString();

                var statusString = await ExecuteCommand(command, presenceType).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<HumanPresenceStatus>(statusString);
            },
            ErrorType.GetHumanPresenceError,
            (exceptionMessage) => $"Failed to get human presence status! Error: {exceptionMessage}");
        }

        public Task<FeatureCapability> GetFeatureCapability(FeatureType featureType)
        {
            logger?.LogDebug($"Sending request for {featureType} capability");

            return ExecuteWithLegacyErrorHandling(async () =>
            {
                var command = CommandType.get_value.ToString() + " " + RequestType.FEATURE_CAPABILITY.ToString();

                // The reply string is expected to be JSON for a single FeatureCapability.
                var capabilityString = await ExecuteCommand(command, featureType).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<FeatureCapability>(capabilityString);
            },
            ErrorType.GetFeatureCapabilityError,
            (exceptionMessage) => $"Failed to get capability for feature {featureType}! Error: {exceptionMessage}");
        }

        public Task<IDictionary<FeatureType, FeatureCapability>> GetAllFeatureCapabilities()
        {
            logger?.LogDebug("Sending request to get all feature capabilities");

            return ExecuteWithLegacyErrorHandling(async () =>
            {
                var command = CommandType.get_value.ToString() + " " + RequestType.ALL_FEATURE_CAPABILITIES.ToString();
                // This request carries no payload, so null is sent as inputData.
                var capabilityString = await ExecuteCommand(command, null).ConfigureAwait(false);
                return JsonConvert.DeserializeObject<IDictionary<FeatureType, FeatureCapability>>(capabilityString);
            },
            ErrorType.GetFeatureCapabilityError,
            (exceptionMessage) => $"Failed to get feature capabilities! Error: {exceptionMessage}");
        }

        /// <summary>
        /// Not wrapped in the legacy error handling. Exhausted retries surface as
        /// ExecuteCommandError, and any other exception propagates unchanged. snoozeTime is in
        /// milliseconds, per the log text.
        /// </summary>
        public async Task SnoozeOnlookerDetection(int snoozeTime)
        {
            logger?.LogDebug($"Sending request to snooze OnlookerDetection for {snoozeTime}ms");

            var command = CommandType.set_value.ToString() + " " + RequestType.ONLOOKER_SNOOZE.ToString();
            await ExecuteCommand(command, snoozeTime).ConfigureAwait(false);
        }

        public Task<string> ExecuteCommand(string commandString, object inputData)
        {
            // Disposal is checked once, before the first attempt; retries already under way are
            // not interrupted by a later Dispose.
            this.ThrowIfDisposed();

            return this.ExecuteWithResiliency(() =>
            {
                return this.ipcClient.ExecuteCommand(commandString, inputData);
            });
        }

        /// <summary>
        /// Runs the callback on the thread pool so callback code never runs on the transport's
        /// event-raising thread. Exceptions from the callback are logged and swallowed. A true
        /// status reports EVENT_SERVICE_RECOVERED with the service SDK version; false reports a
        /// ServiceStopped error.
        /// </summary>
        private void HandleIpcConnectionChange(bool status)
        {
            Task.Run(() =>
            {
                try
                {
                    if (status)
                    {
                        var connectionInfo = new CstConnectionInfo
                        {
                            ServiceSdkVersion = this.messageTransport.GetServiceSdkVersion()
                        };
                        this.callback?.OnEvent(FeatureType.APPLICATION, EventType.EVENT_SERVICE_RECOVERED, connectionInfo);
                    }
                    else
                    {
                        var error = new Error { ErrorType = ErrorType.ServiceStopped, Description = "Lost connection to ICST!" };
                        this.callback?.OnError(FeatureType.APPLICATION, error);
                    }
                }
                catch (Exception e)
                {
                    this.logger?.LogError($"Exception on client callback thread during service connection event! {e}");
                }
            });
        }

        /// <summary>
        /// Unsubscribes from the transport on both the explicit and finalizer paths. Only explicit
        /// disposal releases the service manager, which cancels the transport task and disposes the
        /// container, and clears the references. disposedValue makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                logger?.LogDebug("ClientBackendLink disposed!");

                if (this.messageTransport != null)
                {
                    this.messageTransport.OnIpcConnectionChange -= this.HandleIpcConnectionChange;
                }

                if (disposing)
                {
                    this.serviceManager?.Dispose();
                    this.serviceManager = null;

                    this.messageTransport = null;

                    this.logger = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Finalizer path: managed references are left alone and only the event handler is
        /// detached.
        /// </summary>
        ~ClientBackendLink()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Explicit disposal already did the cleanup, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Generates the json deserializers.
        /// We build the json deserializer using a combination of FeatureType and the Setting Class
        /// instead of GetOptions<T>(), so that client app doesn't have to specify the output type.
        /// </summary>
        private void InitSettingsBinder()
        {
            // Each FeatureType member must carry a SettingsAttribute. GetCustomAttribute returns
            // null otherwise, and the constructor would then fail with NullReferenceException.
            this.settingsBinder = new Dictionary<FeatureType, MethodInfo>();

            foreach (FeatureType featureType in Enum.GetValues(typeof(FeatureType)))
            {
                var type = typeof(FeatureType).GetField(Enum.GetName(typeof(FeatureType), featureType)).GetCustomAttribute<SettingsAttribute>().SettingsClass;

                // Takes the first generic DeserializeObject overload that GetMethods returns;
                // GetOptions calls it with a single string argument.
                settingsBinder.Add(featureType, typeof(JsonConvert).GetMethods().Where(method => method.Name == "DeserializeObject").Where(method => method.IsGenericMethod).FirstOrDefault().MakeGenericMethod(type));
            }
        }

        /// <summary>
        /// Retries only NoConnectionException and TimeoutException; other exceptions propagate on
        /// the first failure. With maxRetries 3 and no connection, attempt 1 fails (i=1), waits 250
        /// ms, and attempt 2 fails (i=2). After another 250 ms wait, attempt 3 fails with i=3 &gt;=
        /// 3 and throws ExecuteCommandError after three attempts and 500 ms of delay.
        /// </summary>
        private async Task<T> ExecuteWithResiliency<T>(Func<Task<T>> function)
        {
            uint i = 1;
            do
            {
                try
                {
                    return await function().ConfigureAwait(false);
                }
                catch (NoConnectionException nce)
                {
                    if (i >= this.maxRetries)
                    {
                        this.logger?.LogError($"No connection to ICST on try {i} - max retries reached.");
                        throw new ErrorException(new Error { ErrorType = ErrorType.ExecuteCommandError, Description = "No connection to the ICST service. " + nce.Message });
                    }
                }
                catch (TimeoutException te)
                {
                    if (i >= this.maxRetries)
                    {
                        this.logger?.LogError($"No connection to ICST on try {i} - max retries reached.");
                        throw new ErrorException(new Error { ErrorType = ErrorType.ExecuteCommandError, Description = "No response received from the ICST service. " + te.Message });
                    }
                }

                await Task.Delay(RETRY_DELAY).ConfigureAwait(false);
                // checked makes uint wraparound throw OverflowException instead of restarting the
                // count at 0.
                i = checked(i + 1);
            }
            while (i <= this.maxRetries);

            throw new NoConnectionException();
        }

        /// <summary>
        /// Guards ExecuteCommand so that commands are refused once Dispose has run.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.disposedValue)
            {
                throw new ObjectDisposedException("Cannot execute with a disposed connection!");
            }
        }
    }
}
