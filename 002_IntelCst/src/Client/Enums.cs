using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Intel.Cst.Client
{
    internal static class EventTypeMap
    {
        /// <summary>
        /// Each event type maps to the subscription name sent to the service; an event type missing
        /// here has no subscription name, so lookups by indexer throw for it.
        /// </summary>
        public static readonly Dictionary<EventType, string> EventSubscriptionNames =
            new Dictionary<EventType, string>
            {
                { EventType.EVENT_EXTERNAL_MONITOR,                     "ExternalMonitor" },
                { EventType.EVENT_WAL,                                  "WalkAwayLock" },
                { EventType.EVENT_WOA,                                  "WakeOnApproach" },
                { EventType.PROXIMITY,                                  "ProximityDistance" },
                { EventType.EVENT_ONLOOKER_DETECTED,                    "OnlookerDetected" },
                { EventType.EVENT_ADAPTIVE_DIMMING,                     "AdaptiveDimming" },
                { EventType.EVENT_CST_CAPABILITY_CHANGED,               "FeatureCapability" },
                { EventType.EVENT_CST_EXTENDED_CAPABILITY_CHANGED,      "FeatureExtendedCapability" },
                { EventType.EVENT_BIOMETRIC_SENSOR_STATUS_CHANGED,      "BiometricSensorStatusChanged" },
                { EventType.EVENT_HUMAN_PRESENCE_CHANGED,               "HumanPresenceChanged" }
            };
    }

    /// <summary>
    /// Applies only to fields, such as enum members, marking the lowest service SDK version that
    /// supports that value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class MinSdkVersionAttribute : Attribute
    {
        public String MinSdkVersion { get; }
        /// <summary>
        /// The version is stored as given, with no parsing or null check.
        /// </summary>
        public MinSdkVersionAttribute(String minSdkVersion)
        {
            this.MinSdkVersion = minSdkVersion;
        }
    }
}
