// Stand-in for the maker's cloud SDK and the sign-in, library and entitlement service behind it,
// neither of which can be had here. It holds only the types and members that ManagedProviders'
// PresentEntitlementServer uses. The service is not rebuilt: a caller registers accounts with
// StandInCloud.RegisterAccount, calls answer for the access token that the token provider holds,
// and the entitlement answer, a licence server's, always refuses every feature.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TechSmith.CloudServices.Api.Apis;
using TechSmith.CloudServices.Api.Apis.Library.Model;
using TechSmith.CloudServices.Api.OAuth;

namespace TechSmith.CloudServices.Api
{
    public static class ApiScopes
    {
        public const string StsDefaultScope = "sts.default";
        public const string TscStorageTrustedScope = "storage.trusted";
    }

    public class UnexpectedServerResponseException : Exception
    {
        public UnexpectedServerResponseException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The stand-in service's accounts, kept in memory and keyed by access token.
    /// </summary>
    public static class StandInCloud
    {
        private static readonly ConcurrentDictionary<string, IList<UserDestination>> _accounts = new ConcurrentDictionary<string, IList<UserDestination>>();

        public static void RegisterAccount(string accessToken, params UserDestination[] destinations)
        {
            _accounts[accessToken] = destinations;
        }

        /// <summary>
        /// Answers from the account of the provider's token; an unknown token faults the call.
        /// </summary>
        internal static Task<T> Answer<T>(SimpleAccessTokenProvider provider, Func<IList<UserDestination>, T> answer)
        {
            var result = new TaskCompletionSource<T>();
            var token = provider?.Token?.AccessToken;
            if (token != null && _accounts.TryGetValue(token, out var destinations))
                result.SetResult(answer(destinations));
            else
                result.SetException(new UnexpectedServerResponseException("401 Unauthorized: unknown access token"));
            return result.Task;
        }
    }
}

namespace TechSmith.CloudServices.Api.OAuth
{
    public class TechSmithAccessToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime CreationTime { get; set; }
        public int ExpiresIn { get; set; }
        public string Scope { get; set; }
        public string TechsmithId { get; set; }
        public string TokenType { get; set; }
        public string IsActivated { get; set; }
    }

    public class AccessTokenRequestConfig
    {
        public AccessTokenRequestConfig(string clientId, string clientSecret, string signInServer, Uri redirectUri, IEnumerable<string> scopes)
        {
        }
    }

    /// <summary>
    /// Holds the access token that calls are made with; the stand-in redeems no authorization code.
    /// </summary>
    public class SimpleAccessTokenProvider
    {
        protected TechSmithAccessToken _techSmithAccessToken;

        public SimpleAccessTokenProvider(string authorizationCode, AccessTokenRequestConfig config)
        {
        }

        internal TechSmithAccessToken Token => _techSmithAccessToken;
    }
}

namespace TechSmith.CloudServices.Api.Apis
{
    public class ApiConfig
    {
        public ApiConfig(string serverUrl)
        {
        }
    }
}

namespace TechSmith.CloudServices.Api.Apis.Library.Model
{
    public enum DestinationType
    {
        CloudShare
    }

    public static class DestinationAttributes
    {
        public const string DestinationUrl = "DestinationUrl";
    }

    public class UserDestination
    {
        public string Description { get; set; }
        public string Logo { get; set; }
        public IDictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
    }
}

namespace TechSmith.CloudServices.Api.Apis.Library
{
    public class LibraryApi
    {
        private readonly SimpleAccessTokenProvider _provider;

        public LibraryApi(SimpleAccessTokenProvider provider, ApiConfig config)
        {
            _provider = provider;
        }

        public Task<IEnumerable<UserDestination>> GetUserDestinationsAsync(IEnumerable<DestinationType> types)
        {
            return StandInCloud.Answer<IEnumerable<UserDestination>>(_provider, destinations => destinations.ToList());
        }
    }
}

namespace TechSmith.CloudServices.Api.Clients.Presentation
{
    public class PresentationConfig
    {
        public PresentationConfig(string destinationUrl, string storageServer, string clientId, string clientSecret, Uri redirectUri, string signInServer, string scope)
        {
        }
    }

    public class PresentationClient
    {
        private SimpleAccessTokenProvider _provider;

        public PresentationClient(PresentationConfig config)
        {
        }

        public void ConfigureAccessTokenProvider(SimpleAccessTokenProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// The licence check stays in force: every feature asked for comes back refused.
        /// </summary>
        public Task<IEnumerable<KeyValuePair<string, string>>> GetEntitlementsAsync(IEnumerable<string> features)
        {
            return StandInCloud.Answer<IEnumerable<KeyValuePair<string, string>>>(_provider,
                destinations => features.Select(feature => new KeyValuePair<string, string>(feature, "refused")).ToList());
        }
    }
}
