/*
 * Holds one project read from JSON: ids, names, manager and billing links, dates, flags, custom
 * fields and currency. The five id properties are strings whose JSON names are set to the capital
 * "ID" spelling. Non-nullable booleans read false when the JSON omits them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class ProjectItem
	{
		[JsonProperty("ProjectID")]
		public string ProjectId { get; set; }
		[JsonProperty("AccountManagerID")]
		public string AccountManagerId { get; set; }
		[JsonProperty("DefaultBillingContactID")]
		public string DefaultBillingContactId { get; set; }
		[JsonProperty("ClientID")]
		public string ClientId { get; set; }
		[JsonProperty("ProjectManagerID")]
		public string ProjectManagerId { get; set; }

		public string OfficeName { get; set; }

		public bool SendInvoicesToFinanceEmail { get; set; }
		public bool SendInvoicesToBillingContactEmail { get; set; }

		public string ProjectNumber { get; set; }
		public string ProjectName { get; set; }

		/// <summary>
		/// Nullable, so a project without dates keeps null instead of DateTime.MinValue.
		/// </summary>
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }

		public bool IsActive { get; set; }

		public List<CustomFieldItem> CustomFields { get; set; }

		public string ProjectTypeName { get; set; }
		public string ProjectStatusName { get; set; }

		public string CurrencyCode { get; set; }

		/// <summary>
		/// These three flags line up by name with the three expense-billable source fields in
		/// ProjectWorksDescriber.
		/// </summary>
		public bool IsPendingExpenseBillable { get; set; }
		public bool IsApprovedExpenseBillable { get; set; }
		public bool IsNonReimbursableExpenseBillable { get; set; }
	}
}
