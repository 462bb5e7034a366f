using System;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Exception used to signal a mismatch between client and CST Service sdk versions.
    /// </summary>
    internal class SdkMismatchException : Exception
    {
        public string ServiceSdkVersion { get; }
        public string ClientSdkVersion { get; }

        /// <summary>
        /// Carries both version strings so the caller can report which side differs. The base
        /// message is left at its default.
        /// </summary>
        public SdkMismatchException(string serviceSdkVersion, string clientSdkVersion)
        {
            ServiceSdkVersion = serviceSdkVersion;
            ClientSdkVersion = clientSdkVersion;
        }
        
    }
}
