using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using WebUtil.Interfaces;
using Timer = System.Timers.Timer;
#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif

namespace WebUtil
{
    /// <summary>
    /// This class handles the authorization process in cooperation
    /// with a client providing the UI.  Once this has been initialized
    /// with a valid callback and a desired endpoint, simple call
    /// SignInAsync() with the initial request URL.  The callback interface
    /// will be notified of the result as well as any errors encountered.
    /// </summary>
    public sealed class Authorization : IDisposable
    {
        private const string InvalidResponse = "invalid_response";

        private readonly IAuthorizationCallback _authCallback;
        private readonly IPEndPoint _ipEndPoint;
        private readonly IBrowser _browserWnd;
        private readonly AutoResetEvent _resetEvent = new AutoResetEvent(false);
        private CancellationTokenSource _cancelTokenSrc;
        private bool _timedOut;

        private const string EmptyHtml = "<html><head><title></title></head><body></body></html>";

        public delegate string ResponseHandler(ResponseType type);

        public enum ResponseType
        {
            Authenticated,
            PermissionDenied,
            GeneralError
        };

        public Authorization(IAuthorizationCallback authCallback, IPEndPoint ipEndPoint)
            : this(authCallback, ipEndPoint, null)
        {
        }

        public Authorization(IAuthorizationCallback authCallback, IPEndPoint ipEndPoint, IBrowser browser)
        {
            _authCallback = authCallback;
            _ipEndPoint = ipEndPoint;
            _browserWnd = browser ?? new Browser();
        }

        public TimeSpan ListenerTimeout { get; set; } = new TimeSpan(0, 10, 0);

        public ResponseHandler GetResponseHtml { get; set; } = type => EmptyHtml;
        public bool Listening { get; private set; }

        public Task SignInAsync(Uri requestUrl)
        {
            if (Listening)
                return Task.CompletedTask;

            _timedOut = false;

            OpenRequestUrl(requestUrl);

            return StartAuthenticationAsync().ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    if (_timedOut)
                        _authCallback.SignInTimedOut();
                    else
                        _authCallback.SignInCanceled();
                }

                else if (t.IsFaulted || string.IsNullOrEmpty(t.Result))
                    _authCallback.SignInFailed(t.Exception);

                else
                    _authCallback.SignInCompleted(t.Result);
            });
        }

        public void CancelSignIn()
        {
            if (Listening)
            {
                _cancelTokenSrc.Cancel();
                _resetEvent.Set();
                Listening = false;
            }
        }

        private void OpenRequestUrl(Uri requestUrl)
        {
            _browserWnd.OpenNewWindow(requestUrl);
        }

        private class SocketBundle
        {
            public const int ReceiveBufferSize = 1024;

            public Socket Worker { get; set; }
            public byte[] ReceiveBuffer { get; } = new byte[ReceiveBufferSize];
            public string AuthorizationCode { get; set; }
            public string ErrorTag { get; set; }
            public Exception AsyncException { get; set; }
        }

