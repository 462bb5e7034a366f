using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Response message for the `SdkHandshakeRequestMessage` request message.
    /// </summary>
    class SdkHandshakeResponseMessage : BaseMessage
    {
        /// <summary>
        /// Version of Iipc agent service.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public readonly string ServiceSdkVersion;

        /// <summary>
        /// Boolean flag denoting if the server is allowing the communication channel communication
        /// accordinf to the SDK version compatibility.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public readonly bool ConnectionAllowed;

        /// <summary>
        /// Constructor to create a new SDK handshake response message.
        /// </summary>
        /// <param name="serviceSdkVersion">Version of Iipc agent service.</param>
        /// <param name="connectionAllowed">Boolean flag denoting if the server is allowing the
        /// communication channel communication accordinf to the SDK version compatibility.</param>
        public SdkHandshakeResponseMessage(string serviceSdkVersion, bool connectionAllowed)
        {
            // The service's version, sent back so the client can see which side it is talking to.
            ServiceSdkVersion = serviceSdkVersion;
            // When false, the client is expected not to use the channel further. This value
            // decides the result of the handshake.
            ConnectionAllowed = connectionAllowed;
        }
    }
}
