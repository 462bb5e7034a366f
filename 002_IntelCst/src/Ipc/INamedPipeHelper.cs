/*
 * Tells whether a named pipe of the given name exists locally.
 */
namespace Intel.Cst.Ipc
{
    internal interface INamedPipeHelper
    {
        bool LocalNamedPipeExists(string pipeName);
    }
}
