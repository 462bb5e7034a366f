using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Abstract message denoting the messages that are specific to a session.
    /// </summary>
    abstract class SessionSpecificMessage : BaseMessage
    {
    }
}
