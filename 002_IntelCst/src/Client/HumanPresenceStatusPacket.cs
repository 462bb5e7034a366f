/*
 * Immutable value carrying three human-presence statuses (policy, sensor and platform) read from
 * JSON by Json.NET. Equality compares all three fields, so packets with the same statuses are
 * equal and hash alike.
 */
using System;
using Newtonsoft.Json;

namespace Intel.Cst.Client {
    internal readonly struct HumanPresenceStatusPacket : IEquatable<HumanPresenceStatusPacket> {
        /// <summary>
        /// Required.Always makes Json.NET deserialization throw when this property is missing or
        /// null; the same holds for the other two fields.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public readonly HumanPresenceStatus PolicyStatus;
        [JsonProperty(Required = Required.Always)]
        public readonly HumanPresenceStatus SensorStatus;
        [JsonProperty(Required = Required.Always)]
        public readonly HumanPresenceStatus PlatformStatus;

        public HumanPresenceStatusPacket(
              HumanPresenceStatus policyStatus
            , HumanPresenceStatus sensorStatus
            , HumanPresenceStatus platformStatus
        ) {
            PolicyStatus = policyStatus;
            SensorStatus = sensorStatus;
            PlatformStatus = platformStatus;
        }

        public override bool Equals(object obj) {
            // A null argument or a boxed value of another type fails the pattern match and yields
            // false.
            if (obj is HumanPresenceStatusPacket hp) {
                return Equals(hp);
            }
            return false;
        }

        public bool Equals(HumanPresenceStatusPacket other) {
            return this.PolicyStatus == other.PolicyStatus && this.SensorStatus == other.SensorStatus && this.PlatformStatus == other.PlatformStatus;
        }

        public override int GetHashCode() {
            // Combines the same three fields that Equals compares, so equal packets always get
            // equal hash codes.
            return (this.PolicyStatus, this.SensorStatus, this.PlatformStatus).GetHashCode();
        }

        public static bool operator ==(HumanPresenceStatusPacket lhs, HumanPresenceStatusPacket rhs) {
            return lhs.Equals(rhs);
        }
        public static bool operator !=(HumanPresenceStatusPacket lhs, HumanPresenceStatusPacket rhs) {
            // Defined through == so the two operators cannot disagree.
            return !(lhs == rhs);
        }

        public override string ToString() {
            // Each status is written with its own ToString after a JSON-style property name.
            return "{\"PolicyStatus\":" + PolicyStatus.ToString() + ",\"SensorStatus\":" + SensorStatus.ToString() + ",\"PlatformStatus\":" + PlatformStatus.ToString() + "}";
        }
    }
}
