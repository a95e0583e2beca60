using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using ManagedProviders;
using ManagedProviders.Availability;
using Newtonsoft.Json;

namespace Tests
{
    /// <summary>
    /// A calling application's PresentEntitlement, with its answers set by the test.
    /// </summary>
    internal sealed class EntitlementApp : PresentEntitlement
    {
        private readonly string _cacheFolder;
        private readonly BlockingCollection<string> _notices = new BlockingCollection<string>();
        public string AccessToken = "no-such-token";
        public Func<IList<Destination>, Destination> Choose = items => items.FirstOrDefault();
        public bool Offline;
        public ExpirationResponse OnExpired = ExpirationResponse.Cancel;

        public EntitlementApp(string cacheFolder)
        {
            _cacheFolder = cacheFolder;
            FeatureEnabledUpdated = () => _notices.Add("FeatureEnabledUpdated");
        }

        /// <summary>Signs in and waits for the entitlement notice that ends it.</summary>
        public string SignIn(string app)
        {
            OnSignedIn(app);
            return NextNotice();
        }

        public string NextNotice()
        {
            string notice;
            while (_notices.TryTake(out notice, 10000))
                if (notice.StartsWith("Entitlements"))
                    return notice;
            return "no notice";
        }

        public bool Updated() => _notices.TryTake(out var notice, 10000) && notice == "FeatureEnabledUpdated";

        public override ServerEnum Server() => ServerEnum.Live;
        public override void GetCloudClientKeys(out string id, out string secret) { id = "client-id"; secret = "client-secret"; }
        public override void GetCacheFolder(out string path) => path = _cacheFolder;
        public override Token GetAccessToken() => new Token { Access = AccessToken, TokenType = "bearer", CreationTime = DateTime.Now, ExpiresIn = 3600 };
        public override Destination SelectDestination(IList<Destination> items) => Choose(items);
        public override ExpirationResponse ExpiredPrompt(ExpirationKind type) => OnExpired;
        public override void EntitlementsGranted() => _notices.Add("EntitlementsGranted");
        public override void EntitlementsTerminated() => _notices.Add("EntitlementsTerminated");
        public override void EntitlementsCanceled() => _notices.Add("EntitlementsCanceled");
        public override void EntitlementsError() => _notices.Add("EntitlementsError");
        public override void EntitlementsOffline() => _notices.Add("EntitlementsOffline");
        public override bool IsSignedIn() => true;
        public override bool IsOffline() => Offline;
    }

    /// <summary>
    /// Reads and writes the provider's encrypted cache file the way a second process would.
    /// </summary>
    internal static class EntitlementCache
    {
        private static readonly byte[] Entropy = new byte[10];

        public static string PathOf(string folder, string app) => Path.Combine(folder, app == "_unitest"
            ? "_unitest_entitlements.json"
            : $"{app}{WindowsIdentity.GetCurrent().Name.Replace('\\', '.')}.{typeof(PresentEntitlement).Assembly.GetName().Version}");

        public static Entitlement Read(string folder, string app) => JsonConvert.DeserializeObject<Entitlement>(Encoding.Unicode.GetString(
            ProtectedData.Unprotect(Convert.FromBase64String(File.ReadAllText(PathOf(folder, app))), Entropy, DataProtectionScope.CurrentUser)));

        public static void Write(string folder, string app, Entitlement entitlement) => File.WriteAllText(PathOf(folder, app), Convert.ToBase64String(
            ProtectedData.Protect(Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(entitlement)), Entropy, DataProtectionScope.CurrentUser)));
    }
}
