/*
 * Creates a named pipe client stream, by default for IntelCstServicePipe.
 */
using System.IO.Pipes;

namespace Intel.Cst.Ipc
{
    internal interface INamedPipeClientFactory
    {
        NamedPipeClientStream GetNamedPipeClient(string pipeName = "IntelCstServicePipe");
    }
}
