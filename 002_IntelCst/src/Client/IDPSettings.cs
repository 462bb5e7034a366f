/*
 * Defines the typed shapes that each feature's settings JSON is read into, one class per
 * FeatureType member as named by its Settings attribute. Every class derives from the empty
 * FeatureSetting, so callers can hold any of them under one type. Each is marked so that
 * Newtonsoft.Json requires every public field to be present and non-null when deserializing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace Intel.Cst.Client
{
    /// <summary>
    /// Has no members and serves only as a common base, so code needing a concrete setting must
    /// cast to the class named by the FeatureType attribute.
    /// </summary>
    internal class FeatureSetting
    {
    }

    /// <summary>
    /// Required.Always makes deserialization throw a JsonSerializationException when any field
    /// below is absent. For example, a lock payload lacking EnableAudioMode fails as a whole
    /// instead of leaving that field false.
    /// </summary>
    [JsonObjectAttribute(ItemRequired = Required.Always)]
    internal class LockFeatures : FeatureSetting
    {
        public bool WALEnabled;
        public int PreDimInterval;
        public int DimmingInterval;
        public int NotPresentDimTarget;
        public int LockAfterDimInterval;
        public int WaitInterval;
        public bool DimScreen;
        public bool EnableLockWithExternalMonitor;
        public bool PowerRequest;
        public bool DisplayOffAfterLock;
        public bool EnableAudioMode;
    }

    [JsonObjectAttribute(ItemRequired = Required.Always)]
    internal class WakeFeatures : FeatureSetting
    {
        public bool WOAEnabled;
        public bool WakeOnLowBattery;
        public bool EnableWakeWithExternalMonitor;
        public int LowBatteryRemainingPercentageLimit;
    }

    [JsonObjectAttribute(ItemRequired = Required.Always)]
    internal class NoLockOnPresenceFeatures : FeatureSetting
    {
        public bool NLoPEnabled;
        public int WaitInterval;
        public bool EnableNLoPWithExternalMonitor;
        public bool EnableOnBattery;
        public int LowBatteryRemainingPercentageLimit;
        public int FailSafeTimeout;
    }

    [JsonObjectAttribute(ItemRequired = Required.Always)]
    internal class AppFeatures : FeatureSetting
    {
        public bool PrivacyEnabled;
        /// <summary>
        /// Subscription names, as in EventTypeMap, of the events the service sends to this client.
        /// </summary>
        public List<string> EnabledEvents;
    }

    [JsonObjectAttribute(ItemRequired = Required.Always)]
    internal class AdaptiveDimmingFeatures : FeatureSetting
    {
        public bool ADEnabled;
        public int DimmingInterval;
        public int NotPresentDimWaitTime;
        public int DisengagedDimWaitTime;
        public int Misprediction1DimWaitTime;
        public int Misprediction2DimWaitTime;
        public int Misprediction3DimWaitTime;
        public int Misprediction4DimWaitTime;
        public int DimTarget;
        public bool EnableAdaptiveDimmingWithExternalMonitor;
        public bool IgnoreHidInput;
    }

    [JsonObjectAttribute(ItemRequired = Required.Always)]
    internal class UserBasedRefreshRateFeatures : FeatureSetting
    {
        public bool ZeroRefreshRateEnabled;
    }
}
