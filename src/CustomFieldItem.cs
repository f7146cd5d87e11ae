/*
 * One custom field: its label, a single value or a list of multi-select values, two integer type
 * ids with pinned JSON names, and its selectable options.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class CustomFieldItem
	{
		public string Label { get; set; }
		public string Value { get; set; }

		public List<string> MultiSelectValues { get; set; }

		[JsonProperty("EntityTypeID")]
		public int EntityTypeId { get; set; }

		/// <summary>
		/// Not nullable, so a missing value deserializes as 0.
		/// </summary>
		[JsonProperty("TypeID")]
		public int TypeId { get; set; }

		public List<CustomFieldOption> Options { get; set; }
	}
}
