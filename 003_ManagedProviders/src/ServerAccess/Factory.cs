/*
 * Creates the server access object, with a new PresentEntitlementServer built on every call.
 */
namespace ManagedProviders.ServerAccess
{
	internal class Factory
	{
		public static IServerAccess CreateServerAccess()
		{
			return new PresentEntitlementServer();
		}
	}
}
