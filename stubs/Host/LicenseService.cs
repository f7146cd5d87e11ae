// Stand-in for the connector host's licence service. It holds no licence key and makes none, so
// it refuses every connector that asks.
using Contracts.Data;

namespace SynergyServerScripting.Connectors
{
	public class LicenseService
	{
		/// <summary>
		/// Always false, with the reason.
		/// </summary>
		public bool IsLicensed(ConnectorLicenseDetail detail, out string reason)
		{
			reason = $"no licence is held for connector {detail?.ConnectorLicenseId}";
			return false;
		}
	}
}
