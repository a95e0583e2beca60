/*
 * Judges connectivity by sending one ICMP echo to a fixed host with a five-second timeout. A
 * failed name lookup, reported as either exception type, counts as offline. A reply of Success or
 * TimedOut counts as online, and any other status counts as offline.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using WebUtil.Interfaces;

namespace WebUtil.ConnectionStrategy
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class Ping : IConnectionStrategy
    {
        public bool ConnectionAvailable()
        {
            using (var ping = new System.Net.NetworkInformation.Ping())
            {
                PingReply reply = null;

                try
                {
                    // The timeout is in milliseconds: 5 * 1000 is five seconds.
                    reply = ping.Send( NeverTranslateNS.NeverTranslateClass.NeverTranslate("www.vendor.example"), 5 * 1000);
                }
                catch (PingException) // DNS lookup failed
                {
                    // just eat the exception (no one wants to see it in their log or whatever)
                }
                catch (SocketException) // DNS lookup failed, as Mono reports it
                {
                    // eaten as well, for the same reason
                }

                // reply stays null only when one of the exceptions above was caught.
                if (reply == null)
                    return false;

                if (reply.Status == IPStatus.TimedOut)
                    return true;

                return reply.Status == IPStatus.Success;
            }
        }
    }
}
