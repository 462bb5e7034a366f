using Intel.Cst.Ipc;
using Newtonsoft.Json;
using System;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// The Json.NET constructor below takes requestId as a non-nullable long. A message whose
    /// RequestID is still null cannot be read back through it.
    /// </summary>
    [RequestMessageSource]
    class ExecuteCommandRequestMessage : UserClientRequestMessage
    {
        /// <summary>
        /// String name of the command to be executed.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string CommandString { get; private set; }

        /// <summary>
        /// Input data for the execute command request message in the JSON format; expected to be
        /// null for some of the command types.
        /// </summary>
        [JsonProperty(Required = Required.AllowNull)]
        public string JsonInputValue { get; private set; }

        /// <summary>
        /// Constructor to create a new execute command request message with the given input.
        /// </summary>
        /// <param name="commandString">String command name to be executed.</param>
        /// <param name="jsonInputValue">Input data value (in the form of a json object) to be used for
        /// performing the specified command request.</param>
        public ExecuteCommandRequestMessage(string commandString, string jsonInputValue)
        {
            // Both values are stored as given, with no check. A null command name is accepted
            // here, but the Required.Always attribute rejects it on deserialization.
            CommandString = commandString;
            // Null is allowed here and on the wire, for commands that take no input.
            JsonInputValue = jsonInputValue;
        }

        /// <summary>
        /// Constructor to deserialize a request message read from the drive/data and to create a
        /// new instance of it.    
        /// </summary>
        /// <remarks>This should only be called internally within the framework.</remarks>
        /// <param name="requestId">Request ID assigned for the request message.</param>
        /// <param name="commandString">String command name to be executed.</param>
        /// <param name="jsonInputValue">Input data value (in the form of a json object) to be used for
        /// performing the specified command request.</param>
        [JsonConstructor]
        public ExecuteCommandRequestMessage(long requestId, string commandString,
            string jsonInputValue) : base(requestId)
        {
            // Json.NET matches these parameters to the property names case-insensitively. For
            // example, requestId binds to RequestID.
            CommandString = commandString;
            JsonInputValue = jsonInputValue;
        }
    }
}
