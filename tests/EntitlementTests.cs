using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ManagedProviders;
using Microsoft.Win32;
using TechSmith.CloudServices.Api;
using TechSmith.CloudServices.Api.Apis.Library.Model;
using Xunit;

namespace Tests
{
    // Mono makes the user's data-protection key on its first use, and two threads at once can
    // each make one, so the classes that encrypt the cache share a collection and never run together.
    [Collection("Encrypted cache")]
    public class EntitlementTests : IDisposable
    {
        private readonly string _cacheFolder = Path.Combine(Path.GetTempPath(), "entitlements-" + Guid.NewGuid().ToString("N"));

        public EntitlementTests()
        {
            Directory.CreateDirectory(_cacheFolder);
        }

        public void Dispose()
        {
            Directory.Delete(_cacheFolder, true);
        }

        internal static UserDestination CloudDestination(string url) => new UserDestination
        {
            Description = "Team share",
            Logo = "https://share.example/logo.png",
            Attributes = { [DestinationAttributes.DestinationUrl] = url }
        };

        private EntitlementApp RegisteredApp(string app, string token = null)
        {
            var provider = new EntitlementApp(_cacheFolder) { AccessToken = token ?? app + "-token" };
            provider.RegisterFeature(app, "ContentCreator", true);
            provider.RegisterFeature(app, "WebAssembly", true);
            return provider;
        }

        [Fact]
        public void CloudPathRunsToTheRefusedEntitlements()
        {
            StandInCloud.RegisterAccount("cloud-token", CloudDestination("https://share.example/team"));
            var provider = RegisteredApp("cloudapp", "cloud-token");
            IList<Destination> offered = null;
            provider.Choose = items => (offered = items).First();

            Assert.Equal("EntitlementsGranted", provider.SignIn("cloudapp"));

            var destination = Assert.Single(offered);
            Assert.Equal(("Team share", "https://share.example/team", "https://share.example/logo.png"), (destination.Description, destination.Url, destination.Logo));
            Assert.False(provider.IsFeatureEnabled("cloudapp", "ContentCreator"));
            Assert.False(provider.IsFeatureEnabled("cloudapp", "WebAssembly"));
            Assert.Equal("ContentCreator=False,WebAssembly=False", provider.SupportInfo("cloudapp"));
        }

        [Fact]
        public void MockPathEnablesEveryFeature()
        {
            var provider = RegisteredApp("_unitest");
            Assert.False(provider.IsFeatureEnabled("_unitest", "ContentCreator"));

            Assert.Equal("EntitlementsGranted", provider.SignIn("_unitest"));

            Assert.True(provider.Updated());
            Assert.True(provider.IsFeatureEnabled("_unitest", "ContentCreator"));
            Assert.True(provider.IsFeatureEnabled("_unitest", "webassembly"));
        }

        [Theory]
        [InlineData("no token", "EntitlementsError")]
        [InlineData("no destinations", "EntitlementsTerminated")]
        [InlineData("no selection", "EntitlementsCanceled")]
        [InlineData("malformed destination", "EntitlementsError")]
        [InlineData("unknown token", "EntitlementsTerminated")]
        public void SignInFailures(string failure, string notice)
        {
            StandInCloud.RegisterAccount("empty-token");
            StandInCloud.RegisterAccount("malformed-token", CloudDestination("not a url"));
            StandInCloud.RegisterAccount("good-token", CloudDestination("https://share.example/team"));
            var provider = RegisteredApp("failing", failure == "no destinations" ? "empty-token" : failure == "malformed destination" ? "malformed-token" : failure == "unknown token" ? "unknown-token" : "good-token");
            if (failure == "no token")
                provider.AccessToken = null;
            if (failure == "no selection")
                provider.Choose = items => null;

            Assert.Equal(notice, provider.SignIn("failing"));
            Assert.False(provider.IsFeatureEnabled("failing", "ContentCreator"));
            if (failure != "unknown token")
                return;
            provider.AccessToken = "good-token";
            Assert.Equal("EntitlementsGranted", provider.SignIn("failing"));
            Assert.False(provider.IsFeatureEnabled("failing", "ContentCreator"));
        }

        [Fact]
        public void UnknownTokenOnAStaleCacheGivesError()
        {
            EntitlementCache.Write(_cacheFolder, "stale", new Entitlement
            {
                FeatureEnabled = new Dictionary<Entitlement.Feature, bool> { [Entitlement.Feature.ContentCreator] = true },
                DestinationUrl = "https://share.example/team",
                CacheStaleDate = DateTime.Now.AddMinutes(-1)
            });
            var provider = new EntitlementApp(_cacheFolder) { AccessToken = "revoked-token" };
            provider.RegisterFeature("stale", "ContentCreator", false);

            Assert.True(provider.IsFeatureEnabled("stale", "ContentCreator"));
            Assert.Equal("EntitlementsError", provider.NextNotice());
            Assert.False(provider.IsFeatureEnabled("stale", "ContentCreator"));
        }

