/*
 * Stand-in for the CRM data provider that the telephony check tool links against: only what the
 * tool calls. It opens no connection and grants nothing; it names the tool's registry key.
 */
namespace CrmDataProvider.Titan.Settings
{
	public enum eProduct { TAPI2CallOut }
	public enum eProductType { Addon }
}

namespace CrmDataProvider.DPController
{
	public static class DPRegistryController
	{
		/// <summary>The key under HKEY_CURRENT_USER that holds the application's settings.</summary>
		public static string ApplicationRegistryRoot { get { return @"Software\ALVORIA\TAPI2CallOut"; } }
	}
}

namespace CrmDataProvider
{
	public class ManagedConnection
	{
		/// <summary>Hands out a connection object for the product; nothing is opened.</summary>
		public static ManagedConnection GetManagedConnection(Titan.Settings.eProduct product, Titan.Settings.eProductType productType)
		{
			return new ManagedConnection();
		}
	}
}
