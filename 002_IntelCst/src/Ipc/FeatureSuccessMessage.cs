using Intel.Cst.Client;
using Newtonsoft.Json;
using System.Linq;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Generic message sent from the Service to the SDK to communicate a feature type such
    /// as UKC file restore has READY state for new operation (e.g., PPV execution has been
    /// completed). This should only be used to communicate loading state of a feature to SDK Client.
    /// </summary>
    class FeatureSuccessMessage : UserClientGenericMessage
    {
        /// <summary>
        /// Feature type that the success notification is sent for.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public FeatureType FeatureType { get; private set; }

        /// <summary>
        /// Response type to differentiate loading ready notifcation from completion state
        /// notification.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public ResponseType ResponseType { get; private set; }

        /// <summary>
        /// Not tied to a request, so it carries no RequestID. ResponseType separates a "ready for a
        /// new operation" notice from a "completed" notice for the same feature.
        /// </summary>
        public FeatureSuccessMessage(FeatureType featureType,
            ResponseType responseType)
        {
            FeatureType = featureType;
            ResponseType = responseType;
        }
    }
}
