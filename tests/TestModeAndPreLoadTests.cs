using System;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Newtonsoft.Json.Linq;
using Xunit;
using static ConnectorProjectWorks.ProjectWorksDescriber;
using static ConnectorProjectWorks.Tests.Harness;

namespace ConnectorProjectWorks.Tests
{
	/// <summary>
	/// The test-mode extract and the custom-field pre-load, through the API stand-in.
	/// </summary>
	public class TestModeAndPreLoadTests
	{
		/// <summary>
		/// A manual run with the describer's test-mode inputs filled in, one entry a value.
		/// </summary>
		static ModelRoot TestMode(params (string name, string value)[] values)
		{
			using var api = Serve(Account());
			var inputs = new ProjectWorksDescriber().GetTestModeSetup().Settings;
			var filled = (from v in values
				let input = inputs.Single(i => i.Name == v.name)
				select new ConnectorManualModeSetting { Name = input.Name, Type = input.Type, SourceField = input.SourceField, Value = v.value }).ToList();
			return new ProjectWorksConnectorEngine(Connector(api), new Log(), ConnectorRunType.Manual, filled).ExtractData();
		}

		[Fact]
		public void Test_mode_brings_the_named_records_and_what_they_reference()
		{
			var model = TestMode(
				(MANUAL_JOB_NUMBER, "J-002"),
				(MANUAL_STAFF_EMAIL, "ada@example.com"),
				(MANUAL_STAFF_EMAIL, "solo@third.example"),
				(MANUAL_STAFF_EMAIL, " "),
				(MANUAL_CLIENT_NAME, "acme"));

			Assert.True(model.IsTestMode);
			Assert.Equal(new[] { "Tunnel" }, model.Projects.Select(p => p.Name));
			// Acme by name (not Acme Holdings, which the name query also finds), Third Ltd for the
			// billing contact found by email, Acme Holdings as the job's client.
			Assert.Equal(new[] { "Acme", "Acme Holdings", "Third Ltd" }, model.Companies.Select(c => c.Name).OrderBy(n => n));
			// Acme's billing contact, and the job's account and project manager and billing contact.
			Assert.Equal(new[] { "ada@example.com", "bill@acme.example", "hold@holdings.example", "solo@third.example", "user2@example.com" },
				model.Contacts.Select(c => c.Email).OrderBy(e => e, StringComparer.Ordinal));
			var job = model.Projects.Single();
			Assert.Equal("Acme Holdings", ((Company)Value(job, SourceFields.PROJECT_CLIENT)).Name);
			Assert.Equal("user2@example.com", ((Contact)Value(job, SourceFields.PROJECT_PROJECT_MANAGER)).Email);
			Assert.All(model.Projects.Concat<ImportEntity>(model.Companies).Concat(model.Contacts), e => Assert.True(e.IncludedInTestMode));

			// A named client lists each of its billing contacts once: the one named by email too,
			// and the one pulled in after the client was created.
			var holdings = TestMode((MANUAL_CLIENT_NAME, "Acme Holdings"), (MANUAL_STAFF_EMAIL, "hold@holdings.example")).Companies.Single();
			Assert.Equal(new[] { "hold@holdings.example", "jo+1@example.com" }, holdings.StaffContacts.Select(c => c.Email));
		}

		[Fact]
		public void A_staff_email_with_a_plus_sign_reaches_the_server_intact()
		{
			var model = TestMode((MANUAL_STAFF_EMAIL, "jo+1@example.com"));

			Assert.Equal(new[] { "jo+1@example.com" }, model.Contacts.Select(c => c.Email));
		}

		[Fact]
		public void Pre_load_reads_every_page_and_describes_each_usable_custom_field()
		{
			var account = Account();
			var fields = (JArray)account["CustomFields"];
			for (var i = 0; i < 100; i++)
			{
				fields.Add(JObject.FromObject(new { Label = $"Note {i}", TypeID = 1, EntityTypeID = 3 }));
			}
			using var api = Serve(account);

			var custom_fields = new ProjectWorksConnectorEngine(Connector(api), new Log(), ConnectorRunType.Scheduled).ExtractPreLoadAttributes();

			// Of 105 fields, the one of an unknown type and the one of an unknown entity are left out.
			Assert.Equal(103, custom_fields.Count);
			Assert.Contains(custom_fields, f => f.source_field == "Note 99");
			var priority = custom_fields.Single(f => f.source_field == "Priority");
			Assert.Equal(ConnectorMappingEntityType.JOB, priority.entity_type);
			Assert.Equal(new[] { AttributeType.ENUM, AttributeType.MULTIENUM }, priority.attribute_types);
			Assert.Equal(new[] { "Low", "High" }, priority.enum_values);
			Assert.Equal(ConnectorMappingEntityType.CONTACT, custom_fields.Single(f => f.source_field == "Shoe Size").entity_type);
			Assert.Equal(ConnectorMappingEntityType.COMPANY, custom_fields.Single(f => f.source_field == "Tier").entity_type);
		}
	}
}
