// Stand-in for the connector host: the import model that an extract fills.
using System.Collections.Generic;

namespace Contracts.Data.ImportModel
{
	public enum ImportMode
	{
		UPDATE
	}

	/// <summary>
	/// A value of a source field on an entity.
	/// </summary>
	public class Attribute
	{
		public string SourceField { get; set; }
		public object Value { get; set; }
	}

	public class AttributeList : List<Attribute>
	{
		public static AttributeList Create(IEnumerable<Attribute> attributes)
		{
			var list = new AttributeList();
			list.AddRange(attributes);
			return list;
		}
	}

	public class EnumValue
	{
		public string string_value { get; set; }
	}

	public class Address
	{
		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string Suburb { get; set; }
		public string PostCode { get; set; }
		public string Country { get; set; }
	}

	/// <summary>
	/// What projects, companies and contacts share: attributes, the test-mode flag and the
	/// identity the host matches existing records by.
	/// </summary>
	public abstract class ImportEntity
	{
		private readonly List<string> _identity = new List<string>();

		public AttributeList Attributes { get; set; } = new AttributeList();
		public bool IncludedInTestMode { get; set; }

		/// <summary>
		/// The identify calls in the order they were made.
		/// </summary>
		public string Identity => string.Join("|", _identity);

		public void IdentifyByAttribute(Attribute attribute)
		{
			if (attribute != null)
			{
				_identity.Add($"{attribute.SourceField}={attribute.Value}");
			}
		}

		public void IdentifyByProperty(string property_name)
		{
			_identity.Add($"{property_name}={GetType().GetProperty(property_name)?.GetValue(this)}");
		}

		public void IdentifyByEntityID(int entity_id)
		{
			_identity.Add($"#{entity_id}");
		}
	}

	public class Project : ImportEntity
	{
		public string Name { get; set; }
	}

	public class Company : ImportEntity
	{
		public string Name { get; set; }
		public List<Contact> StaffContacts { get; set; } = new List<Contact>();
	}

	public class Contact : ImportEntity
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public ImportMode ImportMode { get; set; }
	}

	public class ModelRoot
	{
		public List<Project> Projects { get; } = new List<Project>();
		public List<Company> Companies { get; } = new List<Company>();
		public List<Contact> Contacts { get; } = new List<Contact>();
		public bool IsTestMode { get; set; }
	}
}
