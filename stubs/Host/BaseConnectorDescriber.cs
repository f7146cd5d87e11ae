// Stand-in for the connector host: the base class of what the host shows of a connector.
using System.Collections.Generic;
using System.IO;
using Contracts.Data;

namespace SynergyServerScripting.Connectors
{
	public abstract class BaseConnectorDescriber<TEngine> where TEngine : BaseConnectorEngine
	{
		public abstract string GetFriendlyName();
		public abstract byte[] GetLogoSmall(ILogger logger);
		public abstract byte[] GetLogoLarge(ILogger logger);
		public abstract IList<ConnectorConfigInfo> GetDefaultConfig();
		public abstract IList<ConnectorDefaultMapping> GetDefaultMappings();
		public abstract string GetDownloadLink();
		public abstract ConnectorCustomFieldSettings GetCustomFieldSettings();
		public abstract ConnectorManualModeSetup GetTestModeSetup();
		public abstract bool ConnectionTestSupported();

		protected byte[] GetResourceImageBytes(Stream stream)
		{
			using (stream)
			using (var bytes = new MemoryStream())
			{
				stream.CopyTo(bytes);
				return bytes.ToArray();
			}
		}
	}
}
