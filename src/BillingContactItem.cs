/*
 * Holds one billing contact read from JSON. The JsonProperty attributes set the JSON names of the
 * two id properties to the capital "ID" spelling. Every other property uses its own name. Both ids
 * are strings.
 */
using Newtonsoft.Json;
using System;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class BillingContactItem
	{
		[JsonProperty("BillingContactID")]
		public string BillingContactId { get; set; }
		[JsonProperty("ClientID")]
		public string ClientId { get; set; }
		public string ContactName { get; set; }
		public string ContactEmail { get; set; }
		public string ContactEmailCc { get; set; }
		public string ContactPhoneNumber { get; set; }
		/// <summary>
		/// This flag and the address fields below are independent values, and nothing in this class
		/// makes one depend on the other.
		/// </summary>
		public bool UseCompanyAddress { get; set; }
		public string PostalAddress1 { get; set; }
		public string PostalAddress2 { get; set; }
		public string CityOrState { get; set; }
		public string Postcode { get; set; }
		public string CountryName { get; set; }
		public string Note { get; set; }
		public bool IsActive { get; set; }
		public string CountryCode { get; set; }
	}
}
