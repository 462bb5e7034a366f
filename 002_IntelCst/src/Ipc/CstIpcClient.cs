/*
 * Connects a client application to the service over the message bus. Outgoing commands go through
 * the IPC caller as request messages, while service events and feature success and error messages
 * come back through registrations made in the constructor. Every event type is bound to one
 * handler with a single fixed context value, and that handler parses the payload before passing it
 * to the feature callback. ExecuteCommand serializes its input to JSON, awaits the remote reply
 * and turns every failure path into an exception the client can catch.
 */
using Intel.Cst.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Client implementation for CST Ipc.
    /// </summary>
    internal class CstIpcClient : ICstIpcClient, IMessageHandler<FeatureSuccessMessage>, IMessageHandler<FeatureErrorMessage>
    {
        private readonly IIpcCaller ipcCaller;
        private readonly IIpcEventReceiver ipcEventReceiver;
        private readonly IFeatureCallback callback;
        private readonly ILogger<CstIpcClient> logger;
        private readonly IMessageBroker messageBroker;
        private readonly IMessageProxy messageProxy;

        /// <summary>
        /// We need a single callback context for communicating with old applications using IAppCallbackHandler.
        /// </summary>
        private const ulong LEGACY_CALLBACK_MAGIC = 9158614421543960165UL;

        public CstIpcClient(
            ILogger<CstIpcClient> logger,
            IIpcCaller ipcCaller,
            IIpcEventReceiver ipcEventReceiver,
            IFeatureCallback callback,
            IMessageBroker messageBroker,
            IMessageProxy messageProxy)
        {
            this.ipcCaller = ipcCaller;
            this.ipcEventReceiver = ipcEventReceiver;
            this.messageBroker = messageBroker;
            this.messageProxy = messageProxy;

            this.callback = callback;
            this.logger = logger;

            // Enum.GetValues yields every declared member, including None, so the handler also
            // receives EventType.None events and passes them on with no parsed data.
            foreach (EventType type in Enum.GetValues(typeof(EventType)))
            {
                ipcEventReceiver.RegisterEventCallback(type, LEGACY_CALLBACK_MAGIC, CallbackHandler);
            }

            // this class will receive the responses to our requests in HandleMessageAsync
            // as opposed to the IpcCaller, which will get the service response asynchronously
            this.messageBroker.RegisterFeatureSuccessMessageHandler(this);
            this.messageBroker.RegisterFeatureErrorMessageHandler(this);
        }

        private void RegisterEventCallback(EventType type, ulong context, Action<EventType, FeatureType, ulong, string?> incomingCallback)
        {
            ipcEventReceiver.RegisterEventCallback(type, context, incomingCallback);
        }

        private void CallbackHandler(
            EventType eventType,
            FeatureType featureType,
            ulong context,
            string? payload)
        {
            // The constructor registers this handler only with the constant context, so a
            // different value means another path registered it; the event is still processed.
            if (context != LEGACY_CALLBACK_MAGIC)
            {
                this.logger.LogWarning("Someone registered this handler outside of InitializeLegacyAppCallback!");
            }

            // eventData stays null when the event type is None or when parsing throws, and the
            // callback is still invoked with null in both cases.
            object? eventData = default;

            try
            {
                if (eventType != EventType.None)
                {
                    // The null-forgiving operator only silences the compiler: a null payload
                    // reaches the parser as is, and any exception it throws is caught below.
                    eventData = EventDataParser.GetEventData(eventType, payload!);
                }
            }
            catch (Exception err)
            {
                this.logger.LogError($"Unable to parse event payload! Exception: {err}");
            }

            // handle the exceptions during our event callback.
            // Capturing it will allow us to continue processing events
            try
            {
                // Exceptions from client code are logged rather than rethrown, so one faulty
                // callback does not stop delivery of later events.
                this.callback?.OnEvent(featureType, eventType, eventData);
            }
            catch (Exception err)
            {
                this.logger.LogError($"Unhandled client exception during event [{featureType}, {eventType}, {payload}] callback! Check the client application code: {err}");
            }
        }

        /// <summary>
        /// Returns the service's JSON reply text for the command. NoConnectionException,
        /// TimeoutException and ErrorException pass through unchanged, and any other failure
        /// becomes an ErrorException of type ExecuteCommandError.
        /// </summary>
        public async Task<string?> ExecuteCommand(string commandString, object? inputData)
        {
            ExecuteCommandRequestMessage executeCommandRequest;
            ExecuteCommandResponseMessage? executeCommandResponse;

            try
            {
                // Runs before the request is built, so a connection failure surfaces ahead of any
                // serialization or remote call.
                this.messageProxy.CheckConnection();

                string serializedInput = JsonConvert.SerializeObject(inputData);

                executeCommandRequest = new ExecuteCommandRequestMessage(commandString, serializedInput);

                // The cast sits inside the try, so a reply of another type raises
                // InvalidCastException, which the general catch wraps as ExecuteCommandError. A
                // null reply casts to null and is checked after the try.
                executeCommandResponse = (ExecuteCommandResponseMessage) await this.ipcCaller.RemoteCall(executeCommandRequest, CancellationToken.None).ConfigureAwait(false);
            }
            catch (NoConnectionException)
            {
                // These exception types already carry meaning for the client, so they are rethrown
                // with their original stack instead of being wrapped.
                throw;
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (ErrorException)
            {
                throw;
            }
            catch (Exception err)
            {
                this.logger.LogError("Error communicating with ICST service: " + err);

                // convert all of our unhandled exceptions to a public exception that the client can handle
                throw new ErrorException(new Error { ErrorType = ErrorType.ExecuteCommandError, Description = $"Failed to communicate with the ICST service: {err}" });
            }

            if (executeCommandResponse == null)
            {
                throw new ErrorException(new Error { ErrorType = ErrorType.ExecuteCommandError, Description = "Null response received" });
            }

            // A reply whose status is not NoError is surfaced with the service's own Error object,
            // which keeps its type and description.
            if (executeCommandResponse.Status.ErrorType != ErrorType.NoError)
            {
                throw new ErrorException(executeCommandResponse.Status);
            }

            return executeCommandResponse.ResponseJson;
        }

        public async Task HandleMessageAsync(FeatureSuccessMessage message)
        {
            // Task.Run moves the client callback onto the thread pool. Unlike CallbackHandler, an
            // exception from OnSuccess or OnError is not caught here and reaches whoever awaits
            // this task.
            await Task.Run(() =>
            {
                this.callback?.OnSuccess(message.FeatureType, message.ResponseType);
            }).ConfigureAwait(false);
        }
        public async Task HandleMessageAsync(FeatureErrorMessage message)
        {
            await Task.Run(() =>
            {
                this.callback?.OnError(message.FeatureType, message.State);
            }).ConfigureAwait(false);
        }
    }
}
