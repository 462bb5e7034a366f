/*
 * Registry lookup that throws NotImplementedException for every key.
 */
using System;

namespace Intel.Cst.Ipc
{
    internal class IpcLinuxRegistry : IIpcRegistry
    {
        public string? GetRegistryValue(string key)
        {
            throw new NotImplementedException();
        }
    }
}