        [Fact]
        public void SignOutAndBadNames()
        {
            var provider = RegisteredApp("_unitest");
            provider.SignIn("_unitest");
            provider.OnSignedOut("_unitest");
            Assert.False(provider.IsFeatureEnabled("_unitest", "ContentCreator"));

            Assert.Throws<ArgumentException>(() => provider.IsFeatureEnabled("unregistered", "ContentCreator"));
            Assert.Throws<ArgumentException>(() => provider.IsFeatureEnabled("", "ContentCreator"));
            var other = new EntitlementApp(_cacheFolder);
            other.RegisterFeature("onefeature", "ContentCreator", true);
            Assert.Throws<ArgumentException>(() => other.IsFeatureEnabled("onefeature", "WebAssembly"));
            Assert.Throws<ArgumentException>(() => other.RegisterFeature("onefeature", "Teleport", true));
            Assert.Throws<ArgumentException>(() => other.RegisterFeature("onefeature", "", true));
        }

        [Fact]
        public void NewInstanceRestoresTheEncryptedCache()
        {
            StandInCloud.RegisterAccount("cache-token", CloudDestination("https://share.example/team"));
            RegisteredApp("cached", "cache-token").SignIn("cached");

            var file = EntitlementCache.PathOf(_cacheFolder, "cached");
            Assert.EndsWith(".3.0.3.0", file);
            Assert.DoesNotContain("share.example", File.ReadAllText(file));

            var restored = new EntitlementApp(_cacheFolder);
            restored.RegisterFeature("cached", "ContentCreator", true);
            Assert.Equal("ContentCreator=False,WebAssembly=False", restored.SupportInfo("cached"));
            Assert.False(restored.IsFeatureEnabled("cached", "ContentCreator"));
            Assert.Equal("https://share.example/team", EntitlementCache.Read(_cacheFolder, "cached").DestinationUrl);
        }

        [Fact]
        public void OfflineGracePeriodServesTheCacheUntilItEnds()
        {
            var provider = RegisteredApp("_unitest");
            provider.SignIn("_unitest");
            provider.Offline = true;

            Assert.True(provider.IsFeatureEnabled("_unitest", "ContentCreator"));
            var graceEnd = EntitlementCache.Read(_cacheFolder, "_unitest").OfflineExpirationDate;
            Assert.InRange(graceEnd, DateTime.Now.AddDays(30).AddMinutes(-1), DateTime.Now.AddDays(30));
            Assert.True(provider.IsFeatureEnabled("_unitest", "WebAssembly"));

            var ended = EntitlementCache.Read(_cacheFolder, "_unitest");
            ended.OfflineExpirationDate = DateTime.Now.AddMinutes(-1);
            EntitlementCache.Write(_cacheFolder, "_unitest", ended);
            var expired = new EntitlementApp(_cacheFolder) { Offline = true, OnExpired = ExpirationResponse.Cancel };
            expired.RegisterFeature("_unitest", "ContentCreator", true);

            expired.IsFeatureEnabled("_unitest", "ContentCreator");
            Assert.Equal("EntitlementsOffline", expired.NextNotice());
            Assert.False(expired.IsFeatureEnabled("_unitest", "ContentCreator"));
            Assert.True(EntitlementCache.Read(_cacheFolder, "_unitest").Unentitled);
        }

        [Theory]
        [InlineData("CacheX", 120, 120)]
        [InlineData("CacheX", 0, 180 * 24 * 60)]
        [InlineData("CacheX", 400 * 24 * 60, 180 * 24 * 60)]
        [InlineData("OfflineX", 60, 60)]
        [InlineData("OfflineX", 31 * 24 * 60, 30 * 24 * 60)]
        [InlineData("RetryX", 30, 30)]
        [InlineData("RetryX", 600000, 10)]
        public void RegistryOverridesTheIntervalsWithinTheirBounds(string name, int minutes, int expectedMinutes)
        {
            var app = "interval" + name;
            var key = $"SOFTWARE\\TechSmith\\Features\\{app}";
            StandInCloud.RegisterAccount("interval-token", CloudDestination(name == "RetryX" ? "not a url" : "https://share.example/team"));
            using (var settings = Registry.CurrentUser.CreateSubKey(key))
                settings.SetValue(name, minutes, RegistryValueKind.DWord);
            try
            {
                var provider = RegisteredApp(app, "interval-token");
                provider.SignIn(app);
                if (name == "OfflineX")
                {
                    provider.Offline = true;
                    provider.IsFeatureEnabled(app, "ContentCreator");
                }
                var cache = EntitlementCache.Read(_cacheFolder, app);
                var end = name == "OfflineX" ? cache.OfflineExpirationDate : cache.CacheStaleDate;
                Assert.InRange(end, DateTime.Now.AddMinutes(expectedMinutes - 1), DateTime.Now.AddMinutes(expectedMinutes));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }
    }
}
