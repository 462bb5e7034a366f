/*
 * Limits which CLR types JSON type names may resolve to during deserialization. The default
 * constructor fixes the allowed set to the message and client data types exchanged with the
 * service. The second constructor accepts any list and keeps that same list object rather than
 * copying it. BindToType compares only the full type name and ignores the assembly name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Helps the JSON serializer/deserializer figure out what types are allowed to be serialized
    /// </summary>
    internal class MessageSerializationBinder : DefaultSerializationBinder
    {
        private readonly IList<Type> allowedTypes;

        public MessageSerializationBinder()
        {
            this.allowedTypes = new List<Type>()
            {
                typeof(EventMessage),
                typeof(FeatureErrorMessage),
                typeof(FeatureSuccessMessage),
                typeof(Client.Error),
                typeof(Client.LockFeatures),
                typeof(Client.WakeFeatures),
                typeof(Client.NoLockOnPresenceFeatures),
                typeof(Client.AppFeatures),
                typeof(Client.AdaptiveDimmingFeatures),
                typeof(RequestErrorMessage),
                typeof(Client.FeatureCapability),
                typeof(ExecuteCommandRequestMessage),
                typeof(ExecuteCommandResponseMessage),
                typeof(SdkHandshakeRequestMessage),
                typeof(SdkHandshakeResponseMessage),
            };
        }

        public MessageSerializationBinder(IList<Type> allowedTypes)
        {
            this.allowedTypes = allowedTypes;
        }

        // binding a concrete event to an assemblyName/typeName
        public override Type BindToType(string? assemblyName, string typeName)
        {
            // Returns null for any name not in the list. Two entries with the same FullName would
            // make SingleOrDefault throw InvalidOperationException.
            return this.allowedTypes
                   .SingleOrDefault(allowedType => allowedType.FullName == typeName);
        }
    }
}
