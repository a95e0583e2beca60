/*
 * Defines two calls, each given an access token, cloud client keys and a server environment: a
 * synchronous one that lists a user's destinations and an asynchronous one that fetches one
 * destination's feature entitlements.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ManagedProviders.ServerAccess
{
	internal interface IServerAccess
	{
		IList<Destination> GetDestinations(Token accessToken, string clientId, string clientSecret, ServerEnum server);
		Task<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>> GetEntitlementsAsync(string destinationUrl, Token token, string clientId, string clientSecret, ServerEnum server);
	}
}
