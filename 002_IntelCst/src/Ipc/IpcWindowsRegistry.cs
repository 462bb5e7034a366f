/*
 * Reads named string values from a fixed current-user key in the Windows registry.
 */
using Microsoft.Win32;
using System;

namespace Intel.Cst.Ipc
{
    internal class IpcWindowsRegistry : IIpcRegistry
    {
        private const string CST_SERVICE_REGISTRY_PATH = @"HKEY_CURRENT_USER\Software\Intel\IntelCstService\";

        public string? GetRegistryValue(string key)
        {
            try
            {
                // Null when the key or value is missing or not a string; any exception also yields
                // null.
                return Registry.GetValue(CST_SERVICE_REGISTRY_PATH, key, null) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
