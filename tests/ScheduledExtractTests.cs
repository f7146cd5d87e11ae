/*
 * Runs scheduled extracts against the served test account and checks several things: which jobs,
 * companies and contacts come back and how they link, the modified-since date carried between
 * runs, the days, archive, filter and job-number settings, custom fields, exclusions and a
 * rejected key. Each test starts its own stub and disposes it at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Contracts.IO;
using Newtonsoft.Json.Linq;
using SynergyServerScripting.Connectors;
using Xunit;
using static ConnectorProjectWorks.ProjectWorksDescriber;
using static ConnectorProjectWorks.Tests.Harness;

namespace ConnectorProjectWorks.Tests
{
	/// <summary>
	/// The scheduled extract, through the API stand-in.
	/// </summary>
	public class ScheduledExtractTests
	{
		/// <summary>
		/// Names are sorted so the assertions do not depend on the order of the extract.
		/// </summary>
		static IEnumerable<string> Names(ModelRoot model) => model.Projects.Select(p => p.Name).OrderBy(n => n);

		[Fact]
		public void Full_extract_reads_every_page_and_links_jobs_to_their_client_and_contacts()
		{
			using var api = Serve(Account());

			var model = Extract(Connector(api));

			Assert.Equal(new[] { "Bridge", "Road", "Tunnel" }, Names(model));
			var job = model.Projects.Single(p => p.Name == "Bridge");
			// The client attribute holds the Company object itself, not the client's id.
			var acme = Assert.IsType<Company>(Value(job, SourceFields.PROJECT_CLIENT));
			Assert.Equal("Acme", acme.Name);
			Assert.Equal("ada@example.com", ((Contact)Value(job, SourceFields.PROJECT_ACCOUNT_MANAGER)).Email);
			// User 120 comes on the second page.
			Assert.Equal("pat@example.com", ((Contact)Value(job, SourceFields.PROJECT_PROJECT_MANAGER)).Email);
			var billing = (Contact)Value(job, SourceFields.PROJECT_DEFAULT_BILLING_CONTACT);
			Assert.Equal(("Bill", "Payer"), (billing.FirstName, billing.LastName));
			Assert.Equal("ada@example.com", ((Contact)Value(acme, SourceFields.COMPANY_ACCOUNT_MANAGER)).Email);
			// Acme's staff list must hold exactly the billing contact object that the job refers
			// to.
			Assert.Equal(new[] { billing }, acme.StaffContacts);
			Assert.Equal("1 Main St", ((Address)Value(acme, SourceFields.COMPANY_ADDRESS)).Address1);

			// Only what a job reaches: not Third Ltd, its billing contact, nor staff that no job names.
			Assert.Equal(new[] { "Acme", "Acme Holdings" }, model.Companies.Select(c => c.Name).OrderBy(n => n));
			// The six contacts are Ada (manager of Bridge and Acme), Bill and Pat (Bridge), both
			// Acme Holdings billing contacts and user 2 (both managers of Tunnel). Ordinal sorting
			// keeps "jo+1" in a culture-independent place.
			Assert.Equal(new[] { "ada@example.com", "bill@acme.example", "hold@holdings.example", "jo+1@example.com", "pat@example.com", "user2@example.com" },
				model.Contacts.Select(c => c.Email).OrderBy(e => e, StringComparer.Ordinal));

			var everything = Extract(Connector(api, (Settings.IMPORT_ONLY_ASSOCIATED_ENTITIES, "0")));
			Assert.Equal(3, everything.Companies.Count);
			// With associated-only off, all 120 users plus the 4 billing contacts come back,
			// giving 124.
			Assert.Equal(124, everything.Contacts.Count);
		}

		[Fact]
		public void A_run_leaves_its_date_and_the_next_run_asks_only_for_jobs_modified_since()
		{
			using var api = Serve(Account());
			var connector = Connector(api, (Settings.GET_JOBS_CREATED_UPDATED_AFTER_LAST_UPDATED_DATE, "1"));
			var log = new JobEditedDuringFetch();
			var first = new ProjectWorksConnectorEngine(connector, log, ConnectorRunType.Scheduled);
			// The first run has no stored date, so all three jobs come back.
			Assert.Equal(3, first.ExtractData().Projects.Count);
			// A job edited once the job fetch has begun is asked for again.
			Assert.True(first.LastUpdatedDateTime <= log.Edited);

			// The copied settings play the host's part of handing the stored values to the next
			// run without sharing one dictionary.
			var next = new ProjectWorksConnectorEngine(connector, new Log(), ConnectorRunType.Scheduled)
			{
				RequiredServerSettings = new Dictionary<string, string>(first.RequiredServerSettings)
			};

			// Only Road, modified tomorrow, is at or after the stored date. Bridge (two days ago)
			// and Tunnel (thirty days ago) are older.
			Assert.Equal(new[] { "Road" }, Names(next.ExtractData()));
		}

		[Fact]
		public void A_failed_job_fetch_leaves_the_date_where_it_was()
		{
			var account = Account();
			((JArray)account["Projects"]).Add(JObject.Parse("""{ "ProjectID": "104", "ProjectName": "Pier", "StartDate": "TBC" }"""));
			using var api = Serve(account);
			var engine = new ProjectWorksConnectorEngine(Connector(api, (Settings.GET_JOBS_CREATED_UPDATED_AFTER_LAST_UPDATED_DATE, "1")), new Log(), ConnectorRunType.Scheduled);

			// The start date "TBC" is not a date; the test expects no jobs at all and an unchanged
			// DateTime.MinValue.
			Assert.Empty(engine.ExtractData().Projects);
			Assert.Equal(DateTime.MinValue, engine.LastUpdatedDateTime);
		}

		/// <summary>
		/// Notes the moment the job fetch begins, as a job edited then, and holds the fetch a second.
		/// </summary>
		class JobEditedDuringFetch : ILogger
		{
			public DateTime Edited;

			public void LogMessage(string message, LogLevel level)
			{
				if (message == "Import jobs started")
				{
					Edited = DateTime.UtcNow;
					// The one-second pause separates the start of the fetch from its end. A date
					// taken after the fetch would then be later than Edited and fail the test.
					Thread.Sleep(1000);
				}
			}

			public void LogException(string message, Exception exception) { }
		}

		[Fact]
		public void Days_setting_narrows_to_recent_jobs_and_a_rejected_value_aborts_the_extract()
		{
			using var api = Serve(Account());

			// With 7 days, Tunnel, modified thirty days ago, is left out.
			Assert.Equal(new[] { "Bridge", "Road" }, Names(Extract(Connector(api, (Settings.GET_JOBS_CREATED_IN_THE_LAST_X_DAYS, "7")))));

			// Assert.Throws needs exactly System.Exception, not a subclass; "00" is the rejected
			// value.
			var error = Assert.Throws<Exception>(() => Extract(Connector(api, (Settings.GET_JOBS_CREATED_IN_THE_LAST_X_DAYS, "00"))));
			Assert.Contains("must be set to a valid number greater than zero", error.Message);
		}

		[Fact]
		public void Exclude_archived_jobs_leaves_out_the_archived_job()
		{
			using var api = Serve(Account());

			// Tunnel is the job whose status is "Archived".
			Assert.Equal(new[] { "Bridge", "Road" }, Names(Extract(Connector(api, (Settings.EXCLUDE_ARCHIVED_JOBS, "1")))));
		}

		/// <summary>
		/// Each row gives a field, a value and the expected job names in alphabetical order. "acme"
		/// keeps only Bridge, although "Acme Holdings" contains it. "Low" matches Tunnel's option
		/// value 1. A null value keeps Road (no IsActive) and Tunnel (false).
		/// </summary>
		[Theory]
		[InlineData(SourceFields.PROJECT_IS_ACTIVE, "yes", "Bridge")]
		[InlineData(SourceFields.PROJECT_START_DATE, "2026-05-01", "Tunnel")]
		[InlineData(SourceFields.PROJECT_CLIENT, "acme", "Bridge")]
		[InlineData(SourceFields.PROJECT_PROJECT_MANAGER, "PAT@example.com", "Bridge")]
		[InlineData(SourceFields.PROJECT_OFFICE, "south", "Tunnel")]
		[InlineData("Priority", "Low", "Tunnel")]
		[InlineData(SourceFields.PROJECT_IS_ACTIVE, null, "Road", "Tunnel")]
		public void Filter_field_keeps_the_jobs_whose_value_matches(string field, string value, params string[] jobs)
		{
			using var api = Serve(Account());

			var model = Extract(Connector(api, (Settings.FILTER_FIELD_NAME, field), (Settings.FILTER_FIELD_VALUE, value)));

			Assert.Equal(jobs, Names(model));
		}

		[Fact]
		public void Match_by_job_number_puts_the_number_into_the_identity_only_when_on()
		{
			using var api = Serve(Account());

			Assert.Contains("J-001", Extract(Connector(api)).Projects.Single(p => p.Name == "Bridge").Identity);
			// Turning the setting to "0" must keep the job number out of the identity string.
			Assert.DoesNotContain("J-001", Extract(Connector(api, (Settings.MATCH_JOBS_BY_JOB_NUMBER, "0"))).Projects.Single(p => p.Name == "Bridge").Identity);
		}

		[Fact]
		public void Mapped_custom_fields_arrive_as_attributes_with_an_option_value_as_its_text()
		{
			var account = Account();
			((JArray)account["Clients"][0]["CustomFields"]).Add(JObject.Parse("""{ "Label": "Grade", "Value": "2", "TypeID": 6, "EntityTypeID": 2 }"""));
			((JArray)account["CustomFields"]).Add(JObject.Parse("""{ "Label": "Grade", "TypeID": 6, "EntityTypeID": 2, "Options": [ { "Value": 1, "Text": "Bronze" }, { "Value": 2, "Text": "Silver" } ] }"""));
			using var api = Serve(account);
			var connector = Connector(api);
			MapCustomField(connector, ConnectorMappingEntityType.CONTACT, "Shoe Size");
			MapCustomField(connector, ConnectorMappingEntityType.COMPANY, "Tier");
			MapCustomField(connector, ConnectorMappingEntityType.COMPANY, "Grade");
			MapCustomField(connector, ConnectorMappingEntityType.JOB, "Priority");

			var model = Extract(connector);

			Assert.Equal("9", Value(model.Contacts.Single(c => c.Email == "ada@example.com"), "Shoe Size"));
			Assert.Equal("Gold", Value(model.Companies.Single(c => c.Name == "Acme"), "Tier"));
			// Grade's stored value 2 must arrive as its option text "Silver", just as Priority's 2
			// arrives as "High".
			Assert.Equal("Silver", Value(model.Companies.Single(c => c.Name == "Acme"), "Grade"));
			Assert.Equal("High", Value(model.Projects.Single(p => p.Name == "Bridge"), "Priority"));
		}

		[Fact]
		public void A_mapped_company_custom_field_brings_no_unmapped_job_custom_field()
		{
			using var api = Serve(Account());
			var connector = Connector(api);
			MapCustomField(connector, ConnectorMappingEntityType.COMPANY, "Tier");
			// Offered to the host, but mapped onto no attribute.
			connector.custom_field_default_mappings.Add(new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, "Priority", "Priority", AttributeType.ENUM));

			var model = Extract(connector);

			Assert.Equal("Gold", Value(model.Companies.Single(c => c.Name == "Acme"), "Tier"));
			// Priority was offered but never mapped, so Bridge gets no Priority attribute.
			Assert.Null(Value(model.Projects.Single(p => p.Name == "Bridge"), "Priority"));
		}

		[Fact]
		public void A_mapping_exclusion_keeps_that_entity_type_out()
		{
			using var api = Serve(Account());
			var exclusions = new List<ConnectorMappingExclusion> { new ConnectorMappingExclusion { entity_type = ConnectorMappingEntityType.COMPANY } };

			// The five-argument constructor passes null test-mode settings along with the
			// exclusion list.
			var model = new ProjectWorksConnectorEngine(Connector(api), new Log(), ConnectorRunType.Scheduled, null, exclusions).ExtractData();

			Assert.Empty(model.Companies);
			Assert.Equal(3, model.Projects.Count);
			// With companies excluded, jobs still come back, but their client attribute is null.
			Assert.Null(Value(model.Projects.Single(p => p.Name == "Bridge"), SourceFields.PROJECT_CLIENT));
		}

		[Fact]
		public void A_wrong_key_logs_the_401_and_returns_an_empty_model()
		{
			using var api = Serve(Account());
			var log = new Log();

			var model = Extract(Connector(api, (Settings.APPLICATION_CONSUMER_SECRET, "wrong")), log);

			// A 401 from the stub must give an empty model and a logged message, not a thrown
			// exception.
			Assert.Empty(model.Projects);
			Assert.Empty(model.Companies);
			Assert.Empty(model.Contacts);
			Assert.Contains(log.Messages, m => m.Contains("401"));
		}
	}
}
