/*
 * Creates a client stream for a named pipe on the local machine, opened for two-way asynchronous
 * I/O; the OS check picks between two helpers that build identical streams.
 */
using System.IO.Pipes;
using System.Runtime.InteropServices;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// A factory that is platform aware
    /// </summary>
    internal class NamedPipeClientFactory : INamedPipeClientFactory
    {
        /// <summary>
        /// "." names the local machine as the pipe server.
        /// </summary>
        private const string THIS_MACHINE = ".";
        private NamedPipeClientStream GetWindowsPipeClient(string pipeName)
        {
            return new NamedPipeClientStream(
                THIS_MACHINE, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }
        private NamedPipeClientStream GetLinuxPipeClient(string pipeName)
        {
            return new NamedPipeClientStream(THIS_MACHINE, pipeName,
                PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// The stream comes back unconnected; the caller must connect it and owns its disposal.
        /// </summary>
        public NamedPipeClientStream GetNamedPipeClient(string pipeName = "IntelCstServicePipe")
        {
            NamedPipeClientStream client;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                client = GetWindowsPipeClient(pipeName);
            }
            else
            {
                client = GetLinuxPipeClient(pipeName);
            }
            return client;
        }
    }
}
