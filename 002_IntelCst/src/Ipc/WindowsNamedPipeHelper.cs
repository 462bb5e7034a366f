/*
 * Checks whether a named pipe exists on the local machine by testing its path in the pipe
 * namespace as a file, logging a trace message when it is absent.
 */
using Microsoft.Extensions.Logging;
using System.IO;

namespace Intel.Cst.Ipc
{
    internal class WindowsNamedPipeHelper : INamedPipeHelper
    {
        private readonly ILogger<WindowsNamedPipeHelper> logger;

        public WindowsNamedPipeHelper(ILogger<WindowsNamedPipeHelper> logger)
        {
            this.logger = logger;
        }

        public bool LocalNamedPipeExists(string pipeName)
        {
            // The "." server name limits the check to this computer's pipes.
            string pipePath = @"\\.\pipe\" + pipeName;
            var outcome = File.Exists(pipePath);

            if (!outcome)
            {
                logger.LogTrace("WindowsNamedPipeHelper.LocalNamedPipeExists() Unable to find named pipe.");
            }

            return outcome;
        }

    }
}
