using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// This message is used for requesting a new communication channel setup between
    /// the service and an Client Sdk instance.
    /// </summary>
    [RequestMessageSource]
    class SdkHandshakeRequestMessage : BaseMessage
    {
        /// <summary>
        /// Version of the Client SDK that requests the connection.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public readonly string SdkVersion;

        /// <summary>
        /// Constructor for sending a new handshake request message.
        /// </summary>
        /// <param name="sdkVersion">Version of the Client SDK that requests the connection.</param>
        public SdkHandshakeRequestMessage(string sdkVersion)
        {
            // The version string is stored as given. Required.Always makes deserialization fail
            // when the field is absent or null.
            SdkVersion = sdkVersion;
        }
    }
}
