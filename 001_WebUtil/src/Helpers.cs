/*
 * Pulls query parameters out of the first line of a raw HTTP request, and finds a free TCP port.
 * Authorization passes the received request text to the two GetRequest parsers. These trim braces
 * from both ends, split on Environment.NewLine and take the method and target from the request
 * line. They return a value only for GET.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace WebUtil
{
    public static class Helpers
    {
        /// <summary>
        /// Binding to port 0 makes the system pick a free port, which is read back and then
        /// released; the caller has to bind it again.
        /// </summary>
        public static int FindRandomPort(IPAddress addr)
        {
            var l = new TcpListener(addr, 0);
            l.Start();
            var port = ((IPEndPoint) l.LocalEndpoint).Port;
            l.Stop();

            return port;
        }

        public static string ParseErrorTagFromGetRequest(string request)
        {
            var lines = request.Trim('{', '}').Split(new[] {
                Environment.NewLine },
                StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return null;

            // For 'GET /cb?error=access_denied HTTP/1.1' this gives ['GET',
            // '/cb?error=access_denied', 'HTTP/1.1'], and 'access_denied' is returned; a non-GET
            // method gives null.
            var reqInfo = lines[0].Split( new[] { NeverTranslateNS.NeverTranslateClass.NeverTranslate(" ") }, StringSplitOptions.RemoveEmptyEntries);

            return reqInfo[0].ToUpperInvariant() == NeverTranslateNS.NeverTranslateClass.NeverTranslate("GET")
                ? ParseQueryStringParam(reqInfo[1], NeverTranslateNS.NeverTranslateClass.NeverTranslate("error"))
                : null;
        }

        public static string ParseAuthorizationCodeFromGetRequest(string request)
        {
            var lines = request.Trim('{', '}').Split(new[] {
                    Environment.NewLine },
                StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
                return null;

            var reqInfo = lines[0].Split( new[] { NeverTranslateNS.NeverTranslateClass.NeverTranslate(" ") }, StringSplitOptions.RemoveEmptyEntries);

            return reqInfo[0].ToUpperInvariant() == NeverTranslateNS.NeverTranslateClass.NeverTranslate("GET")
                ? ParseAuthorizationCode(reqInfo[1])
                : null;
        }

        public static string ParseAuthorizationCode(string queryString)
        {
            return ParseQueryStringParam(queryString, NeverTranslateNS.NeverTranslateClass.NeverTranslate("code"));
        }

        public static string ParseSignInToken(string queryString)
        {
            return ParseQueryStringParam(queryString, NeverTranslateNS.NeverTranslateClass.NeverTranslate("signintoken"));
        }

        /// <summary>
        /// Returns empty rather than null when the parameter is absent. For
        /// '/cb?code=abc&amp;state=x' and 'code', the token 'code=' is found at 4 and the start
        /// moves to 9. Splitting 'abc&amp;state=x' on '&amp;' then yields 'abc'.
        /// </summary>
        private static string ParseQueryStringParam(string queryString, string paramName)
        {
            if (string.IsNullOrWhiteSpace(queryString))
                return string.Empty;

            var paramToken = paramName + NeverTranslateNS.NeverTranslateClass.NeverTranslate("=");
            // The name is matched case-insensitively anywhere in the string.
            var paramStartIndex = queryString.IndexOf(paramToken, 0, StringComparison.InvariantCultureIgnoreCase);
            if (paramStartIndex == -1)
                return string.Empty;

            paramStartIndex += paramToken.Length;
            // A name with nothing after its '=', as in 'x?code=', yields empty.
            if (paramStartIndex >= queryString.Length)
                return string.Empty;

            var paramData = queryString.Substring(paramStartIndex);

            // No URL decoding is done; the value is returned exactly as it appears.
            return paramData.Split( new[] { NeverTranslateNS.NeverTranslateClass.NeverTranslate("&") }, StringSplitOptions.None)[0];
        }
    }
}
