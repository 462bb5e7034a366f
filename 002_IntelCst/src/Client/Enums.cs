/*
 * Declares the client's shared vocabulary: event, feature, property, command, request and error
 * kinds, plus two attributes that attach data to enum members. Each FeatureType member carries a
 * Settings attribute naming the FeatureSetting subclass its settings are read into. EventTypeMap
 * turns an EventType into its subscription name string. No enum sets explicit values, so the first
 * member of each is 0, and an uninitialised field of that type holds it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Intel.Cst.Client
{
    internal static class EventTypeMap
    {
        /// <summary>
        /// Ten EventType members are mapped, but None and EVENT_SERVICE_RECOVERED have no entry. So
        /// EventSubscriptionNames[EventType.EVENT_SERVICE_RECOVERED] throws KeyNotFoundException,
        /// while TryGetValue returns false. The field is readonly, but the dictionary it holds can
        /// still be changed.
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
    /// Restricted to fields, which covers enum members; the version is kept as the raw string
    /// given, with no parsing or format check.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class MinSdkVersionAttribute : Attribute
    {
        public String MinSdkVersion { get; }
        public MinSdkVersionAttribute(String minSdkVersion)
        {
            this.MinSdkVersion = minSdkVersion;
        }
    }

    /// <summary>
    /// The features of the service. Each member names the class its settings are read into.
    /// </summary>
    internal enum FeatureType
    {
        [Settings(typeof(AppFeatures))]
        APPLICATION,
        [Settings(typeof(AdaptiveDimmingFeatures))]
        ADAPTIVEDIMMING,
        [Settings(typeof(LockFeatures))]
        LOCK,
        [Settings(typeof(WakeFeatures))]
        WAKE,
        [Settings(typeof(NoLockOnPresenceFeatures))]
        NOLOCKONPRESENCE,
        [Settings(typeof(UserBasedRefreshRateFeatures))]
        USERBASEDREFRESHRATE,
    }

    /// <summary>
    /// Names are not tied to one settings class: DimmingInterval is a field of both LockFeatures
    /// and AdaptiveDimmingFeatures, so a property alone does not pick a settings class. PayloadType
    /// has separate keys for FeatureType and FeatureProperty.
    /// </summary>
    internal enum FeatureProperty
    {
        FeatureEnabled,
        PrivacyEnabled,
        EnabledEvents,
        DimmingInterval,
        NotPresentDimWaitTime,
        DisengagedDimWaitTime,
        Misprediction1DimWaitTime,
        Misprediction2DimWaitTime,
        Misprediction3DimWaitTime,
        Misprediction4DimWaitTime,
        DimTarget,
        EnableWithExtMonitor,
        IgnoreHidInput,
        PreDimInterval,
        ZeroRefreshRateEnabled,
    }

    internal enum SettingsAccessType
    {
        LOCAL,
    }

    internal enum EventType
    {
        None,
        EVENT_EXTERNAL_MONITOR,
        EVENT_WAL,
        EVENT_WOA,
        PROXIMITY,
        EVENT_ONLOOKER_DETECTED,
        EVENT_ADAPTIVE_DIMMING,
        EVENT_CST_CAPABILITY_CHANGED,
        EVENT_CST_EXTENDED_CAPABILITY_CHANGED,
        EVENT_BIOMETRIC_SENSOR_STATUS_CHANGED,
        EVENT_HUMAN_PRESENCE_CHANGED,
        EVENT_SERVICE_RECOVERED,
    }

    internal enum ErrorType
    {
        NoError,
        ServiceStopped,
        ExecuteCommandError,
        EnableError,
        DisableError,
        SetOptionError,
        GetOptionsError,
        GetHumanPresenceError,
        GetFeatureCapabilityError,
    }

    /// <summary>
    /// Tells a feature's "ready for a new operation" notice from its "completed" notice.
    /// </summary>
    internal enum ResponseType
    {
        READY,
        COMPLETED,
    }

    internal enum HumanPresenceStatus
    {
        UNKNOWN,
        PRESENT,
        NOT_PRESENT,
    }

    internal enum HumanPresenceStatusType
    {
        POLICY,
        SENSOR,
        PLATFORM,
    }

    /// <summary>
    /// Member names are lower case with underscores, so their ToString text is exactly set_option,
    /// get_options, get_value or set_value.
    /// </summary>
    internal enum CommandType
    {
        set_option,
        get_options,
        get_value,
        set_value,
    }

    /// <summary>
    /// The keys of a set_option or get_options request's input.
    /// </summary>
    internal enum PayloadType
    {
        FeatureType,
        FeatureProperty,
        PropertyValue,
        SettingsAccessType,
    }

    /// <summary>
    /// What a get_value or set_value command is about; it follows the command name after a space.
    /// </summary>
    internal enum RequestType
    {
        HUMAN_PRESENCE_STATUS,
        FEATURE_CAPABILITY,
        ALL_FEATURE_CAPABILITIES,
        ONLOOKER_SNOOZE,
    }

    /// <summary>
    /// Names the settings class of a FeatureType member, so GetOptions knows what to read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class SettingsAttribute : Attribute
    {
        public Type SettingsClass { get; }

        /// <summary>
        /// The type is stored as given; nothing here checks that it derives from FeatureSetting or
        /// is non-null.
        /// </summary>
        public SettingsAttribute(Type settingsClass)
        {
            this.SettingsClass = settingsClass;
        }
    }
}

