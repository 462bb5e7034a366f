/*
 * Turns a BaseMessage into its text form for sending.
 */
namespace Intel.Cst.Ipc
{
    internal interface IMessageSerializer
    {
        string Serialize(BaseMessage theMessage);
    }
}
