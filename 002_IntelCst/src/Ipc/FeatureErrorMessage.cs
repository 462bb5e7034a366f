using Intel.Cst.Client;
using Newtonsoft.Json;
using System.Linq;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Generic message sent from the Service to the SDK to communicate a feature in error state
    /// (e.g., PPV execution has been completed but due to an error). This should only be used to
    /// communicate the completion execute state of a feature to SDK Client.
    /// </summary>
    class FeatureErrorMessage : UserClientGenericMessage
    {
        /// <summary>
        /// Feature type that is presently in error state or in unknown state caused by a sudden
        /// break in Client operation.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public FeatureType FeatureType { get; private set; }

        /// <summary>
        /// Error value describing why the feature failed, or why its state is unknown.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Error State { get; private set; }

        /// <summary>
        /// Not tied to a request, so it carries no RequestID. Both values are required on the wire.
        /// </summary>
        public FeatureErrorMessage(FeatureType featureType, Error state) : base()
        {
            FeatureType = featureType;
            State = state;
        }
    }
}
