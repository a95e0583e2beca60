using System;
using System.Collections.Generic;

namespace ManagedProviders
{
    /// <summary>
    /// Defines the entitlements of an application
    /// </summary>
    public class Entitlement
    {
        /// <summary>
        /// Known features
        /// </summary>
        public enum Feature
        {
            /// <summary>
            /// Zero is the default of an unset enum value, and the mock server leaves it out when
            /// it grants features.
            /// </summary>
            NotSet = 0,
            ContentCreator = 1,
            WebAssembly = 2,
        }

        /// <summary>
        /// Features and whether they are enabled 
        /// </summary>
        public Dictionary<Feature, bool> FeatureEnabled
        {
            // Keys are filled by RegisterFeature and overwritten by server results; a feature that
            // was never registered makes IsFeatureEnabled throw.
            get; set;
        }

        /// <summary>
        /// Flag to say call has been made and no entitlments were found
        /// </summary>
        public bool Unentitled
        {
            // When true, IsFeatureEnabled returns false for every feature whatever the dictionary
            // holds.
            get; set;
        }

        /// <summary>
        /// The url of the destination 
        /// </summary>
        public string DestinationUrl
        {
            // Empty means no destination is picked yet, which makes the next server call ask the
            // user.
            get; set;
        }

        /// <summary>
        /// When was the cache stale
        /// </summary>
        public DateTime CacheStaleDate
        {
            // Before this time, cached values are used without asking the server; the default zero
            // value forces a refresh.
            get; set;
        }

        /// <summary>
        /// When the offline grace period expires
        /// </summary>
        public DateTime OfflineExpirationDate
        {
            // Zero ticks means no grace period has started; set on the first offline check and
            // cleared once the client is online again.
            get; set;
        }

        /// <summary>
        /// When results to be validated immediately
        /// </summary>
        public DateTime RetryExpirationDate
        {
            // Persisted along with the rest of the entitlement in the cache file.
            get; set;
        }
    }
}
