/*
 * Drives EntitlementApp through sign-in for the "_harness" app, with XML destination and
 * entitlement tables kept in the application-data folder. Each test gets its own temporary cache
 * folder and starts and ends with neither table file present. A run therefore either falls back to
 * default tables or reads tables the test writes itself. SignedIn registers two features, both
 * disabled by default, and then signs in. The returned notice and the per-feature answers show
 * whether entitlements came from the tables.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The "_harness" app reads its XML tables from the user's application-data folder, which
    /// these tests share, so they run one at a time in this class.
    /// </summary>
    // It shares EntitlementTests' collection: see the comment there.
    [Collection("Encrypted cache")]
    public class HarnessTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance keeps one test's cache out of another; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string _cacheFolder = Path.Combine(Path.GetTempPath(), "harness-" + Guid.NewGuid().ToString("N"));
        private readonly string _tables = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TechSmith");

        public HarnessTests()
        {
            Directory.CreateDirectory(_cacheFolder);
            Directory.CreateDirectory(_tables);
            File.Delete(Path.Combine(_tables, "destinationsdata.xml"));
            File.Delete(Path.Combine(_tables, "entitlementdata.xml"));
        }

        public void Dispose()
        {
            Directory.Delete(_cacheFolder, true);
            File.Delete(Path.Combine(_tables, "destinationsdata.xml"));
            File.Delete(Path.Combine(_tables, "entitlementdata.xml"));
        }

        /// <summary>
        /// Both features are registered before SignIn and start disabled. A true answer afterwards
        /// can therefore only come from the entitlement tables.
        /// </summary>
        private EntitlementApp SignedIn(out string notice)
        {
            var provider = new EntitlementApp(_cacheFolder) { AccessToken = "harness-token" };
            provider.RegisterFeature("_harness", "ContentCreator", false);
            provider.RegisterFeature("_harness", "WebAssembly", false);
            notice = provider.SignIn("_harness");
            return provider;
        }

        [Fact]
        public void DefaultTablesEntitleEveryPortalAndAreSavedForTheNextRun()
        {
            // The second pass runs after the first pass has saved the tables. It checks that the
            // saved copy gives the same grants as the defaults did.
            for (var run = 0; run < 2; run++)
            {
                var provider = SignedIn(out var notice);
                Assert.Equal("EntitlementsGranted", notice);
                Assert.True(provider.IsFeatureEnabled("_harness", "ContentCreator"));
                Assert.True(provider.IsFeatureEnabled("_harness", "WebAssembly"));
            }
            // The saved destinations file holds the default portal entries.
            Assert.Contains("https://portal3.vendor.example/", File.ReadAllText(Path.Combine(_tables, "destinationsdata.xml")));
        }

        [Fact]
        public void TablesWrittenByHandAreRead()
        {
            // One destination whose entitlements grant ContentCreator and deny WebAssembly.
            // SupportInfo reports both features, the denied one included, in the order they were
            // registered.
            File.WriteAllText(Path.Combine(_tables, "destinationsdata.xml"),
                "<Destinations><Entries><Destination><Description>Lab</Description><Url>https://lab.example/</Url></Destination></Entries></Destinations>");
            File.WriteAllText(Path.Combine(_tables, "entitlementdata.xml"),
                "<EntitlementsTable><Entries><DestinationEntitlements><Destination>https://lab.example/</Destination><Entitlements>" +
                "<FeatureEntitlement><Feature>ContentCreator</Feature><Entitled>true</Entitled></FeatureEntitlement>" +
                "<FeatureEntitlement><Feature>WebAssembly</Feature><Entitled>false</Entitled></FeatureEntitlement>" +
                "</Entitlements></DestinationEntitlements></Entries></EntitlementsTable>");

            var provider = SignedIn(out var notice);

            Assert.Equal("EntitlementsGranted", notice);
            Assert.Equal("ContentCreator=True,WebAssembly=False", provider.SupportInfo("_harness"));
        }
    }
}
