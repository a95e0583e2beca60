using System.Collections.Generic;

namespace ManagedProviders
{
	/// <summary>
	/// Describes types providing managed distribution
	/// (enforced feature availability, license enforcement).
	/// </summary>
	public interface IAvailabilityProvider
	{
		/// <summary>
		/// Get the name of the distribution provider.
		/// </summary>
		string Name();

		/// <summary>
		/// Register the availability of a feature.
		/// </summary>
		/// <param name="app">The application making the call.</param>
		/// <param name="featureName">The name of a feature to register.</param>
		/// <param name="defaultEnabled">
		/// The default state of the feature if the distribution provider
		/// doesn’t intervene and prevent or enable the feature. 
		/// </param>
		void RegisterFeature(string app, string featureName, bool defaultEnabled);

		/// <summary>
		/// Determine if a feature is enabled.
		/// </summary>
		/// <param name="app">The application making the call.</param>
		/// <param name="featureName">The name of the feature to check.</param>
		/// <returns>true if the feature is enabled.</returns>
		bool IsFeatureEnabled(string app, string featureName);
	}

	/// <summary>
	/// Represents which server environment to use.
	/// </summary>
	public enum ServerEnum
	{
		/// <summary>
		/// Each value must have an entry in all three server maps of PresentEntitlementServer, or
		/// lookups for it throw.
		/// </summary>
		Development,
		Stage,
		Live,
		Local
	}

	/// <summary>
	/// Expiration types for the ExpiredPrompt.
	/// </summary>
	public enum ExpirationKind
	{
		Offline,
		NotSignedIn
	}

	/// <summary>
	/// Indicates the user's response to the ExpiredPrompt.
	/// </summary>
	public enum ExpirationResponse
	{
		Cancel, 
		Ok,
		Retry
	}

	/// <summary>
	/// Describes types providing managed distribution
	/// (enforced feature availability, license enforcement)
	/// via User accounts.
	/// </summary>
	public interface IIdentityAvailabilityProvider : IAvailabilityProvider
	{
		/// <summary>
		/// Configures the ManagedProvider to utilize the correct server.
		/// </summary>
		/// <returns>A ServerEnum.</returns>
		ServerEnum Server();
		/// <summary>
		/// Get the keys used for the CloudServiceSDKs.
		/// </summary>
		/// <param name="id">The client ID (key).</param>
		/// <param name="secret">The client secret.</param>
		void GetCloudClientKeys(out string id, out string secret);

		/// <summary>
		/// Get the location of the cache folder for managed product data.
		/// </summary>
		/// <param name="path">The persisted path to the cache folder.</param>
		void GetCacheFolder(out string path);

		/// <summary>
		/// Get the current access token.
		/// </summary>
		/// <returns>The current token.</returns>
		Token GetAccessToken();

		/// <summary>
		/// Select a destination from a list provided by the cloud.
		/// </summary>
		/// <param name="items">The list of destinations.</param>
		/// <returns>The selected destination.</returns>
		Destination SelectDestination(IList<Destination> items);

		/// <summary>
		/// Display a dialog allowing the use to retry, ignore, or cancel.
		/// </summary>
		/// <param name="type">The type of expiration occurring.</param>
		/// <returns>The user response.</returns>
		ExpirationResponse ExpiredPrompt(ExpirationKind type);

		#region User query notifications
		/// <summary>
		/// Called when any relevant entitlements are granted to the user.
		/// </summary>
		void EntitlementsGranted();

		/// <summary>
		/// Signaled by the system that there are no entitlements.
		/// </summary>
		void EntitlementsTerminated();

		/// <summary>
		/// Signal that the user canceled the asynchronous entitlements request.
		/// </summary>
		void EntitlementsCanceled();

		/// <summary>
		/// Signal that the delivery service gave an error response.
		/// </summary>
		void EntitlementsError();

		/// <summary>
		/// Signal that the computer is offline and the last entitlements
		/// should be honored.
		/// </summary>
		void EntitlementsOffline();
		#endregion

		/// <summary>
		/// Query the provider as to whether the user is signed in.
		/// </summary>
		/// <returns>true if the user is signed in.</returns>
		bool IsSignedIn();

		/// <summary>
		/// Determines if the computer is online or connects to the 'net.
		/// </summary>
		/// <returns>true if the computer is offline.</returns>
		bool IsOffline();

		/// <summary>
		/// Called by the app when a user has logged in.
		/// </summary>
		/// <param name="app">The current app.</param>
		void OnSignedIn(string app);

		/// <summary>
		/// Called by the app when the signed-in user has logged out.
		/// </summary>
		/// <param name="app">The current app.</param>
		void OnSignedOut(string app);
	}
}
