using System.Linq;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Denotes the generic messages (typically the event messages) sent from the Service to the
    /// Client that are not tied to a request.
    /// </summary>
    abstract class UserClientGenericMessage : BaseMessage
    {
    }
}
