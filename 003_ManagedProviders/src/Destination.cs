namespace ManagedProviders
{
    /// <summary>
    /// Defines a destination the user can select
    /// </summary>
    public class Destination
    {
        /// <summary>
        /// Display name
        /// </summary>
        public string Description
        {
            // Shown to the user when choosing where entitlements come from.
            get; set;
        }

        /// <summary>
        /// Relay url 
        /// </summary>
        public string Url
        {
            // Once chosen, this value is stored as the entitlement's DestinationUrl and sent with
            // every entitlement request.
            get; set;
        }

        /// <summary>
        /// Logo url
        /// </summary>
        public string Logo
        {
            get; set;
        }
    }
}
