using Newtonsoft.Json;
using System.Linq;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Message that is sent from the User Client to the Service.
    /// </summary>
    abstract class UserClientRequestMessage : UserClientRequestResponseMessage
    {
        /// <summary>
        /// Constructor for a new UserClient request message; the request ID is left unset.
        /// </summary>
        public UserClientRequestMessage() : base()
        {
        }

        /// <summary>
        /// Constructor to deserialize a request message read from the drive/data and to create a
        /// new instance of it.
        /// </summary>
        /// <param name="requestId">Request mesasge ID.</param>
        public UserClientRequestMessage(long requestId) : base(requestId)
        {
        }
    }
}
