using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Base for messages paired by request ID. The ID is nullable so a new request can exist before
    /// an ID is assigned.
    /// </summary>
    abstract class RequestResponseBaseMessage : SessionSpecificMessage
    {
        /// <summary>
        /// Required.Always makes Json.NET reject input that lacks this property. An explicit null
        /// still deserializes, so a read message can hold a null ID.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public long? RequestID;

        /// <summary>
        /// Constructor for a new request message; the request ID is left unset.
        /// </summary>
        public RequestResponseBaseMessage()
        {
            // Left null until an ID is assigned. Code that reads RequestID.Value on a request that
            // has not yet been given an ID throws.
            RequestID = null;
        }

        /// <summary>
        /// Constructor for a response message; this constructor pre-configures a response message
        /// with the given request ID.
        /// </summary>
        /// <param name="requestID">ID for the request being responded to.</param>
        public RequestResponseBaseMessage(long requestID)
        {
            RequestID = requestID;
        }
    }
}
