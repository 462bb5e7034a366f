using Intel.Cst.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// The IpcEventReceiver class, once instantiated, subscribes to the message bus for EventMessages
    /// and processes the ones that it receives from the service. Each EventMessage carries
    /// its event type, the feature type and a payload.
    ///
    /// Callbacks are registered per event type together with a context value. When an EventMessage
    /// is received, every callback registered for its event type is invoked with the event type,
    /// the feature type, the callback's context and the Payload property of the message.
    /// </summary>
    internal class IpcEventReceiver : IIpcEventReceiver, IMessageHandler<EventMessage>
    {
        private readonly IMessageBroker messageBroker;
        private readonly ILogger<IpcEventReceiver> logger;

        //                            Type                                ,              Action,           context
        private readonly ConcurrentDictionary<EventType, ConcurrentDictionary<Tuple<Action<EventType, FeatureType, ulong, string?>, ulong>, byte>> eventCallbacks = new ConcurrentDictionary<EventType, ConcurrentDictionary<Tuple<Action<EventType, FeatureType, ulong, string?>, ulong>, byte>>();

        public IpcEventReceiver(ILogger<IpcEventReceiver> logger, IMessageBroker messageBroker)
        {
            this.logger = logger;

            this.messageBroker = messageBroker;
            this.messageBroker.RegisterEventMessageHandler(this);
        }

        public void RegisterEventCallback(EventType type, ulong context, Action<EventType, FeatureType, ulong, string?> callback)
        {
            ConcurrentDictionary<Tuple<Action<EventType, FeatureType, ulong, string?>, ulong>, byte>? callbacks;

            // Two threads can both miss the lookup; the slower TryAdd then fails and takes the
            // dictionary the other one added.
            if (!this.eventCallbacks.TryGetValue(type, out callbacks))
            {
                callbacks = new ConcurrentDictionary<Tuple<Action<EventType, FeatureType, ulong, string?>, ulong>, byte>();

                if (!this.eventCallbacks.TryAdd(type, callbacks) && !this.eventCallbacks.TryGetValue(type, out callbacks))
                {
                    throw new Exception($"Unable to register event callback for event type {type}!");
                }
            }

            // add the new callback together with its context
            Tuple<Action<EventType, FeatureType, ulong, string?>, ulong> newCallbackData = new Tuple<Action<EventType, FeatureType, ulong, string?>, ulong>(callback, context);
            // The dictionary is used as a set, so the same callback and context registered twice
            // is stored once and runs once per event.
            callbacks.TryAdd(newCallbackData, 0);
        }

        public async Task HandleMessageAsync(EventMessage request)
        {
            try
            {
                EventType eventType = request.EventType;
                ConcurrentDictionary<Tuple<Action<EventType, FeatureType, ulong, string?>, ulong>, byte>? callbacks;

                if (this.eventCallbacks.TryGetValue(eventType, out callbacks))
                {
                    // Make sure we don't block the thread by calling the callbacks asynchronously
                    await Task.Run(() =>
                    {
                        Parallel.ForEach(callbacks, callbackData =>
                        {
                            // A throwing callback makes Parallel.ForEach raise an
                            // AggregateException, which the catch below logs once for the whole
                            // event.
                            callbackData.Key.Item1(eventType, request.FeatureType, callbackData.Key.Item2, request.Payload);
                        });
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception err)
            {
                this.logger.LogError($"Failed to call the callback on event {request} due to error {err}");
            }
        }
    }
}
