using Intel.Cst.Client;
using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Event message type to communicate the state change events of the features the Service is
    /// managing.
    /// </summary>
    [EventMessageSource]
    class EventMessage : UserClientGenericMessage
    {
        /// <summary>
        /// Event type of the current message. This denotes the event type which has triggered the
        /// event.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public EventType EventType { get; private set; }

        /// <summary>
        /// Feature type of the current event. This holds the feature type in which the current
        /// event is being triggered for.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public FeatureType FeatureType { get; private set; }

        /// <summary>
        /// Json format string of the payload data that is sent from the IPC service. This string
        /// is expected to be empty for most of the event message types that are being sent to the
        /// SDK.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public string Payload { get; private set; }

        /// <summary>
        /// Constructor to create a new event message that is sent from the Service to the SDK.
        /// </summary>
        /// <param name="eventType">Event type which triggered the event.</param>
        /// <param name="featureType">Feature type in which the current event is being triggered for.
        /// </param>
        /// <param name="payload">Json string of the payload data to be parsed by the sdk client.
        /// </param>
        public EventMessage(EventType eventType, FeatureType featureType, string payload = null)
            : base()
        {
            // These messages are not tied to a request, so they carry no RequestID.
            EventType = eventType;
            FeatureType = featureType;
            // Defaults to null. Most event types send no payload.
            Payload = payload;
        }
    }
}
