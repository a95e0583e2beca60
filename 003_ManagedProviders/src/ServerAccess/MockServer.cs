using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ManagedProviders.ServerAccess
{
    /// <summary>
    /// Test server that entitles every feature
    /// </summary>
    internal class MockServer : IServerAccess
    {
        /// <summary>
        /// Get the list of the users destinations
        /// </summary>
        /// <param name="accessToken">The access token</param>
        /// <param name="clientId">The client id for API access</param>
        /// <param name="clientSecret">The client secret for API access</param>
        /// <param name="server">The server enum</param>
        /// <returns>A list of destinations</returns>
        public IList<Destination> GetDestinations(Token accessToken, string clientId, string clientSecret, ServerEnum server)
        {
            // Always offers one destination, so the selection prompt always has an item.
            return new List<Destination>
            {
                new Destination { Description = "Vendor Home", Url = "http://www.vendor.example/", Logo = null },
            };
        }

        public Task<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>> GetEntitlementsAsync(string destinationUrl, Token token, string clientId, string clientSecret, ServerEnum server)
        {
            var taskSource = new TaskCompletionSource<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>>();
            var p = new List<KeyValuePair<Entitlement.Feature, bool>>();

            // An empty URL returns no features, as the local server does.
            if (!string.IsNullOrEmpty(destinationUrl))
            {
                // set them all true
                p = Enum.GetValues(typeof(Entitlement.Feature)).Cast<Entitlement.Feature>().Where(e => e != Entitlement.Feature.NotSet).Select(e => new KeyValuePair<Entitlement.Feature, bool>(e, true)).ToList();
            }

            taskSource.SetResult(p);
            return taskSource.Task;
        }
    }
}
