using System;
using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// The class JsonMessageTranslator is internal and implements both the IMessageDeserializer
    /// and IMessageSerializer interfaces. This class serves as one of the behinds-the-scenes processes
    /// that converts messages to and from JSON text.
    ///
    /// Type names are written on serialization and read on deserialization (serializerSettings,
    /// deserializerSettings), restricted to the types allowed by the MessageSerializationBinder.
    /// </summary>
    internal class JsonMessageTranslator : IMessageDeserializer, IMessageSerializer
    {
        /// <summary>
        /// TypeNameHandling.All writes a type name on every object, so the receiving side can
        /// rebuild the concrete message.
        /// </summary>
        private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.All,
            SerializationBinder = new MessageSerializationBinder()
        };

        /// <summary>
        /// Auto reads type names where they are present, still limited to the binder's allowed
        /// list.
        /// </summary>
        private readonly JsonSerializerSettings deserializerSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new MessageSerializationBinder()
        };

        public BaseMessage Deserialize(string theMessage)
        {
            // Returns null for empty or "null" JSON input instead of throwing.
            return JsonConvert.DeserializeObject<BaseMessage>(theMessage, this.deserializerSettings);
        }

        public string Serialize(BaseMessage theMessage)
        {
            return JsonConvert.SerializeObject(theMessage, this.serializerSettings);
        }
    }
}
