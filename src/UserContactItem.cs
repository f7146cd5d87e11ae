/*
 * Holds one user read from JSON as a contact: names, emails, job title, active flag, three
 * nullable dates and custom fields. The UserId JSON name is set to the "UserID" spelling. The
 * dates stay null when the JSON omits them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class UserContactItem
	{
		[JsonProperty("UserID")]
		public string UserId { get; set; }

		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string AlternateEmail { get; set; }
		public string JobTitle { get; set; }
		public bool IsActive { get; set; }

		public DateTime? BirthDate { get; set; }
		public DateTime? EmployeeStartDate { get; set; }
		public DateTime? EmployeeEndDate { get; set; }

		public List<CustomFieldItem> CustomFields { get; set; }
	}
}
