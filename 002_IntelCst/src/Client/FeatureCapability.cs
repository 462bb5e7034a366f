using System.Collections.Generic;

namespace Intel.Cst.Client
{
    /// <summary>
    /// Represents capability of a feature.
    /// </summary>
    internal class FeatureCapability
    {
        /// <summary>
        /// True, when the feature/service is capable, otherwise false.
        /// </summary>
        public bool Capable { get; set; } = true;

        /// <summary>
        /// Extended information in key-value pair format, having extended details about capabilities of the feature/service.
        /// </summary>
        public IDictionary<string, string>? ExtendedStatus;

        /// <summary>
        /// Initializes an instance of the FeatureCapability class.
        /// </summary>
        public FeatureCapability()
        {
        }

        /// <summary>
        /// Initializes an instance of the FeatureCapability class.
        /// </summary>
        /// <param name="capable">Whether feature is capable.</param>
        /// <param name="extendedStatus">Extended information.</param>
        public FeatureCapability(bool capable, IDictionary<string, string>? extendedStatus)
        {
            // Capable defaults to true only through the parameterless constructor.
            Capable = capable;
            // A null argument leaves ExtendedStatus null rather than empty.
            if (extendedStatus != null)
            {
                // Copies the caller's dictionary so later changes to it do not alter this record.
                ExtendedStatus = new Dictionary<string, string>(extendedStatus);
            }
        }
    }
}
