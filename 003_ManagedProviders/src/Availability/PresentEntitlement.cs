using ManagedProviders.ServerAccess;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace ManagedProviders.Availability
{
    /// <summary>
    /// Checks whether user is logged in and has entitlement to the application and features
    /// </summary>
    public abstract class PresentEntitlement : IIdentityAvailabilityProvider
    {
        /// <summary>
        /// Used after a failed server call so the next check retries soon instead of waiting out
        /// the full cache period.
        /// </summary>
        private readonly TimeSpan _defaultRetryExpirationInterval = TimeSpan.FromMinutes(10d);
        private readonly TimeSpan _defaultOfflineExpirationInterval = TimeSpan.FromDays(30d);
        private readonly TimeSpan _defaultCacheExpirationInterval = TimeSpan.FromDays(180d);
        /// <summary>
        /// Keyed by app name; holds in-memory state that is mirrored to the encrypted per-user
        /// cache file.
        /// </summary>
        private readonly Dictionary<string, Entitlement> _entitlements = new Dictionary<string, Entitlement>();
        private object _entitlementsCacheLock = new object();
        /// <summary>
        /// Allows at most one server request at a time; cleared when the request's continuation
        /// completes or when the call fails before sending.
        /// </summary>
        private bool _asyncServerCallInEffect;
        /// <summary>
        /// Registry overrides above these limits, in minutes, fall back to the default: one day, 30
        /// days and 360 days.
        /// </summary>
        private const int _maxRetryExpirationMinutes = 24 * 60;
        private const int _maxOfflineExpirationMinutes = 30 * 24 * 60;
        private const int _maxCacheExpirationMinutes = 360 * 24 * 60;

        /// <summary>
        /// Get the server to be used
        /// </summary>
        /// <returns>The server</returns>
        public abstract ServerEnum Server();

        /// <summary>
        /// Get the client secret
        /// </summary>
        /// <param name="id">The id</param>
        /// <param name="secret">The secret</param>
        public abstract void GetCloudClientKeys(out string id, out string secret);

        /// <summary>
        /// Get the path of a secure cache folder
        /// </summary>
        /// <param name="path">The folder path</param>
        public abstract void GetCacheFolder(out string path);

        /// <summary>
        /// Get the access token
        /// </summary>
        /// <returns>a Token</returns>
        public abstract Token GetAccessToken();

        /// <summary>
        /// Display the destinations and get a users selection
        /// </summary>
        /// <returns>Null indicates cancel</returns>
        public abstract Destination SelectDestination(IList<Destination> items);

        /// <summary>
        /// Notifiy the subscriber that a entitlement has expired
        /// </summary>
        public abstract ExpirationResponse ExpiredPrompt(ExpirationKind type);

        /// <summary>
        /// Notify of the changed entitlements
        /// </summary>
        public abstract void EntitlementsGranted();

        /// <summary>
        /// Notify of the changed entitlements
        /// </summary>
        public abstract void EntitlementsTerminated();

        /// <summary>
        /// Notify of the changed entitlements
        /// </summary>
        public abstract void EntitlementsCanceled();

        /// <summary>
        /// Notify of the changed entitlements
        /// </summary>
        public abstract void EntitlementsError();

        /// <summary>
        /// Notify of the changed entitlements
        /// </summary>
        public abstract void EntitlementsOffline();

        /// <summary>
        /// Get is signed in
        /// </summary>
        /// <returns>True if signed in</returns>
        public abstract bool IsSignedIn();

        /// <summary>
        /// Get is offline
        /// </summary>
        /// <returns>True if offline</returns>
        public abstract bool IsOffline();

        /// <summary>
        /// The delegate declaration.
        /// </summary>
        public delegate void FeatureEnabledUpdatedDelegate();

        /// <summary>
        /// Invoked when the feature's status is updated.
        /// </summary>
        public FeatureEnabledUpdatedDelegate FeatureEnabledUpdated
        {
            get;
            set;
        }

        /// <summary>
        /// Register features.
        /// </summary>
        public void RegisterFeature(string app, string featureName, bool defaultEnabled)
        {
            // Both names also form the cache file name and the registry path.
            if (string.IsNullOrEmpty(app) || string.IsNullOrEmpty(featureName))
            {
                throw new ArgumentException($"Invalid parameter {app} or {featureName}");
            }
            // Restore from cache
            if (RestoreFromEntitlementsCache(app))
            {
                // A restored cache replaces the whole entry, so this feature's default is not
                // applied even if the cache lacks it.
                return;
            }
            // Populate the list for new entries
            if (!_entitlements.ContainsKey(app))
            {
                // New apps start unentitled until a server call succeeds.
                _entitlements.Add(app, new Entitlement
                {
                    FeatureEnabled = new Dictionary<Entitlement.Feature, bool>(),
                    Unentitled = true,
                    DestinationUrl = string.Empty
                });
            }
            // Convert throws for unknown names, so only ContentCreator and WebAssembly can be
            // registered.
            if (_entitlements[app].FeatureEnabled.ContainsKey(Convert(featureName)))
            {
                return;
            }
            _entitlements[app].FeatureEnabled.Add(Convert(featureName), defaultEnabled);
        }

        /// <summary>
        /// Get whether feature is enabled.
        /// </summary>
        public bool IsFeatureEnabled(string app, string featureName)
        {
            // Registration failure is fatal
            if (string.IsNullOrEmpty(app) || !_entitlements.ContainsKey(app))
            {
                // Registration failure is treated as fatal, so a missing app or feature throws
                // instead of returning false.
                throw new ArgumentException("Application not registered!", app);
            }
            if (string.IsNullOrEmpty(featureName) || !_entitlements[app].FeatureEnabled.ContainsKey(Convert(featureName)))
            {
                throw new ArgumentException("Feature not registered!", featureName);
            }
            // Check for no entitlement
            if (_entitlements[app].Unentitled)
            {
                return false;
            }
            // Check for offline override
            bool isOffline = IsOffline();
            // Offline users skip the sign-in check so cached entitlements keep working during the
            // grace period.
            if (!isOffline)
            {
                // Check for not signed in
                if (!IsSignedIn())
                {
                    return false;
                }
            }
            // Filter for offline grace period
            if (!isOffline || PassesOfflineExpirationCheck(app))
            {
                // Filter for cache period
                UpdateEntitlementSettingsAsync(app);
            }
            // Return the list and whether the features are enabled.
            return _entitlements[app].FeatureEnabled[Convert(featureName)];
        }

        public string SupportInfo(string app)
        {
            string contents = string.Empty;
            bool first = true;
            // Throws KeyNotFoundException when the app was never registered.
            foreach (var e in _entitlements[app].FeatureEnabled)
            {
                // Gives a comma-separated list such as "ContentCreator=True,WebAssembly=False".
                contents += $"{(first?string.Empty:",")}{e.Key}={e.Value}";
                first = false;
            }
            return contents;
        }

        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        /// <returns>
        /// A friendly name used to refer to the provider during configuration.
        /// </returns>
        public virtual string Name()
        {
            return "PresentEntitlementProvider";
        }

        /// <summary>
        /// Resets the entitlements and refreshes if signed in.
        /// </summary>
        public void OnSignedIn(string app)
        {
            // Clear current entitlements
            ClearEntitlements(app);
            // The stale date was just reset, so this forces a server request unless one is already
            // in progress.
            UpdateEntitlementSettingsAsync(app);
        }

        /// <summary>
        /// Marks the application as unentitled after signing out.
        /// </summary>
        public void OnSignedOut(string app)
        {
            // Make net unentitled to load new users entitlements
            SetEntitlement(app, false);
        }

        /// <summary>
        /// Checks to see whether the offline expiration is reached.
        /// </summary>
        private bool PassesOfflineExpirationCheck(string app)
        {
            // See if the expiration date needs to be set
            if (_entitlements[app].OfflineExpirationDate.Ticks == 0)
            {
                // First offline check starts the grace period, 30 days by default, and the result
                // is written to the cache.
                _entitlements[app].OfflineExpirationDate = DateTime.Now + OfflineExpirationInterval(app);
                CacheEntitlements(app);
            }
            else
            {
                // If we have passed the expiration date
                if (DateTime.Now >= _entitlements[app].OfflineExpirationDate)
                {
                    // Ask the app if it wants to retry or cancel
                    if (ExpiredPrompt(ExpirationKind.Offline) == ExpirationResponse.Retry && !IsOffline())
                    {
                        // Time to retry the server for entitlements
                        return true;
                    }

                    // Past expiry and not retrying: the app is marked unentitled and the
                    // subscriber is told it is offline.
                    SetEntitlement(app, false, () => EntitlementsOffline());

                    return false;
                }
            }
            // Within the grace period this returns false, so cached values are served without
            // asking the server.
            return false;
        }

        /// <summary>
        /// Look up the entitlments for the user and session.
        /// </summary>
        private void UpdateEntitlementSettingsAsync(string app)
        {
            // Reaching here while online ends any offline grace period, so a later offline spell
            // starts a new one.
            if (_entitlements[app].OfflineExpirationDate.Ticks > 0)
            {
                _entitlements[app].OfflineExpirationDate = new DateTime();
                CacheEntitlements(app);
            }
            // Check for feature settings stored in cache
            if (DateTime.Now < _entitlements[app].CacheStaleDate)
            {
                // No further action necessary. Values were cached
                return;
            }

            // Only allow on async to server added
            if (_asyncServerCallInEffect)
            {
                return;
            }
            // Set before the call; PerformEntitlementsCallAsync returns false when no request was
            // sent, and then the flag is cleared here.
            _asyncServerCallInEffect = true;
            // Look up entitlements and then reset feature enabled dictionary
            if (!PerformEntitlementsCallAsync(app))
            {
                _asyncServerCallInEffect = false;
            }
        }

        private static bool IsUnitTest(string app)
        {
            // These reserved app names choose the mock or local XML server instead of the real
            // factory.
            return app == "_unitest";
        }

        private static bool IsHarnessApp(string app)
        {
            return app == "_harness";
        }

        /// <summary>
        /// Performs the entitlements call to the server.
        /// </summary>
        private bool PerformEntitlementsCallAsync(string app)
        {
            GetCloudClientKeys(out string id, out string secret);
            Token token = GetAccessToken();
            // Without an access token no server is asked; the app becomes unentitled and the error
            // notice fires.
            if (string.IsNullOrEmpty(token?.Access))
            {
                SetEntitlement(app, false, () => EntitlementsError());
                return false;
            }
            // Figure out which server
            IServerAccess serverAccess;
            if (IsUnitTest(app))
            {
                serverAccess = new MockServer();
            }
            else
            {
                if (IsHarnessApp(app))
                {
                    serverAccess = new LocalEntitlementServer();
                }
                else
                {
                    serverAccess = Factory.CreateServerAccess();
                }
            }

            // Client chooses the destination
            if (string.IsNullOrEmpty(_entitlements[app].DestinationUrl))
            {
                var destinations = serverAccess.GetDestinations(token, id, secret, Server());
                // An empty destination list ends the entitlements, while a null selection counts
                // as a cancel.
                if (destinations.Count == 0)
                {
                    SetEntitlement(app, false, () => EntitlementsTerminated());
                    return false;
                }

                var item = SelectDestination(destinations);
                if (string.IsNullOrEmpty(item?.Url))
                {
                    SetEntitlement(app, false, () => EntitlementsCanceled());
                    return false;
                }
                _entitlements[app].DestinationUrl = item.Url;
            }

            // Runs on a worker thread, so the dictionary and flag change outside the cache lock
            // and outside the caller's thread.
            serverAccess.GetEntitlementsAsync(_entitlements[app].DestinationUrl, token, id, secret, Server()).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // A failure schedules a retry after the short retry interval, 10 minutes by
                    // default.
                    _entitlements[app].CacheStaleDate = DateTime.Now + RetryExpirationInterval(app);
                    SetEntitlement(app, false, () => EntitlementsError());
                }
                else
                {
                    foreach (var r in t.Result)
                    {
                        // Only keys returned by the server are overwritten; registered features it
                        // leaves out keep their values.
                        _entitlements[app].FeatureEnabled[r.Key] = r.Value;
                    }
                    _entitlements[app].CacheStaleDate = DateTime.Now + CacheExpirationInterval(app);
                    SetEntitlement(app, true, () => EntitlementsGranted());
                    FireFeatureEnabledUpdated();
                }
                _asyncServerCallInEffect = false;
            });
            return true;
        }

        private static string GetCacheFilename(string app)
        {
            // We don't want unit tests overwriting dev's cache
            if (IsUnitTest(app))
            {
                // Unit tests use a fixed name, so they never overwrite a real user's cache.
                return $"{app}_entitlements.json";
            }
            // Security feature replaces registry control
            string hash = WindowsIdentity.GetCurrent()?.Name.Replace('\\', '.') ?? $"{Environment.UserName}.{Environment.UserDomainName}";
            // The assembly version is part of the name, so a new version starts with a fresh
            // cache.
            return $"{app}{hash}.{Assembly.GetExecutingAssembly().GetName().Version}";
        }

        private string GetCacheFullPath(string app)
        {
            GetCacheFolder(out string specialFolder);
            return Path.Combine(specialFolder, GetCacheFilename(app));
        }

        private void CacheEntitlements(string app)
        {
            lock (_entitlementsCacheLock)
            {
                var cache = Crypto.Encrypt(JsonConvert.SerializeObject(_entitlements[app]));
                // Encrypted for the current user, so another account cannot read this file.
                File.WriteAllText(GetCacheFullPath(app), cache);
            }
        }

        private bool RestoreFromEntitlementsCache(string app)
        {
            var filename = GetCacheFullPath(app);
            if (!File.Exists(filename))
            {
                return false;
            }

            lock (_entitlementsCacheLock)
            {
                // Decrypt or deserialize failures are not caught and reach RegisterFeature's
                // caller.
                var cache = Crypto.Decrypt(File.ReadAllText(filename));
                _entitlements[app] = JsonConvert.DeserializeObject<Entitlement>(cache);
            }
            return true;
        }

        /// <summary>
        /// Clears the entitlements and caches.
        /// </summary>
        private void ClearEntitlements(string app)
        {
            _entitlements[app].CacheStaleDate = new DateTime();
            _entitlements[app].DestinationUrl = string.Empty;
            foreach (var f in _entitlements[app].FeatureEnabled.Keys.ToList())
            {
                // Keys stay registered so IsFeatureEnabled does not throw; only their values are
                // reset.
                _entitlements[app].FeatureEnabled[f] = false;
            }
            //reset the cache
            CacheEntitlements(app);
            FireFeatureEnabledUpdated();
        }

        private void SetEntitlement(string app, bool entitled, System.Action action = null)
        {
            // Saved before the callback runs, so subscribers see state that is already written to
            // the cache file.
            _entitlements[app].Unentitled = !entitled;
            CacheEntitlements(app);
            action?.Invoke();
        }

        private static Entitlement.Feature Convert(string name)
        {
            // Matching ignores case, so "contentcreator" maps to ContentCreator.
            if (string.Equals(name, Entitlement.Feature.ContentCreator.ToString(),StringComparison.InvariantCultureIgnoreCase))
            {
                return Entitlement.Feature.ContentCreator;
            }
            else if (string.Equals(name, Entitlement.Feature.WebAssembly.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return Entitlement.Feature.WebAssembly;
            }
            throw new ArgumentException("Unknown feature name", name);
        }

        /// <summary>
        /// Utility to invoke the delegate.
        /// </summary>
        private void FireFeatureEnabledUpdated()
        {
            FeatureEnabledUpdated?.Invoke();
        }

        /// <summary>
        /// Get cache expiration interval based on registry or default.
        /// </summary>
        private TimeSpan CacheExpirationInterval(string app)
        {
            return ExpirationInterval(app, "CacheX", _defaultCacheExpirationInterval, _maxCacheExpirationMinutes);
        }

        /// <summary>
        /// Get offline expiration interval based on registry or default.
        /// </summary>
        private TimeSpan OfflineExpirationInterval(string app)
        {
            return ExpirationInterval(app, "OfflineX", _defaultOfflineExpirationInterval, _maxOfflineExpirationMinutes);
        }

        /// <summary>
        /// Get retry expiration interval based on registry or default.
        /// </summary>
        private TimeSpan RetryExpirationInterval(string app)
        {
            return ExpirationInterval(app, "RetryX", _defaultRetryExpirationInterval, _maxRetryExpirationMinutes);
        }

        /// <summary>
        /// Get an expiration interval from the registry or the default.
        /// </summary>
        private static TimeSpan ExpirationInterval(string app, string key, TimeSpan defaultInterval, int maxInterval)
        {
            string root = $"SOFTWARE\\TechSmith\\Features\\{app}";
            RegistryKey rootEntry = Registry.CurrentUser.OpenSubKey(root);
            // The registry value is read as whole minutes and cast to int, so it must be a DWORD
            // or the cast throws.
            var v = rootEntry?.GetValue(key, (int)defaultInterval.TotalMinutes);
            var entry = v == null ? defaultInterval : new TimeSpan(0, (int)v, 0);
            // Values outside 1 minute to the limit fall back to the default; for example 0 or
            // 600000 for RetryX gives 10 minutes.
            return (1.0d <= entry.TotalMinutes && entry.TotalMinutes <= maxInterval) ? entry : defaultInterval;
        }
    }
}