#if CODE_ANALYSIS
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
#endif
        private Task<string> StartAuthenticationAsync()
        {
            var listenerTimer = new Timer
            {
                AutoReset = false,
                Interval = ListenerTimeout.TotalMilliseconds
            };

            _resetEvent.Reset();
            _cancelTokenSrc = new CancellationTokenSource();
            var authTask = new Task<string>(() =>
            {
                Socket listener = null;
                try
                {
                    listener = new Socket(_ipEndPoint.Address.AddressFamily, SocketType.Stream, ProtocolType.IP);
                    listener.Bind(_ipEndPoint);
                    listener.Listen(100);
                    Listening = true;
                    listenerTimer.Elapsed += delegate
                    {
                        var timedOutListener = listener;
                        if (timedOutListener != null)
                        {
                            // marked and canceled before closing, so the accept callback that the
                            // close wakes can't end the sign-in as a failure first
                            _timedOut = true;
                            CancelSignIn();
                            CloseConnection(timedOutListener);
                        }
                    };
                    listenerTimer.Start();

                    var listenerBundle = new SocketBundle();
                    listener.BeginAccept(ar =>
                    {
                        try
                        {
                            if (listener != null)
                            {
                                listenerBundle.Worker = listener.EndAccept(ar);
                                listenerBundle.Worker.BeginReceive(listenerBundle.ReceiveBuffer, 0,
                                    SocketBundle.ReceiveBufferSize, 0, AsyncReceiveCallback, listenerBundle);

                                listener.Close();
                            }
                        }
                        catch (SocketException se) // listener has been closed
                        {
                            listenerBundle.AsyncException = se;
                            _resetEvent.Set();
                        }
                        catch (ObjectDisposedException ode)
                        {
                            listenerBundle.AsyncException = ode;
                            _resetEvent.Set();
                        }
                    }, listener);
                    _resetEvent.WaitOne();

                    if (_cancelTokenSrc.IsCancellationRequested)
                    {
                        CloseConnection(listener);
                        listener = null;
                    }

                    _cancelTokenSrc.Token.ThrowIfCancellationRequested();
                    if (listenerBundle.AsyncException != null)
                        throw new FatalException(listenerBundle.AsyncException);
                    if (!string.IsNullOrEmpty(listenerBundle.ErrorTag))
                        throw new AuthorizationException(listenerBundle.ErrorTag);

                    return listenerBundle.AuthorizationCode;
                }
                catch (SocketException se)
                {
                    listener?.Close();
                    throw new AuthorizationException(se); // couldn't bind to socket
                }
                catch (ArgumentNullException ane)
                {
                    throw new AuthorizationException(ane);
                }
                catch (ObjectDisposedException ode)
                {
                    throw new AuthorizationException(ode); // listener closed unexpectedly
                }
                catch (SecurityException se)
                {
                    throw new AuthorizationException(se);
                }
            }, _cancelTokenSrc.Token);
            authTask.Start();

            return authTask.ContinueWith(t =>
            {
                listenerTimer.Stop();
                Listening = false;

                return t.Result;
            }, _cancelTokenSrc.Token);
        }

        private void AsyncReceiveCallback(IAsyncResult ar)
        {
            var bundle = (SocketBundle) ar.AsyncState;
            var worker = bundle.Worker;

            try
            {
                var rcvCount = worker.EndReceive(ar);
                if (rcvCount <= 0)
                {
                    SendHtmlToBrowser(GetResponseHtml(ResponseType.GeneralError), ref worker, bundle);
                    return;
                }

                var request = Encoding.UTF8.GetString(bundle.ReceiveBuffer, 0, rcvCount);

                bundle.ErrorTag = Helpers.ParseErrorTagFromGetRequest(request);
                if (!string.IsNullOrEmpty(bundle.ErrorTag))
                {
                    SendHtmlToBrowser(
                        GetResponseHtml(bundle.ErrorTag == NeverTranslateNS.NeverTranslateClass.NeverTranslate("access_denied")
                            ? ResponseType.PermissionDenied
                            : ResponseType.GeneralError), ref worker, bundle);

                    return;
                }

                bundle.AuthorizationCode = Helpers.ParseAuthorizationCodeFromGetRequest(request);
                if (string.IsNullOrEmpty(bundle.AuthorizationCode))
                {
                    bundle.ErrorTag = InvalidResponse;
                    SendHtmlToBrowser(GetResponseHtml(ResponseType.GeneralError), ref worker, bundle);
                    return;
                }

                SendHtmlToBrowser(GetResponseHtml(ResponseType.Authenticated), ref worker, bundle);
            }
            catch (SocketException se)
            {
                bundle.AsyncException = se;
                worker.Close();
                _resetEvent.Set();
            }
            catch (ObjectDisposedException ode)
            {
                bundle.AsyncException = ode;
                _resetEvent.Set();
            }
        }

        private void SendHtmlToBrowser(string html, ref Socket worker, SocketBundle bundle)
        {
            var headerBytes = Encoding.UTF8.GetBytes(html);
            worker.BeginSend(headerBytes, 0, headerBytes.Length, SocketFlags.None, AsyncSendCallback, bundle);
        }

        private void AsyncSendCallback(IAsyncResult ar)
        {
            var bundle = (SocketBundle) ar.AsyncState;
            var worker = bundle.Worker;

            try
            {
                worker.EndSend(ar);
                CloseConnection(worker);
            }
            catch (SocketException se)
            {
                bundle.AsyncException = se;
                worker.Close();
            }
            catch (ObjectDisposedException ode)
            {
                bundle.AsyncException = ode;
            }
            finally
            {
                _resetEvent.Set();
            }
        }

        private void CloseConnection(Socket socket)
        {
            if (socket.Connected)
                socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }

        public void Dispose()
        {
            // _resetEvent is left alone: the listener task and the socket callbacks may still use it.
            _cancelTokenSrc?.Dispose();
        }
    }
}
