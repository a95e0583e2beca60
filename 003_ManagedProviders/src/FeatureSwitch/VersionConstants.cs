/*
 * Holds version constants; the version string becomes this assembly's version attribute.
 */
[assembly: System.Reflection.AssemblyVersion(FeatureSwitch.VersionConstants.CurrVersion)]

namespace FeatureSwitch
{
	static class VersionConstants
	{
		public const string CurrYear = "2017";
		public const string CurrVersion = "3.0.3.0";
	}
}
