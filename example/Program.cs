/*
 * Exercises each library from the caller's side in a fixed order: a loopback sign-in through
 * WebUtil, an entitlement provider, feature switches, and a toast through the interop module.
 * EntitlementSection returns its ExampleApp, and FeatureSwitchSection reuses it as a custom
 * provider, so those two must run in that order. ExampleApp's callbacks all set one shared
 * ManualResetEventSlim, and the sections block on it to wait for an answer. InteropSection works
 * on native memory from Module1 and frees what it allocates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FeatureSwitchManaged;
using ManagedProviders;
using ManagedProviders.Availability;
using SnagitCommonDotNet;
using SnagitCommonInterop;
using TechSmith.CloudServices.Api;
using TechSmith.CloudServices.Api.Apis.Library.Model;
using WebUtil;
using WebUtil.Interfaces;

namespace Example
{
    /// <summary>
    /// Takes a caller's part for each library, one section a library.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            WebUtilSection();
            var entitlements = EntitlementSection();
            FeatureSwitchSection(entitlements);
            InteropSection();
        }

        private static void WebUtilSection()
        {
            Console.WriteLine("== WebUtil");
            // One endpoint is shared by Authorization, which listens on it, and UserBrowser, which
            // connects to it, so the two must get the same value.
            var endPoint = new IPEndPoint(IPAddress.Loopback, Helpers.FindRandomPort(IPAddress.Loopback));
            var callback = new SignInCallback();
            var browser = new UserBrowser(endPoint);
            using (var auth = new WebUtil.Authorization(callback, endPoint, browser))
            {
                auth.GetResponseHtml = type => $"<html><body>{type}</body></html>";
                // Wait blocks inside the using block so that auth is not disposed while the
                // sign-in exchange is still running.
                auth.SignInAsync(new Uri("https://signin.example/authorize?redirect_uri=" + endPoint)).Wait();
            }
            Console.WriteLine($"sign-in callback received: {callback.Result}");
            // Page is assigned only in OpenNewWindow. Result blocks until the browser's task has
            // read the whole reply.
            Console.WriteLine($"the browser got back: {browser.Page.Result}");
            Console.WriteLine($"Connection.Available(): {Connection.Available()}");
        }

        private static ExampleApp EntitlementSection()
        {
            Console.WriteLine("== ManagedProviders");
            // The cloud stand-in holds the user's account; its licence answer refuses every feature.
            StandInCloud.RegisterAccount("example-token", new UserDestination
            {
                Description = "Example team share",
                Attributes = { [DestinationAttributes.DestinationUrl] = "https://share.example/team" }
            });
            var app = new ExampleApp();
            app.RegisterFeature("example", "ContentCreator", true);
            app.RegisterFeature("example", "WebAssembly", true);
            Console.WriteLine($"before sign-in: {app.SupportInfo("example")}, ContentCreator enabled: {app.IsFeatureEnabled("example", "ContentCreator")}");
            app.OnSignedIn("example");
            // Any of ExampleApp's five Entitlements callbacks sets Answered. If none does within
            // 30 seconds, Wait returns false, which is not checked, and the section goes on.
            app.Answered.Wait(TimeSpan.FromSeconds(30));
            Console.WriteLine($"after sign-in: {app.SupportInfo("example")}, ContentCreator enabled: {app.IsFeatureEnabled("example", "ContentCreator")}");
            return app;
        }

        private static void FeatureSwitchSection(ExampleApp entitlements)
        {
            Console.WriteLine("== FeatureSwitchManaged");
            var switches = new ManagedFeatureSwitch(ManagedFeatureSwitch.AppName.snagit, ManagedFeatureSwitch.FeatureSwitchProvider.JSONProvider);
            switches.m_FeatureSwitchDelegate += () => Console.WriteLine("feature switches updated");
            switches.RegisterFeature("NewEditor", false);
            Console.WriteLine($"JSON provider, NewEditor: {switches.IsFeatureEnabled("NewEditor")}");
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TechSmith", "snagit", "FeatureSwitches.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "{ \"NewEditor\": true }");
            // Selecting the same provider again comes after the file is written, so that the new
            // value is read.
            switches.SetActiveProvider(ManagedFeatureSwitch.FeatureSwitchProvider.JSONProvider);
            Console.WriteLine($"after switching it on in {file}: {switches.IsFeatureEnabled("NewEditor")}");
            File.Delete(file);

            // The application's entitlement provider answers as the custom provider.
            switches.RegisterProvider(entitlements);
            switches.RegisterFeature("ContentCreator", true);
            // Answered is still set from EntitlementSection. Without this Reset, the Wait below
            // would return at once, before the new answer arrives.
            entitlements.Answered.Reset();
            entitlements.OnSignedIn("snagit");
            entitlements.Answered.Wait(TimeSpan.FromSeconds(30));
            Console.WriteLine($"custom provider {entitlements.Name()}, ContentCreator: {switches.IsFeatureEnabled("ContentCreator")} ({entitlements.SupportInfo("snagit")})");
        }

        /// <summary>
        /// The application's entitlement provider: a signed-in, online user with a cache folder of
        /// its own.
        /// </summary>
        private sealed class ExampleApp : PresentEntitlement
        {
            public readonly ManualResetEventSlim Answered = new ManualResetEventSlim();

            public override ServerEnum Server() => ServerEnum.Live;
            public override void GetCloudClientKeys(out string id, out string secret) { id = "example-client"; secret = "example-secret"; }
            /// <summary>
            /// path is assigned inside the call's argument, so the same string both creates the
            /// directory and comes back through out. CreateDirectory does nothing if the directory
            /// already exists.
            /// </summary>
            public override void GetCacheFolder(out string path) => Directory.CreateDirectory(path = Path.Combine(Path.GetTempPath(), "example-entitlements"));
            public override Token GetAccessToken() => new Token { Access = "example-token", TokenType = "bearer" };
            public override Destination SelectDestination(IList<Destination> items)
            {
                Console.WriteLine($"destinations offered: {string.Join(", ", items.Select(item => item.Description))}; choosing the first");
                // First throws InvalidOperationException if no destinations are offered.
                return items.First();
            }
            /// <summary>
            /// Every expiry kind is answered with Cancel.
            /// </summary>
            public override ExpirationResponse ExpiredPrompt(ExpirationKind type) => ExpirationResponse.Cancel;
            public override void EntitlementsGranted() => Notice("entitlements answered (granted)");
            public override void EntitlementsTerminated() => Notice("entitlements terminated");
            public override void EntitlementsCanceled() => Notice("entitlements canceled");
            public override void EntitlementsError() => Notice("entitlements error");
            public override void EntitlementsOffline() => Notice("entitlements offline");
            /// <summary>
            /// Fixed answers: the user is always signed in and never offline.
            /// </summary>
            public override bool IsSignedIn() => true;
            public override bool IsOffline() => false;

            private void Notice(string text)
            {
                Console.WriteLine(text);
                // The event stays set until someone calls Reset, so later waits pass at once until
                // then.
                Answered.Set();
            }
        }

        /// <summary>
        /// The native host's part: it roots a managed toaster in its native toaster object, shows a
        /// toast through the module and frees the root.
        /// </summary>
        private static unsafe void InteropSection()
        {
            Console.WriteLine("== Interop module");
            var owner = (GeneratedClasses.CToasterInterop*)Module1.CreateToasterInterop();
            // The root is read at a fixed byte offset inside the native toaster object, so that
            // object's layout must keep it there.
            var root = (ToasterRoot*)((byte*)owner + 4);
            Module1.InitRoot(root, new ConsoleToaster());
            // StringToHGlobalUni gives a NUL-terminated UTF-16 buffer. That is the layout
            // Module1's GetLength and GetString read through a CSimpleStringW pointer, which is
            // why these casts work.
            var title = Marshal.StringToHGlobalUni("Capture saved");
            var body = Marshal.StringToHGlobalUni("Saved to your library");
            var clipboard = Marshal.StringToHGlobalUni("https://share.example/1");
            // The arguments are positional, matching ConsoleToaster.ShowToaster: title, body, null
            // icon, clickable true, clipboard text, isFromOutput false.
            Module1.ShowToaster(owner, (ATL.CStringW*)title, (ATL.CStringW*)body, null, true, (ATL.CStringW*)clipboard, false);
            Module1.FreeRoot(root);
            // Reads the first pointer-sized slot of the root to show that FreeRoot cleared it.
            Console.WriteLine($"root freed: {*(IntPtr*)root == IntPtr.Zero}");
            // The strings are freed only after ShowToaster has returned, since the native call
            // reads through these pointers.
            Marshal.FreeHGlobal(title);
            Marshal.FreeHGlobal(body);
            Marshal.FreeHGlobal(clipboard);
        }

        private sealed class ConsoleToaster : IToasterInterop
        {
            /// <summary>
            /// Empty: this toaster builds no controls and keeps no controller.
            /// </summary>
            public void CreateToasterControls(IToasterController controller) { }

            public void ShowToaster(string title, string body, IntPtr iconHandle, bool canBeClicked, string clipboardStr, bool isFromOutput) =>
                Console.WriteLine($"managed toaster shows: \"{title}\" / \"{body}\" (clipboard: {clipboardStr})");
        }

        private sealed class SignInCallback : IAuthorizationCallback
        {
            public string Result;
            public void SignInCompleted(string strCode) => Result = "code " + strCode;
            /// <summary>
            /// Flatten unwraps nested AggregateExceptions, so InnerException is the first real
            /// failure. If there is none, ?. leaves only "failure ".
            /// </summary>
            public void SignInFailed(AggregateException ex) => Result = "failure " + ex.Flatten().InnerException?.Message;
            public void SignInCanceled() => Result = "canceled";
            public void SignInTimedOut() => Result = "timed out";
        }

        /// <summary>
        /// The user's browser: once the user has signed in, the sign-in page redirects it to the
        /// listener with the authorization code.
        /// </summary>
        private sealed class UserBrowser : IBrowser
        {
            private readonly IPEndPoint _listener;
            public Task<string> Page;

            public UserBrowser(IPEndPoint listener)
            {
                _listener = listener;
            }

            public void OpenNewWindow(Uri requestUrl)
            {
                Page = Task.Run(() =>
                {
                    // Each failed connect is retried after 50 ms. The filter catches attempts 0
                    // through 99, so a failure on attempt 100, after about 5 seconds of waiting,
                    // escapes and faults Page.
                    for (var attempt = 0; ; attempt++)
                    {
                        try
                        {
                            using (var client = new TcpClient())
                            {
                                client.Connect(_listener);
                                // A bare HTTP request whose headers end with the blank line after
                                // Host. The code is sent as a query parameter, as a redirect would
                                // carry it.
                                var redirect = Encoding.ASCII.GetBytes("GET /?code=example-code-42 HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                                client.GetStream().Write(redirect, 0, redirect.Length);
                                using (var reader = new StreamReader(client.GetStream()))
                                    return reader.ReadToEnd();
                            }
                        }
                        catch (SocketException) when (attempt < 100)
                        {
                            Thread.Sleep(50); // the user is still signing in
                        }
                    }
                });
            }
        }
    }
}
