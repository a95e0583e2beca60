/*
 * Exercises the WebUtil library with xUnit tests. The Authorization theories run a whole sign-in:
 * a fake browser sends a raw HTTP GET to the loopback listener, and the tests check the page it
 * gets back and which callback fired. The Browser test points the current user's http association
 * at a stub executable through the registry, then reads the arguments the stub logged. The
 * remaining tests cover connection strategy dispatch, free-port lookup and parsing of the redirect
 * request and query string.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WebUtil;
using WebUtil.Interfaces;
using Xunit;
using Authorization = WebUtil.Authorization;

namespace Tests
{
    public class AuthorizationTests
    {
        /// <summary>
        /// Records which callback fired as a string that the theories compare; Code is set only on
        /// completion and Error only on failure.
        /// </summary>
        private sealed class Callback : IAuthorizationCallback
        {
            public string Outcome;
            public string Code;
            public AggregateException Error;
            public void SignInCompleted(string strCode) { Outcome = "completed"; Code = strCode; }
            public void SignInFailed(AggregateException ex) { Outcome = "failed"; Error = ex; }
            public void SignInCanceled() { Outcome = "canceled"; }
            public void SignInTimedOut() { Outcome = "timedout"; }
        }

        /// <summary>The user's browser: follows the redirect to the listener with the given query.</summary>
        private sealed class RedirectingBrowser : IBrowser
        {
            private readonly IPEndPoint _endPoint;
            private readonly string _query;
            /// <summary>
            /// Stays null until OpenNewWindow runs; the tests await it to get the text the listener
            /// sent back.
            /// </summary>
            public Task<string> Page;

            public RedirectingBrowser(IPEndPoint endPoint, string query)
            {
                _endPoint = endPoint;
                _query = query;
            }

            public void OpenNewWindow(Uri requestUrl)
            {
                // With a null query nothing is ever sent, so the sign-in can end only by cancel or
                // timeout, and Page completes with null.
                Page = _query == null ? Task.FromResult<string>(null) : Task.Run(() => Request());
            }

            private string Request()
            {
                // Attempts 0 to 99 each catch a SocketException and sleep 50 ms; at attempt 100
                // the filter is false and the exception faults Page, so the retries wait about
                // 5000 ms in all.
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        using (var client = new TcpClient())
                        {
                            client.Connect(_endPoint);
                            // The query already begins with "?", so "?code=abc123&state=x" gives
                            // the request line "GET /?code=abc123&state=x HTTP/1.1".
                            var request = Encoding.ASCII.GetBytes($"GET /{_query} HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                            client.GetStream().Write(request, 0, request.Length);
                            // ReadToEnd returns only when the listener closes the connection; the
                            // theory expects this text to equal exactly what GetResponseHtml
                            // produced.
                            using (var reader = new StreamReader(client.GetStream()))
                                return reader.ReadToEnd();
                        }
                    }
                    catch (SocketException) when (attempt < 100)
                    {
                        Thread.Sleep(50); // the listener is bound only after the browser opens
                    }
                }
            }
        }

        private static IPEndPoint LoopbackEndPoint() =>
            new IPEndPoint(IPAddress.Loopback, Helpers.FindRandomPort(IPAddress.Loopback));

        /// <summary>
        /// The last case has neither code nor error, so the sign-in fails with the message
        /// "invalid_response" and the GeneralError page.
        /// </summary>
        [Theory]
        [InlineData("?code=abc123&state=x", "completed", "abc123", "Authenticated")]
        [InlineData("?error=access_denied", "failed", "access_denied", "PermissionDenied")]
        [InlineData("?error=server_error", "failed", "server_error", "GeneralError")]
        [InlineData("?state=x", "failed", "invalid_response", "GeneralError")]
        public async Task RedirectEndsSignIn(string query, string outcome, string detail, string page)
        {
            var endPoint = LoopbackEndPoint();
            var callback = new Callback();
            var browser = new RedirectingBrowser(endPoint, query);
            // GetResponseHtml returns the response type's name, so the page shows which branch
            // ran; for example, "?error=access_denied" gives "PermissionDenied".
            using (var auth = new Authorization(callback, endPoint, browser) { GetResponseHtml = type => type.ToString() })
            {
                await auth.SignInAsync(new Uri("https://signin.example/authorize"));
                Assert.Equal(page, await browser.Page);
            }
            Assert.Equal(outcome, callback.Outcome);
            if (outcome == "completed")
                Assert.Equal(detail, callback.Code);
            else
                Assert.Equal(detail, Assert.IsType<AuthorizationException>(callback.Error.Flatten().InnerException).Message);
        }

        [Theory]
        [InlineData(false, "canceled")]
        [InlineData(true, "timedout")]
        public async Task SignInEndsWithoutRedirect(bool letTimeOut, string outcome)
        {
            var endPoint = LoopbackEndPoint();
            var callback = new Callback();
            using (var auth = new Authorization(callback, endPoint, new RedirectingBrowser(endPoint, null)))
            {
                // 300 ms lets the timeout fire quickly, while 60000 ms makes sure the cancel comes
                // first.
                auth.ListenerTimeout = TimeSpan.FromMilliseconds(letTimeOut ? 300 : 60000);
                var signIn = auth.SignInAsync(new Uri("https://signin.example/authorize"));
                if (!letTimeOut)
                {
                    // Cancel is sent only after Listening turns true, waiting up to 5 s, so it
                    // reaches a listener that is already waiting; the SpinUntil result is ignored.
                    SpinWait.SpinUntil(() => auth.Listening, 5000);
                    auth.CancelSignIn();
                }
                await signIn;
            }
            Assert.Equal(outcome, callback.Outcome);
        }
    }

    public class BrowserTests
    {
        /// <summary>
        /// The test writes the ProgId under this key, making the stub the current user's default
        /// http handler.
        /// </summary>
        private const string UserChoice = "Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice";

        [Theory]
        [InlineData("ChromeHTML", "--new-window ")]
        [InlineData("FirefoxURL", "-new-window ")]
        [InlineData("IE.HTTP", "")]
        public void OpensDefaultBrowserWithItsNewWindowArgument(string progId, string newWindow)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StubBrowser.exe");
            var log = Path.ChangeExtension(exe, ".log");
            // The stub writes its arguments to a .log file beside it; deleting the file first
            // means the existence check sees only this run's output.
            File.Delete(log);
            using (var choice = Registry.CurrentUser.CreateSubKey(UserChoice))
                choice.SetValue("ProgId", progId);
            using (var command = Registry.ClassesRoot.CreateSubKey(progId + "\\shell\\open\\command"))
                command.SetValue(null, $"\"{exe}\" -- \"%1\"");
            try
            {
                new Browser().OpenNewWindow(new Uri("http://127.0.0.1/signin?x=1"));
                Assert.True(SpinWait.SpinUntil(() => File.Exists(log), 20000), "the browser was not started");
                // The log file can appear before the stub finishes writing it, so the test pauses
                // briefly before reading.
                Thread.Sleep(200);
                Assert.Equal(newWindow + "http://127.0.0.1/signin?x=1", File.ReadAllText(log).Trim());
            }
            finally
            {
                // Both keys are removed even if an assertion fails; passing false keeps a missing
                // key from throwing.
                Registry.CurrentUser.DeleteSubKeyTree(UserChoice, false);
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
        }
    }

    public class ConnectionTests
    {
        private sealed class FixedStrategy : IConnectionStrategy
        {
            public bool ConnectionAvailable() => true;
        }

        [Fact]
        public void PingAnswersFalseWhenTheHostDoesNotResolve()
        {
            // Expects the default check to answer false in the test environment, where the pinged
            // host does not resolve.
            Assert.False(Connection.Available());
        }

        [Fact]
        public void CustomStrategyAnswersAndUnservedStrategiesThrow()
        {
            // After a custom strategy is registered, Custom returns its answer of true, while
            // WebRequest must throw ArgumentOutOfRangeException.
            WebUtil.ConnectionStrategy.Factory.RegisterCustomStrategy(new FixedStrategy());
            Assert.True(Connection.Available(Connection.Strategy.Custom));
            Assert.Throws<ArgumentOutOfRangeException>(() => Connection.Available(Connection.Strategy.WebRequest));
        }
    }

    public class HelpersTests
    {
        [Fact]
        public void FindRandomPortGivesAFreePort()
        {
            // Binding and then releasing a listener on the returned port proves it was free,
            // because Start throws if the port is taken.
            var port = Helpers.FindRandomPort(IPAddress.Loopback);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            listener.Stop();
            Assert.InRange(port, 1, 65535);
        }

        /// <summary>
        /// The expected results are null for a non-GET or empty request, an empty string for a GET
        /// missing the key or its value, and the code in any position among the parameters.
        /// </summary>
        [Theory]
        [InlineData("GET /?code=abc HTTP/1.1\r\nHost: x\r\n", "abc", "")]
        [InlineData("GET /?state=1&code=abc&x=2 HTTP/1.1", "abc", "")]
        [InlineData("GET /?error=access_denied&state=1 HTTP/1.1", "", "access_denied")]
        [InlineData("GET /?code= HTTP/1.1", "", "")]
        [InlineData("GET / HTTP/1.1", "", "")]
        [InlineData("POST /?code=abc HTTP/1.1", null, null)]
        [InlineData("", null, null)]
        public void ParsesRedirectRequests(string request, string code, string error)
        {
            Assert.Equal(code, Helpers.ParseAuthorizationCodeFromGetRequest(request));
            Assert.Equal(error, Helpers.ParseErrorTagFromGetRequest(request));
        }

        /// <summary>
        /// These parsers work on a bare query string; a missing key or empty input yields an empty
        /// string, never null.
        /// </summary>
        [Theory]
        [InlineData("code=a1&signintoken=t2", "a1", "t2")]
        [InlineData("signintoken=t2", "", "t2")]
        [InlineData("code=", "", "")]
        [InlineData("", "", "")]
        public void ParsesQueryStrings(string query, string code, string token)
        {
            Assert.Equal(code, Helpers.ParseAuthorizationCode(query));
            Assert.Equal(token, Helpers.ParseSignInToken(query));
        }
    }
}
