namespace Intel.Cst.Ipc
{
    /// <summary>
    /// The client SDK version sent in the handshake; the service allows a client whose major
    /// version matches its own.
    /// </summary>
    internal static class SdkVersion
    {
        public const string Version = "1.0.0";
    }
}
