/*
 * Ties the assembly version to the shared version constant declared below.
 */
[assembly: System.Reflection.AssemblyVersion(FeatureSwitch.VersionConstants.CurrVersion)]

namespace FeatureSwitch
{
    internal static class VersionConstants
    {
        public const string CurrYear = "2017";
        public const string CurrVersion = "3.0.3.0";
    }
}
