/*
 * Exercises ManagedFeatureSwitch against its built-in JSON-file and per-user registry stores and
 * against custom IAvailabilityProvider instances. The constructor and Dispose both remove the JSON
 * file and the registry key, so every test starts and ends with no stored overrides and only
 * registered defaults apply. A test writes a store first, then constructs with, or switches to,
 * the provider that reads it. It then checks which source each IsFeatureEnabled call answers from,
 * either the active provider or one named explicitly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FeatureSwitchManaged;
using ManagedProviders;
using Microsoft.Win32;
using Xunit;
using static FeatureSwitchManaged.ManagedFeatureSwitch;

namespace Tests
{
    /// <summary>
    /// The built-in stores are per app under the user's folders, so these run one at a time.
    /// </summary>
    public class FeatureSwitchTests : IDisposable
    {
        /// <summary>
        /// The path the JSON provider is expected to read for the app the JSON tests use. The
        /// constructor creates its directory, so a test can write the file without further setup.
        /// </summary>
        private static readonly string JsonFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TechSmith", "snagit", "FeatureSwitches.json");
        /// <summary>
        /// The key is opened under HKEY_CURRENT_USER, so the registry test needs no elevated
        /// rights.
        /// </summary>
        private const string RegistryKey = "SOFTWARE\\TechSmith\\Features\\camtasia";

        /// <summary>
        /// Keeps registrations in memory under the key "app/featureName", so a test can see exactly
        /// which app and feature reached it. A key that was never registered reads as disabled.
        /// </summary>
        private sealed class CustomProvider : IAvailabilityProvider
        {
            private readonly string _name;
            public readonly Dictionary<string, bool> Registered = new Dictionary<string, bool>();
            public CustomProvider(string name) { _name = name; }
            public string Name() => _name;
            public void RegisterFeature(string app, string featureName, bool defaultEnabled) => Registered[app + "/" + featureName] = defaultEnabled;
            public bool IsFeatureEnabled(string app, string featureName) => Registered.TryGetValue(app + "/" + featureName, out var on) && on;
        }

        public FeatureSwitchTests()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(JsonFile));
            File.Delete(JsonFile);
            // The false argument makes a missing key no error, so setup also passes on a machine
            // that never had the key.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryKey, false);
        }

        public void Dispose()
        {
            File.Delete(JsonFile);
            Registry.CurrentUser.DeleteSubKeyTree(RegistryKey, false);
        }

        [Fact]
        public void JsonFileSwitchesOverrideDefaultsOnceReadAfresh()
        {
            var switches = new ManagedFeatureSwitch(AppName.snagit);
            var updates = 0;
            // Counts change notifications; the test expects exactly one after the first provider
            // switch.
            switches.m_FeatureSwitchDelegate += () => updates++;
            switches.RegisterFeature("Alpha", true);
            switches.RegisterFeature("Beta", false);
            Assert.Equal((true, false, false), (switches.IsFeatureEnabled("Alpha"), switches.IsFeatureEnabled("Beta"), switches.IsFeatureEnabled("Unregistered")));

            File.WriteAllText(JsonFile, "{ \"Alpha\": false, \"Beta\": true }");
            // Writing the file alone changes nothing. The test expects the JSON store to be read
            // only when the provider is set, so Alpha keeps its default until then.
            Assert.True(switches.IsFeatureEnabled("Alpha"));
            switches.SetActiveProvider(FeatureSwitchProvider.JSONProvider);
            Assert.Equal(1, updates);
            // Beta is asked of the JSON provider by name and gives the same answer as the active
            // provider.
            Assert.Equal((false, true), (switches.IsFeatureEnabled("Alpha"), switches.IsFeatureEnabled("Beta", "JSONProvider")));

            // After malformed JSON is read on the next switch, the test expects every override
            // dropped and the registered defaults back.
            File.WriteAllText(JsonFile, "{ not json");
            switches.SetActiveProvider(FeatureSwitchProvider.JSONProvider);
            Assert.Equal((true, false), (switches.IsFeatureEnabled("Alpha"), switches.IsFeatureEnabled("Beta")));
        }

        [Fact]
        public void RegistryDwordOverridesTheDefault()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                key.SetValue("Alpha", 1, RegistryValueKind.DWord);
                key.SetValue("Beta", 0, RegistryValueKind.DWord);
            }
            // The values are written before construction, so the registry provider finds them on
            // its first use.
            var switches = new ManagedFeatureSwitch(AppName.camtasia, FeatureSwitchProvider.RegistryProvider);
            switches.RegisterFeature("Alpha", false);
            switches.RegisterFeature("Beta", true);
            switches.RegisterFeature("Gamma", true);

            // The stored DWORDs 1 and 0 override the defaults false and true. Gamma has no stored
            // value, so its default true holds.
            Assert.Equal((true, false, true), (switches.IsFeatureEnabled("Alpha"), switches.IsFeatureEnabled("Beta"), switches.IsFeatureEnabled("Gamma")));
            // Asked of the JSON provider, with no file present, Gamma reads false even though its
            // registered default is true.
            Assert.False(switches.IsFeatureEnabled("Gamma", "JSONProvider"));
        }

        [Fact]
        public void CustomProviderRouting()
        {
            var switches = new ManagedFeatureSwitch(AppName.snagit);
            // This provider shares its name with the built-in JSON provider. Its dictionary stays
            // empty, so the test expects it not to receive registrations.
            var shadowing = new CustomProvider("JSONProvider");
            switches.RegisterProvider(shadowing);
            switches.RegisterFeature("Alpha", false);
            Assert.Empty(shadowing.Registered);

            var custom = new CustomProvider("Custom");
            switches.RegisterProvider(custom);
            // Once Custom is registered, a registration that names no provider reaches it too, as
            // the key list below shows.
            switches.RegisterFeature("Alpha", true);
            switches.RegisterFeature("Beta", true, "Custom");
            Assert.Equal(new[] { "snagit/Alpha", "snagit/Beta" }, custom.Registered.Keys);
            Assert.True(switches.IsFeatureEnabled("Alpha"));
            Assert.True(switches.IsFeatureEnabled("Beta", "Custom"));
            Assert.False(switches.IsFeatureEnabled("Alpha", "JSONProvider"));
            // Provider names must be unique among registered providers, so a second "Custom" is
            // rejected.
            Assert.Throws<ArgumentException>(() => switches.RegisterProvider(new CustomProvider("Custom")));

            // Switching by string name: the test expects Alpha false under RegistryProvider and
            // true again under Custom.
            switches.SetActiveProvider("RegistryProvider");
            Assert.False(switches.IsFeatureEnabled("Alpha"));
            switches.SetActiveProvider("Custom");
            Assert.True(switches.IsFeatureEnabled("Alpha"));
        }

        [Fact]
        public void UnknownProviderNameThrows()
        {
            var switches = new ManagedFeatureSwitch(AppName.snagit);
            // Each entry point that takes a provider name rejects a name that was never
            // registered.
            Assert.Throws<ArgumentException>(() => switches.IsFeatureEnabled("Alpha", "NoSuchProvider"));
            Assert.Throws<ArgumentException>(() => switches.RegisterFeature("Alpha", true, "NoSuchProvider"));
            Assert.Throws<ArgumentException>(() => switches.SetActiveProvider("NoSuchProvider"));
        }
    }
}
