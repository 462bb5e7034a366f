/*
 * Sends a named command with optional input asynchronously and gives back optional reply text.
 */
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    internal interface ICstIpcClient
    {
        Task<string?> ExecuteCommand(string commandString, object? inputData);
    }
}
