/*
 * Checks network availability through a strategy that Factory supplies, using Ping by default;
 * only Custom and Ping are handled, and the other members make Factory throw.
 */
using WebUtil.ConnectionStrategy;

namespace WebUtil
{
    public static class Connection
    {
        public enum Strategy
        {
            Custom,
            Offline,
            Ping,
            WebRequest,
            WininetCheck,
            WininetGetState
        }

        public static bool Available(Strategy strategy = Strategy.Ping)
        {
            return Factory.GetConnectionStrategy(strategy).ConnectionAvailable();
        }
    }
}
