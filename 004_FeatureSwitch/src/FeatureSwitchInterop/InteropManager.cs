using System;
using System.Collections.Generic;
using System.IO;
using ManagedProviders.ServerAccess;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace FeatureSwitchInterop
{
    public delegate void FeatureSwitchUpdatedDelegate();

    /// <summary>
    /// Serves the two built-in feature switch providers of one app: a JSON file under the user's
    /// application-data folder and DWORD values under the app's registry key. A switch held in the
    /// provider's store wins over the default registered for the feature.
    /// </summary>
    public sealed class InteropManager
    {
        private const string _jsonProvider = "JSONProvider";
        private const string _registryProvider = "RegistryProvider";

        private readonly string _appName;
        private readonly Dictionary<string, Dictionary<string, bool>> _defaults = new Dictionary<string, Dictionary<string, bool>>
        {
            { _jsonProvider, new Dictionary<string, bool>() },
            { _registryProvider, new Dictionary<string, bool>() }
        };
        /// <summary>
        /// Each provider's store as last read; read on first use and afresh on SetActiveProvider.
        /// </summary>
        private readonly Dictionary<string, IDictionary<string, bool>> _stores = new Dictionary<string, IDictionary<string, bool>>();
        private string _activeProvider = _jsonProvider;

        /// <summary>
        /// Raised after SetActiveProvider has read the provider's store.
        /// </summary>
        public FeatureSwitchUpdatedDelegate m_FeatureSwitchUpdatedDelegate;

        public InteropManager(string appName, string providerName)
        {
            _appName = appName;
            _activeProvider = ProviderOf(providerName);
        }

        public void RegisterFeature(string featureName, bool enabled, string providerName)
        {
            _defaults[ProviderOf(providerName)][featureName] = enabled;
        }

        public bool IsFeatureEnabled(string featureName, string providerName)
        {
            var provider = ProviderOf(providerName);
            if (Store(provider).TryGetValue(featureName, out var enabled))
            {
                return enabled;
            }
            return _defaults[provider].TryGetValue(featureName, out enabled) && enabled;
        }

        public void SetActiveProvider(string providerName)
        {
            _activeProvider = ProviderOf(providerName);
            _stores.Remove(_activeProvider);
            Store(_activeProvider);
            m_FeatureSwitchUpdatedDelegate?.Invoke();
        }

        /// <summary>
        /// An empty name means the active provider; a name other than the two built-in ones throws.
        /// </summary>
        private string ProviderOf(string providerName)
        {
            if (string.IsNullOrEmpty(providerName))
            {
                return _activeProvider;
            }
            if (providerName == _jsonProvider || providerName == _registryProvider)
            {
                return providerName;
            }
            throw new ArgumentException($"Unknown feature switch provider {providerName}", nameof(providerName));
        }

        private IDictionary<string, bool> Store(string provider)
        {
            if (!_stores.TryGetValue(provider, out var store))
            {
                store = provider == _jsonProvider ? ReadJsonStore() : ReadRegistryStore();
                _stores[provider] = store;
            }
            return store;
        }

        /// <summary>
        /// One JSON object of feature names and true or false, in
        /// ApplicationData\TechSmith\{app}\FeatureSwitches.json; a missing or unreadable file is an
        /// empty store.
        /// </summary>
        private IDictionary<string, bool> ReadJsonStore()
        {
            var filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                LocalEntitlementServer._subFolder, _appName, "FeatureSwitches.json");
            try
            {
                return JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(filename)) ?? new Dictionary<string, bool>();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                return new Dictionary<string, bool>();
            }
        }

        /// <summary>
        /// DWORD values named after the feature under the app's key, the one that
        /// PresentEntitlement reads its interval overrides from; non-zero means on.
        /// </summary>
        private IDictionary<string, bool> ReadRegistryStore()
        {
            var store = new Dictionary<string, bool>();
            using (var key = Registry.CurrentUser.OpenSubKey($"SOFTWARE\\TechSmith\\Features\\{_appName}"))
            {
                foreach (var name in key?.GetValueNames() ?? new string[0])
                {
                    if (key.GetValue(name) is int value)
                    {
                        store[name] = value != 0;
                    }
                }
            }
            return store;
        }
    }
}
