/*
 * Talks to the cloud library and storage services to get a signed-in user's CloudShare
 * destinations and the ContentCreator and WebAssembly entitlements of one destination. Each call
 * first checks the client keys, then looks up sign-in, library or storage base addresses in
 * per-environment tables filled by the constructor. It also wraps the caller's Token in a provider
 * preloaded with that token. Destinations are fetched by blocking on the library call, while
 * entitlements come back through a TaskCompletionSource that a continuation on the presentation
 * client's call completes. Each request builds its own config, provider and client, so calls share
 * only the address tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TechSmith.CloudServices.Api;
using TechSmith.CloudServices.Api.Apis;
using TechSmith.CloudServices.Api.Apis.Library;
using TechSmith.CloudServices.Api.Apis.Library.Model;
using TechSmith.CloudServices.Api.Clients.Presentation;
using TechSmith.CloudServices.Api.OAuth;

namespace ManagedProviders.ServerAccess
{
	internal class PresentEntitlementServer : IServerAccess
	{
		/// <summary>
		/// The same redirect address goes into both the token request config and the presentation
		/// config.
		/// </summary>
		private static readonly Uri _redirectUri= new Uri("http://www.vendor.example");
		private static readonly string _scope = ApiScopes.StsDefaultScope;

		/// <summary>
		/// Each table maps all four ServerEnum values to a base address; a value not in a table
		/// makes the lookup throw KeyNotFoundException.
		/// </summary>
		private Dictionary<ServerEnum, string> _libraryServerMapping;
		private Dictionary<ServerEnum, string> _stsServerMapping;
		private Dictionary<ServerEnum, string> _storageServerMapping;

		/// <summary>
		/// These feature names are sent to the presentation client, and Convert(string) matches the
		/// returned names against them, ignoring case.
		/// </summary>
		private const string _contentCreatorFeature = "ContentCreator";
		private const string _webAssemblyFeature = "WebAssembly";

		public PresentEntitlementServer()
		{
			InitializeMappings();
		}

		/// <summary>
		/// Maps each CloudShare destination to a Destination with its description, logo and
		/// DestinationUrl attribute. Empty client keys or a token without an access string throw
		/// ArgumentException before any network call.
		/// </summary>
		public IList<Destination> GetDestinations(Token token, string clientId, string clientSecret, ServerEnum server)
		{
			ValidateParameters(clientId, clientSecret);

			var destinations = new List<Destination>(); 
			if (token == null || string.IsNullOrEmpty(token.Access))
			{
				throw new ArgumentException("GetDestinationUrls: Access token from a recent sign-in is required");
			} 

			// AbsoluteUri gives the parsed form of the table entry for the chosen environment.
			var signInServer = GetSigninServerUri(server).AbsoluteUri;
			var libraryServer = GetLibraryServerUri(server).AbsoluteUri;
			var config = new AccessTokenRequestConfig(clientId, clientSecret, signInServer, _redirectUri, new[] {_scope});

			var apiConfig = new ApiConfig(libraryServer);
			var provider = new ReinstateAccessTokenProvider(Convert(token), config);

			var task = new LibraryApi(provider, apiConfig).GetUserDestinationsAsync(new[] {DestinationType.CloudShare});
			// Blocks the caller for up to one minute.
			((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(1));

			// A failed, canceled or unfinished call yields an empty list rather than an exception,
			// so callers cannot tell an error from a user with no destinations.
			if (task.IsCompleted && !(task.IsFaulted || task.IsCanceled))
			{
				destinations.AddRange(task.Result.Select(destination => new Destination
				{
					Description = destination.Description,
					Url = destination.Attributes[DestinationAttributes.DestinationUrl],
					Logo = destination.Logo
				}));
			}

			return destinations;
		}

		/// <summary>
		/// Empty client keys still throw synchronously, before any task is returned; every other
		/// outcome is reported through the returned task.
		/// </summary>
		public Task<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>> GetEntitlementsAsync(string destinationUrl, Token token, string clientId, string clientSecret, ServerEnum server)
		{
			ValidateParameters(clientId, clientSecret);
			// Its Task is what the caller receives, and every path below completes it.
			var taskResult = new TaskCompletionSource<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>>();
			var entitlements = new List<KeyValuePair<Entitlement.Feature, bool>>();

			if(string.IsNullOrEmpty(destinationUrl))
			{
				//Not configured for managed explicitly, so it will ignore this assuming all features and access are fine
				taskResult.SetResult(entitlements);
				return taskResult.Task;
			}

			// A relative path fails the returned task with UriFormatException instead of throwing.
			if(!Uri.IsWellFormedUriString(destinationUrl, UriKind.Absolute))
			{
				taskResult.SetException(new UriFormatException(destinationUrl));
				return taskResult.Task;
			}

			// Only the storage and sign-in addresses are needed here; only GetDestinations uses
			// the library table.
			var storageServer = GetStorageServerUri(server).AbsoluteUri;
			var signInServer = GetSigninServerUri(server).AbsoluteUri;

			var config = new AccessTokenRequestConfig(clientId, clientSecret, signInServer, _redirectUri, new[] { _scope });
			var provider = new ReinstateAccessTokenProvider(Convert(token), config);

			// The presentation config takes the trusted storage scope, while the token config
			// above uses the default scope.
			var presentationClient = new PresentationClient(new PresentationConfig(destinationUrl, storageServer, clientId, 
								clientSecret, _redirectUri, signInServer, ApiScopes.TscStorageTrustedScope));
			presentationClient.ConfigureAccessTokenProvider(provider);

			var features = new[]{_contentCreatorFeature, _webAssemblyFeature};

			// With no continuation options, this runs whether the call succeeded, faulted or was
			// canceled.
			presentationClient.GetEntitlementsAsync(features)
				.ContinueWith(t =>
				{
					if(t.IsFaulted || t.IsCanceled)
					{
						// A canceled call, like a faulted task reporting no exception, is passed on
						// as a failure, so the returned task cannot stay incomplete.
						if(t.Exception == null)
						{
							taskResult.TrySetException(new UnexpectedServerResponseException("Entitlements call fail, unknown exception returned"));
						}
						else
						{
							// t.Exception is an AggregateException, so a caller awaiting the
							// returned task receives that AggregateException rather than the inner
							// error.
							taskResult.TrySetException(t.Exception);
						}
					}
					else
					{
						// Only the exact text "enabled" in any letter case counts as on; any other
						// value maps to false. A feature name not in the two known ones, or a null
						// value, fails the returned task.
						try
						{
							// For example, ("webassembly", "Enabled") becomes (WebAssembly, true),
							// and ("ContentCreator", "disabled") becomes (ContentCreator, false).
							entitlements.AddRange(t.Result.Select(entitlement => new KeyValuePair<Entitlement.Feature, bool>(Convert(entitlement.Key), entitlement.Value.ToLowerInvariant() == "enabled")));
							taskResult.SetResult(entitlements);
						}
						catch(Exception e)
						{
							taskResult.TrySetException(e);
						}
					}
				});

			return taskResult.Task;
		}

		/// <summary>
		/// Both public calls share this precondition: a null or empty id or secret throws
		/// ArgumentException naming that parameter.
		/// </summary>
		private static void ValidateParameters(string clientId, string clientSecret)
		{
			if(string.IsNullOrEmpty(clientId))
			{
				throw new ArgumentException("Invalid cloud SDK client key", nameof(clientId));
			}
			if(string.IsNullOrEmpty(clientSecret))
			{
				throw new ArgumentException("Invalid cloud SDK client key", nameof(clientSecret));
			}
		}

		/// <summary>
		/// Uses an invariant-culture comparison that ignores case, so "CONTENTCREATOR" maps to
		/// ContentCreator; any other name throws ArgumentException.
		/// </summary>
		private static Entitlement.Feature Convert(string name)
		{
			if(string.Equals(name, _contentCreatorFeature, StringComparison.InvariantCultureIgnoreCase))
			{
				return Entitlement.Feature.ContentCreator;
			}
			if(string.Equals(name, _webAssemblyFeature, StringComparison.InvariantCultureIgnoreCase))
			{
				return Entitlement.Feature.WebAssembly;
			}
			throw new ArgumentException("Unknown feature name: " + name, nameof(name));
		}

		/// <summary>
		/// Copies each Token field into the cloud SDK token type, formatting IsActivated with the
		/// invariant culture. A null token throws here, and in GetEntitlementsAsync that exception
		/// escapes synchronously.
		/// </summary>
		private static TechSmithAccessToken Convert(Token token)
		{
			return new TechSmithAccessToken
				   {
					   AccessToken = token.Access,
					   RefreshToken = token.Refresh,
					   CreationTime = token.CreationTime,	
					   ExpiresIn = token.ExpiresIn,
					   Scope = token.Scope,
					   TechsmithId = token.TechsmithId,
					   TokenType = token.TokenType,
					   IsActivated = token.IsActivated.ToString(CultureInfo.InvariantCulture)
				   };
		}

		/// <summary>
		/// Like the two getters below, this throws KeyNotFoundException for a ServerEnum value
		/// outside the four defined ones, such as a cast integer.
		/// </summary>
		private Uri GetLibraryServerUri(ServerEnum server)
		{
			return new Uri(_libraryServerMapping[server]);
		}

		private Uri GetSigninServerUri(ServerEnum server)
		{
			return new Uri(_stsServerMapping[server]);
		}

		private Uri GetStorageServerUri(ServerEnum server)
		{
			return new Uri(_storageServerMapping[server]);
		}

		/// <summary>
		/// The constructor calls this once. Local uses port 446 for library and sign-in, and the
		/// Development address for storage.
		/// </summary>
		private void InitializeMappings()
		{
			_libraryServerMapping = new Dictionary<ServerEnum, string>
			{
				{ ServerEnum.Development, "https://library.cloud.dev.example/" },
				{ ServerEnum.Live, "https://library.cloud.vendor.example/" },
				{ ServerEnum.Local, "https://library.vendor.local.example:446/" },
				{ ServerEnum.Stage, "https://library.cloud.stage.example/" }
			};

			_stsServerMapping = new Dictionary<ServerEnum, string>
			{
				{ ServerEnum.Development, "https://signin.cloud.dev.example/" },
				{ ServerEnum.Live, "https://signin.vendor.example/" },
				{ ServerEnum.Local, "https://signin.vendor.local.example:446/" },
				{ ServerEnum.Stage, "https://signin.stage.example/" }
			};

			_storageServerMapping = new Dictionary<ServerEnum, string>
			{
				{ ServerEnum.Development, "https://storage.cloud.dev.example/" },
				{ ServerEnum.Live, "https://storage.cloud.vendor.example/" },
				{ ServerEnum.Local, "https://storage.cloud.dev.example/" },
				{ ServerEnum.Stage, "https://storage.cloud.stage.example/" }
			};
		}

		/// <summary>
		/// Passes an empty string to the base constructor, then sets the inherited
		/// _techSmithAccessToken field, so the provider starts with the caller's token in place.
		/// </summary>
		private class ReinstateAccessTokenProvider : SimpleAccessTokenProvider
		{
			public ReinstateAccessTokenProvider(TechSmithAccessToken token, AccessTokenRequestConfig config)
				: base(String.Empty, config)
			{
				_techSmithAccessToken = token;
			}
		}
	}
}
