using Intel.Cst.Client;
using Newtonsoft.Json;
using System.Linq;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Abstract message for all the request and response messages to/from the Service and the
    /// Client.
    /// </summary>
    abstract class UserClientRequestResponseMessage : RequestResponseBaseMessage
    {
        /// <summary>
        /// Constructor for a new request message; the request ID is left unset.
        /// </summary>
        public UserClientRequestResponseMessage() : base()
        {
        }

        /// <summary>
        /// Constructor for a response message; this constructor pre-configures a response message
        /// with the given request ID.
        /// </summary>
        /// <param name="requestId">ID for the request being responded to.</param>
        public UserClientRequestResponseMessage(long requestId) : base(requestId)
        {
        }
    }
}
