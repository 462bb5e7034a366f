/*
 * Looks up a registry text value by key; the result can be null.
 */
namespace Intel.Cst.Ipc
{
    internal interface IIpcRegistry
    {
        string? GetRegistryValue(string key);
    }
}
