/*
 * Serializable holder for a postal address, with five string properties and no validation.
 */
using System;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class AddressItem
	{
		public string PostalAddress1 { get; set; }
		public string PostalAddress2 { get; set; }
		public string CityOrState { get; set; }
		public string Postcode { get; set; }
		public string CountryCode { get; set; }
	}
}
