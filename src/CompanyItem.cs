/*
 * Holds one client company read from JSON, including nested custom fields and an address object.
 * The two id properties have their JSON names set to the capital "ID" spelling.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class CompanyItem
	{
		[JsonProperty("ClientID")]
		public string ClientId { get; set; }
		[JsonProperty("AccountManagerID")]
		public string AccountManagerId { get; set; }
		public string ClientName { get; set; }
		public string OfficeName { get; set; }
		public string ClientTypeName { get; set; }
		public string FinanceEmail { get; set; }
		public string FinancePhone { get; set; }
		public string FinanceNotes { get; set; }
		public string FinancePaymentTermTypeName { get; set; }
		/// <summary>
		/// Nullable, so it stays null when the JSON omits the value rather than becoming 0.
		/// </summary>
		public int? FinancePaymentTermDays { get; set; }
		public bool IsActive { get; set; }

		/// <summary>
		/// Holds billing contacts as integers, while BillingContactItem exposes its id as a string,
		/// so matching the two needs a conversion.
		/// </summary>
		public List<int> BillingContacts { get; set; }
		public List<CustomFieldItem> CustomFields { get; set; }

		public AddressItem Address { get; set; }

		public string CompanyTaxNumber { get; set; }
	}
}
