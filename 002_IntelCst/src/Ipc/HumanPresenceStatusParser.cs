using Intel.Cst.Client;
using Newtonsoft.Json;

namespace Intel.Cst.Ipc
{
    internal static class HumanPresenceStatusParser
    {
        /// <summary>
        /// Reads the packet from the event payload's JSON; a status that is missing throws.
        /// </summary>
        public static object ParseHumanPresencePacket(string eventData)
        {
            return JsonConvert.DeserializeObject<HumanPresenceStatusPacket>(eventData);
        }
    }
}
