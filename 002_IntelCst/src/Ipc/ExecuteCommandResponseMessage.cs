using Intel.Cst.Client;
using Intel.Cst.Ipc;
using Newtonsoft.Json;
using System;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Echoes the request's ID so the client can match the response to its pending request.
    /// </summary>
    class ExecuteCommandResponseMessage : UserClientResponseMessage
    {
        /// <summary>
        /// String of the JSON data to be returned to the SDK developer which requested the command
        /// to be executed.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public string ResponseJson { get; private set; }

        /// <summary>
        /// Constructor to create an execute command response message. This should be called whenever
        /// the response message is being created for an execute command request being processed.
        /// </summary>
        /// <param name="requestMessage">Request message that is being responded.</param>
        /// <param name="status">Completion status of the request being responded to.</param>
        /// <param name="responseJson">String of the JSON data for a data message to be returned
        /// to the SDK developer who requested the command to be executed.</param>
        public ExecuteCommandResponseMessage(ExecuteCommandRequestMessage requestMessage,
            Error status, string responseJson) : base(requestMessage, status)
        {
            // May be null, for example when Status reports a failure and there is no data to
            // return.
            ResponseJson = responseJson;
        }

        /// <summary>
        /// Constructor to deserialize a response message read from the drive/data and to create
        /// a new instance of it.
        /// </summary>
        /// <remarks>This should only be called internally within the framework.</remarks>
        /// <param name="requestId">Request ID to which the response is being passed for.</param>
        /// <param name="status">Completion status of the request being responded to.</param>
        /// <param name="responseJson">String of the JSON data for a data message to be returned
        /// to the SDK developer who requested the command to be executed.</param>
        [JsonConstructor]
        public ExecuteCommandResponseMessage(long requestId, Error status, string responseJson)
            : base(requestId, status)
        {
            // Json.NET matches the requestId parameter to RequestID. A null RequestID in the JSON
            // cannot bind to the long parameter.
            ResponseJson = responseJson;
        }
    }
}
