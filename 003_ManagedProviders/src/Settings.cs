/*
 * Looks up one appSettings entry by name in the configuration file belonging to this assembly's
 * own location.
 */
using System.Configuration;
using System.Reflection;

namespace ManagedProviders
{
    internal static class Settings
    {
        private static KeyValueConfigurationElement GetSetting(string name)
        {
            Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            return config.AppSettings.Settings[name];
        }
    }
}
