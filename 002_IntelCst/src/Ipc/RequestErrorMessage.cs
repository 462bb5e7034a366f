/*
 * Pairs an Error status with the request it answers, built from the request message when sending,
 * or from just its id when deserialized.
 */
using Intel.Cst.Ipc;

namespace Intel.Cst.Ipc
{
    internal class RequestErrorMessage : UserClientResponseMessage
    {
        public RequestErrorMessage(UserClientRequestMessage requestMessage,
            Intel.Cst.Client.Error status)
            : base(requestMessage, status)
        { }

        /// <summary>
        /// Json.NET calls this overload when deserializing, so the message is rebuilt from a
        /// numeric request id rather than a request object.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public RequestErrorMessage(long requestId,
            Intel.Cst.Client.Error status)
            : base(requestId, status)
        { }
    }
}
