/*
 * Routes feature-switch registration and queries either to managed providers registered by the
 * caller or to an interop manager that handles the built-in JSON and registry providers. A single
 * active custom provider, when set, answers every call that gives no provider name. Otherwise a
 * named custom provider is used, and any other name falls through to the interop manager. The
 * constructor subscribes to the interop manager's update delegate and relays those updates to the
 * public delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FeatureSwitchInterop;
using ManagedProviders;

namespace FeatureSwitchManaged
{
    public delegate void FeatureSwitchDelegate();

    public sealed class ManagedFeatureSwitch
    {
        public enum AppName
        {
            camtasia = 1,
            snagit = 2
        };

        public enum FeatureSwitchProvider
        {
            JSONProvider = 1,
            RegistryProvider = 2
        };

        /// <summary>
        /// Defaults to the JSON provider, passing its enum name as the provider string.
        /// </summary>
        public ManagedFeatureSwitch(AppName appName) : this(appName, FeatureSwitchProvider.JSONProvider.ToString())
        {
        }

        public ManagedFeatureSwitch(AppName appName, FeatureSwitchProvider provider) : this(appName, provider.ToString())
        {
        }

        /// <summary>
        /// The interop manager must exist before the subscription and the SetActiveProvider call.
        /// No custom providers exist yet, so SetActiveProvider forwards the name to it.
        /// </summary>
        private ManagedFeatureSwitch(AppName appName, string providerName)
        {
            _appName = appName.ToString();
            _featureSwitchInteropMgr = new InteropManager(_appName, providerName);

            _featureSwitchInteropMgr.m_FeatureSwitchUpdatedDelegate += FeatureSwitchesUpdated;
            
            SetActiveProvider(providerName);
        }

        public void RegisterProvider(IAvailabilityProvider provider)
        {
            // A provider whose name equals a built-in name is silently ignored, so it can never
            // shadow JSON or registry.
            if (provider.Name() == FeatureSwitchProvider.JSONProvider.ToString() ||
                provider.Name() == FeatureSwitchProvider.RegistryProvider.ToString()) return;

            if (Find(provider.Name()) != null)
                throw new ArgumentException("Already registered", "provider");

            // Registering also makes the new provider active, replacing any earlier active custom
            // provider.
            _customManagedProviders.Add(provider);

            _activeCustomProvider = provider;
        }

        public void RegisterFeature(string featureName, bool enabled, string providerName = "")
        {
            // A given provider name bypasses the active custom provider, even if that name is a
            // built-in one.
            if (string.IsNullOrEmpty(providerName) && _activeCustomProvider != null)
            {
                _activeCustomProvider.RegisterFeature(_appName, featureName, enabled);
            }
            else
            {
                var provider = Find(providerName);
                if (provider != null)
                    provider.RegisterFeature(_appName, featureName, enabled);
                else
                {
                    // Need to support interop provider so, if not found, see if external interop provider
                    // can handle.
                    _featureSwitchInteropMgr.RegisterFeature(featureName, enabled, providerName);
                }
            }
        }

        public bool IsFeatureEnabled(string featureName, string providerName = "")
        {
            // Give priority to custom provider over standard provider, otherwise should be explicitly specified
            // via interop name.
            if (string.IsNullOrEmpty(providerName) && _activeCustomProvider != null)
                return _activeCustomProvider.IsFeatureEnabled(_appName, featureName);

            var provider = Find(providerName);
            if (provider != null)
            {
                return provider.IsFeatureEnabled(_appName, featureName);
            }
            else
            {
                // Reached for built-in names, unknown names, and unnamed calls while no custom
                // provider is active.
                return _featureSwitchInteropMgr.IsFeatureEnabled(featureName, providerName);
            }
        }

        public void SetActiveProvider(FeatureSwitchProvider provider)
        {
            SetActiveProvider(provider.ToString());
        }

        public void SetActiveProvider(string providerName)
        {
            // Slight naming. In this case, could be custom provider name or JSON/Registry name.
            // If custom, we set that, if JSON or registry, we fallback to our internal style.
            // Think of it as a two varied way to set the active provider nicely.
            var provider = Find(providerName);
            // A custom name makes that provider active; any other name clears it, so unnamed calls
            // then go through the interop manager.
            if (provider != null)
            {
                _activeCustomProvider = provider;
            }
            else
            {
                _activeCustomProvider = null;
                _featureSwitchInteropMgr.SetActiveProvider(providerName);
            }
        }

        /// <summary>
        /// Subscribed to the interop manager in the constructor; it does nothing while no handler
        /// is attached.
        /// </summary>
        public void FeatureSwitchesUpdated()
        {
            if (m_FeatureSwitchDelegate != null)
                m_FeatureSwitchDelegate();
        }

        private IAvailabilityProvider Find(string providerName)
        {
            // Matches by exact, case-sensitive name. RegisterProvider rejects duplicate names, so
            // at most one provider can match.
            return _customManagedProviders.FirstOrDefault(provider => provider.Name() == providerName);
        }

        public FeatureSwitchDelegate m_FeatureSwitchDelegate;

        private readonly string _appName;

        readonly IList<IAvailabilityProvider> _customManagedProviders = new List<IAvailabilityProvider>();

        private readonly InteropManager _featureSwitchInteropMgr;

        /// <summary>
        /// Null whenever a built-in provider is active.
        /// </summary>
        private IAvailabilityProvider _activeCustomProvider;
    }
}
