using System;
using System.Collections.Generic;
using System.Globalization;
using Intel.Cst.Client;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Static class to contain helper functions to be used when handling event data.
    /// </summary>
    static class EventDataParser
    {
        /// <summary>
        /// The invariant culture keeps "0.5" parsing the same whatever the user's locale. A
        /// malformed value throws a FormatException.
        /// </summary>
        private static readonly Func<String, object> basicFloatParser =
            (eventData) => float.Parse(eventData, CultureInfo.InvariantCulture);

        /// <summary>
        /// Accepts "true" or "false" in any letter case, with surrounding spaces allowed; anything
        /// else throws.
        /// </summary>
        private static readonly Func<String, object> basicBooleanParser =
            (eventData) => bool.Parse(eventData);

        /// <summary>
        /// Structure to map event types to functions that can be used to parse
        /// a given event data.
        /// </summary>
        private static readonly IDictionary<EventType, Func<String, object>> parseMap =
            new Dictionary<EventType, Func<String, object>>
            {
                { EventType.PROXIMITY, basicFloatParser },
                { EventType.EVENT_ONLOOKER_DETECTED, basicBooleanParser },
                { EventType.EVENT_EXTERNAL_MONITOR, basicBooleanParser },
                { EventType.EVENT_ADAPTIVE_DIMMING, basicBooleanParser },
                { EventType.EVENT_BIOMETRIC_SENSOR_STATUS_CHANGED, basicBooleanParser },
                { EventType.EVENT_HUMAN_PRESENCE_CHANGED, HumanPresenceStatusParser.ParseHumanPresencePacket },
            };
        /// <summary>
        /// Returns null when the payload is null or the event type has no parser. A payload that
        /// fails to parse throws instead of returning null.
        /// </summary>
        public static object? GetEventData(EventType eventType, String? eventObject)
        {
            object? data = null;
            Func<String, object>? parser;
            if (eventObject != null && parseMap.TryGetValue(eventType, out parser))
            {
                data = parser(eventObject);
            }

            return data;
        }
    }
}
