// Stand-in for the device-management broker client: the contract and message types MessageToast
// builds its request from, and the serializer that turns a message into a request parameter.
using System.IO;
using System.Xml.Serialization;

namespace Lenovo.Modern.CoreTypes.Contracts.Messaging.v2
{
    /// <summary>
    /// The names under which the broker routes a message-queue request.
    /// </summary>
    public class ContractConstants
    {
        public static ContractConstants Get { get; } = new ContractConstants();

        public string ContractName => "Messaging.v2";
        public string CommandNameQueueMessageAction => "QueueMessageAction";
    }
}

namespace Lenovo.Modern.CoreTypes.Contracts.Messaging.v2.Commands
{
    /// <summary>
    /// Asks the broker to queue the message with this ID for the associated app.
    /// </summary>
    public class MessageQueueRequest
    {
        public string Id { get; set; }
        public string AssociatedApp { get; set; }
        public string FileLocation { get; set; }
        public string RequestingComponent { get; set; }
    }
}

namespace Lenovo.Modern.CoreTypes.Utilities
{
    public static class Serializer
    {
        public static string Serialize<T>(T value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string text)
        {
            using (var reader = new StringReader(text))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
