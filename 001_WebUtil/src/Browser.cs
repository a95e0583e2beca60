/*
 * Opens a sign-in URL on Windows by reading the per-user http URL association from the registry
 * and finding that ProgId's executable. Three known ProgIds are mapped to their executable, and
 * two of them also get a new-window switch; that process is then started with the URL. When the
 * ProgId is missing or unknown, or its open command can't be parsed, the URL is passed to
 * Process.Start on its own.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using WebUtil.Interfaces;

namespace WebUtil
{
    public class Browser : IBrowser
    {
        public void OpenNewWindow(Uri requestUrl)
        {
            var defaultBrowser = GetDefaultBrowserProgId();
            var exe = string.Empty;
            var args = string.Empty;

            // Any ProgId other than the three matched below leaves exe and args empty, which
            // selects the plain Process.Start path.
            if (!string.IsNullOrEmpty(defaultBrowser))
            {
                // This ProgId gets its executable but no switch, so args stays empty.
                if (defaultBrowser == NeverTranslateNS.NeverTranslateClass.NeverTranslate("IE.HTTP"))
                {
                    exe = GetDefaultBrowserExe(defaultBrowser);
                }
                else if (defaultBrowser == NeverTranslateNS.NeverTranslateClass.NeverTranslate("ChromeHTML"))
                {
                    exe = GetDefaultBrowserExe(defaultBrowser);
                    args = NeverTranslateNS.NeverTranslateClass.NeverTranslate("--new-window");
                }
                else if (defaultBrowser == NeverTranslateNS.NeverTranslateClass.NeverTranslate("FirefoxURL"))
                {
                    exe = GetDefaultBrowserExe(defaultBrowser);
                    args = NeverTranslateNS.NeverTranslateClass.NeverTranslate("-new-window");
                }
            }

            OpenRequestUrl(exe, args, requestUrl);
        }

        private static string GetDefaultBrowserProgId()
        {
            const string userChoice =
                "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";

            // Returns null when the UserChoice key is absent; the value is cast straight to
            // string.
            using (var regKey = Registry.CurrentUser.OpenSubKey(userChoice))
                return (string) regKey?.GetValue(NeverTranslateNS.NeverTranslateClass.NeverTranslate("ProgId"));
        }

        private static string GetDefaultBrowserExe(string progId)
        {
            var openCmd = NeverTranslateNS.NeverTranslateClass.NeverTranslate($"{progId}\\shell\\open\\command");

            using (var subKey = Registry.ClassesRoot.OpenSubKey(openCmd))
            {
                // GetValue(null) reads the key's default value, the command line registered to
                // open the URL.
                var cmdline = (string) subKey?.GetValue(null);

                if (!string.IsNullOrEmpty(cmdline))
                {
                    // Captures from the opening quote up to the last '.exe' that is directly
                    // followed by a quote. Because the pattern is anchored to the start, an
                    // unquoted command line gives no match and the method returns null.
                    var re = new Regex(
                        NeverTranslateNS.NeverTranslateClass.NeverTranslate("^\\\"(?<exe>.*\\.exe)\\\""),
                        RegexOptions.IgnoreCase);

                    var matches = re.Matches(cmdline);
                    if (matches.Count == 1)
                        return matches[0].Groups[ NeverTranslateNS.NeverTranslateClass.NeverTranslate("exe")].Value;
                }
            }

            return null;
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "process")]
        private void OpenRequestUrl(string exe, string args, Uri requestUrl)
        {
            if (!string.IsNullOrEmpty(exe))
            {
                Process.Start(exe, NeverTranslateNS.NeverTranslateClass.NeverTranslate( $"{args} {requestUrl.AbsoluteUri}"));
            }
            else
            {
                Process.Start(requestUrl.AbsoluteUri);
            }
        }
    }
}
