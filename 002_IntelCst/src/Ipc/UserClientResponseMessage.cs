using Intel.Cst.Client;
using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Abstract message to communicate the completion of a request message.
    /// </summary>
    abstract class UserClientResponseMessage : UserClientRequestResponseMessage
    {
        /// <summary>
        /// Completion status of the correponding message.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Error Status { get; private set; }

        /// <summary>
        /// Constructor to directly create a response message by specifying the request ID directly.
        /// </summary>
        /// <param name="requestId">Request message ID being replied to.</param>
        /// <param name="status">Completion status of the corresponding request.</param>
        public UserClientResponseMessage(long requestId, Error status)
        {
            // Assigned after the base parameterless constructor has set RequestID to null, so the
            // ID given here is the one that stays.
            RequestID = requestId;
            Status = status;
        }

        /// <summary>
        /// Constructor to create a response message for an active request message. This
        /// should be used for most of the cases for creating a response message.
        /// </summary>
        /// <param name="requestMessage">Request message that is being responded for.</param>
        /// <param name="status">Completion status of the corresponding request.</param>
        public UserClientResponseMessage(UserClientRequestMessage requestMessage, Error status)
        {
            // Throws InvalidOperationException if the request's ID was never set. A null
            // requestMessage throws NullReferenceException.
            RequestID = requestMessage.RequestID.Value;
            Status = status;
        }
    }
}
