// Stand-in for the connector host: the base class that a connector's engine derives from, and the
// two calls that the host makes on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Attribute = Contracts.Data.ImportModel.Attribute;

namespace SynergyServerScripting.Connectors
{
	public abstract class BaseConnectorEngine
	{
		protected readonly ConnectorInfo _connector_instance;
		protected readonly ILogger _logger;
		protected readonly ConnectorRunType _connector_run_type;
		protected readonly List<ConnectorManualModeSetting> _manual_mode_settings;
		private readonly List<ConnectorMappingExclusion> _mapping_exclusions;

		protected BaseConnectorEngine(ConnectorInfo connector_instance, ILogger logger, ConnectorRunType connector_run_type, List<ConnectorManualModeSetting> manual_mode_settings, List<ConnectorMappingExclusion> mapping_exclusions)
		{
			_connector_instance = connector_instance;
			_logger = logger;
			_connector_run_type = connector_run_type;
			_manual_mode_settings = manual_mode_settings;
			_mapping_exclusions = mapping_exclusions;
		}

		protected abstract int EngineRevision { get; }

		/// <summary>
		/// Values the host keeps between runs and hands back to the next one.
		/// </summary>
		public abstract Dictionary<string, string> RequiredServerSettings { get; set; }

		public abstract ModelRoot MyExtractData();
		protected abstract List<ConnectorCustomField> MyExtractPreLoadAttributes();
		protected abstract void ApplyTestModeFiltering(ModelRoot data);
		public abstract ConnectorLicenseDetail GetLicenseDetail();

		public ModelRoot ExtractData()
		{
			var data = MyExtractData();
			ApplyTestModeFiltering(data);
			return data;
		}

		public List<ConnectorCustomField> ExtractPreLoadAttributes()
		{
			return MyExtractPreLoadAttributes();
		}

		protected Attribute CreateAttrib(string source_field, object value)
		{
			return new Attribute { SourceField = source_field, Value = value };
		}

		/// <summary>
		/// The entity's attribute for the source field, or null when no mapping gives that field an
		/// attribute.
		/// </summary>
		protected Attribute ResolveMappedAttrib(ImportEntity entity, string source_field)
		{
			if (_connector_instance.mappings?.Any(m => m.source_field == source_field && m.attributeid != null) != true)
			{
				return null;
			}
			return entity.Attributes?.FirstOrDefault(a => a.SourceField == source_field);
		}

		protected bool EntityIsExcluded(ConnectorMappingEntityType entity_type)
		{
			return _mapping_exclusions?.Any(e => e.entity_type == entity_type) == true;
		}

		protected void MarkFilterEntityIncluded<T>(IEnumerable<T> entities, Func<T, bool> match) where T : ImportEntity
		{
			foreach (var entity in entities.Where(match))
			{
				entity.IncludedInTestMode = true;
			}
		}
	}
}
