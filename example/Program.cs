using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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
        }

        private static void WebUtilSection()
        {
            Console.WriteLine("== WebUtil");
            var endPoint = new IPEndPoint(IPAddress.Loopback, Helpers.FindRandomPort(IPAddress.Loopback));
            var callback = new SignInCallback();
            var browser = new UserBrowser(endPoint);
            using (var auth = new WebUtil.Authorization(callback, endPoint, browser))
            {
                auth.GetResponseHtml = type => $"<html><body>{type}</body></html>";
                auth.SignInAsync(new Uri("https://signin.example/authorize?redirect_uri=" + endPoint)).Wait();
            }
            Console.WriteLine($"sign-in callback received: {callback.Result}");
            Console.WriteLine($"the browser got back: {browser.Page.Result}");
            Console.WriteLine($"Connection.Available(): {Connection.Available()}");
        }

        private sealed class SignInCallback : IAuthorizationCallback
        {
            public string Result;
            public void SignInCompleted(string strCode) => Result = "code " + strCode;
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
                    for (var attempt = 0; ; attempt++)
                    {
                        try
                        {
                            using (var client = new TcpClient())
                            {
                                client.Connect(_listener);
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
