// Stand-in for the connector host: the settings, mappings and test-mode types that a connector
// describes itself with and is run with.
using System;
using System.Collections.Generic;

namespace Contracts.Data
{
	public enum ConnectorMappingEntityType
	{
		CONTACT,
		COMPANY,
		JOB
	}

	public enum AttributeType
	{
		STRING,
		COMMENT,
		DATE,
		DATETIME,
		INTEGER,
		DECIMAL,
		CURRENCY,
		ENUM,
		MULTIENUM,
		CONTACT,
		COMPANY,
		BOOLEAN,
		TOGGLE,
		URL,
		ADDRESS
	}

	public enum ConnectorConfigInfoType
	{
		TEXT,
		PASSWORD,
		CHECKBOX
	}

	public enum ConnectorRunType
	{
		Scheduled,
		Manual
	}

	/// <summary>
	/// One setting of a connector instance; value is what the user entered.
	/// </summary>
	public class ConnectorConfigInfo
	{
		public string name { get; set; }
		public string value { get; set; }
		public ConnectorConfigInfoType type { get; set; }
		public string description { get; set; }
	}

	/// <summary>
	/// A source field the connector offers and the attribute the host suggests for it.
	/// </summary>
	public class ConnectorDefaultMapping
	{
		public ConnectorMappingEntityType entity_type { get; set; }
		public string source_field { get; set; }
		public string attribute_name { get; set; }
		public AttributeType attribute_type { get; set; }

		public ConnectorDefaultMapping(ConnectorMappingEntityType entity_type, string source_field, string attribute_name, AttributeType attribute_type)
		{
			this.entity_type = entity_type;
			this.source_field = source_field;
			this.attribute_name = attribute_name;
			this.attribute_type = attribute_type;
		}
	}

	/// <summary>
	/// A source field that the user mapped onto an attribute of the host.
	/// </summary>
	public class ConnectorMapping
	{
		public string source_field { get; set; }
		public int? attributeid { get; set; }
	}

	/// <summary>
	/// A connector instance as the host runs it.
	/// </summary>
	public class ConnectorInfo
	{
		public List<ConnectorConfigInfo> configuration { get; set; } = new List<ConnectorConfigInfo>();
		public List<ConnectorMapping> mappings { get; set; } = new List<ConnectorMapping>();
		public List<ConnectorDefaultMapping> custom_field_default_mappings { get; set; }
		public int run_as_user_id { get; set; }
	}

	/// <summary>
	/// A custom field the connector found in the source system.
	/// </summary>
	public class ConnectorCustomField
	{
		public ConnectorMappingEntityType entity_type { get; set; }
		public string source_field { get; set; }
		public string attribute_name { get; set; }
		public List<AttributeType> attribute_types { get; set; }
		public List<string> enum_values { get; set; }

		public ConnectorCustomField(ConnectorMappingEntityType entity_type, string source_field, string attribute_name, List<AttributeType> attribute_types, List<string> enum_values)
		{
			this.entity_type = entity_type;
			this.source_field = source_field;
			this.attribute_name = attribute_name;
			this.attribute_types = attribute_types;
			this.enum_values = enum_values;
		}
	}

	public class ConnectorCustomFieldSettings
	{
		public bool IsSupported { get; set; }
	}

	/// <summary>
	/// One test-mode input; Value is what the user entered.
	/// </summary>
	public class ConnectorManualModeSetting
	{
		public string Name { get; set; }
		public ConnectorMappingEntityType Type { get; set; }
		public string SourceField { get; set; }
		public string Description { get; set; }
		public string Value { get; set; }
	}

	public class ConnectorManualModeSetup
	{
		public bool IsSupported { get; set; }
		public List<ConnectorManualModeSetting> Settings { get; set; }
		public List<ConnectorManualModeSetting> Selected { get; set; }
	}

	/// <summary>
	/// Keeps one entity type out of an extract.
	/// </summary>
	public class ConnectorMappingExclusion
	{
		public ConnectorMappingEntityType entity_type { get; set; }
	}

	public class ConnectorLicenseDetail
	{
		public Guid ConnectorLicenseId { get; set; }
		public bool RequiresLicense { get; set; }
	}
}
