/*
 * Maps a Connection.Strategy value to an IConnectionStrategy: Ping gets a new instance on every
 * call, Custom returns whatever was last registered, and every other value throws
 * ArgumentOutOfRangeException.
 */
using System;
using WebUtil.Interfaces;

namespace WebUtil.ConnectionStrategy
{
    public static class Factory
    {
        private static IConnectionStrategy _customStrategy;

        public static IConnectionStrategy GetConnectionStrategy(Connection.Strategy strategy)
        {
            switch (strategy)
            {
                case Connection.Strategy.Custom:
                    // This is null until RegisterCustomStrategy has run, so register first.
                    return _customStrategy;

                case Connection.Strategy.Ping:
                    return new Ping();
            }

            throw new ArgumentOutOfRangeException(nameof(strategy), strategy, null);
        }

        public static void RegisterCustomStrategy(IConnectionStrategy strategy)
        {
            _customStrategy = strategy;
        }
    }
}
