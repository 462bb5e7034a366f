/*
 * Turns a message text back into a BaseMessage object.
 */
namespace Intel.Cst.Ipc
{
    internal interface IMessageDeserializer
    {
        BaseMessage Deserialize(string theMessage);
    }
}
