/*
 * Runs the engine the way a host would, against a test account served by ProjectWorksApiStub. The
 * calls go in this order: Account builds the JSON, Serve starts the stub, and Connector builds the
 * settings from the stub's BaseUrl. Map or MapCustomField can then add mappings before Extract
 * runs a scheduled extract and Value reads one attribute back. KEY and SECRET are shared by the
 * stub and the connector settings, and that shared pair is what lets requests through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Contracts.IO;
using Newtonsoft.Json.Linq;
using ProjectWorksApi;
using SynergyServerScripting.Connectors;
using static ConnectorProjectWorks.ProjectWorksDescriber;

namespace ConnectorProjectWorks.Tests
{
	/// <summary>
	/// Runs the engine as a host does, against the API stand-in serving a small account.
	/// </summary>
	static class Harness
	{
		/// <summary>
		/// The stub builds its expected Basic authorisation header from these two values, so a
		/// connector given any other secret gets a 401.
		/// </summary>
		public const string KEY = "public-key";
		public const string SECRET = "private-key";

		/// <summary>
		/// 120 staff users (more than a page), three clients, four billing contacts, three jobs and
		/// the custom field definitions.
		/// </summary>
		public static JObject Account()
		{
			// All three dates are relative to now: two days ago, thirty days ago and one day
			// ahead. They become the jobs' ModifiedDate values, which the date-based tests depend
			// on. The "o" round-trip format lets Json.NET read them back as dates, and the stub's
			// modified-since filter needs date values.
			var recent = DateTime.UtcNow.AddDays(-2).ToString("o");
			var old = DateTime.UtcNow.AddDays(-30).ToString("o");
			var future = DateTime.UtcNow.AddDays(1).ToString("o");
			// The $$ raw string keeps single braces as literal JSON, while {{recent}} and the
			// other double-braced names are interpolated.
			var account = JObject.Parse($$"""
			{
				"Users": [
					{ "UserID": "1", "FirstName": "Ada", "LastName": "Lovelace", "Email": "ada@example.com",
					  "CustomFields": [ { "Label": "Shoe Size", "Value": "9", "TypeID": 1, "EntityTypeID": 1 } ] }
				],
				"Clients": [
					{ "ClientID": "1", "ClientName": "Acme", "AccountManagerID": "1", "Address": { "PostalAddress1": "1 Main St" },
					  "CustomFields": [ { "Label": "Tier", "Value": "Gold", "TypeID": 1, "EntityTypeID": 2 } ] },
					{ "ClientID": "2", "ClientName": "Acme Holdings" },
					{ "ClientID": "3", "ClientName": "Third Ltd" }
				],
				"BillingContacts": [
					{ "BillingContactID": "1", "ClientID": "1", "ContactName": "Bill Payer", "ContactEmail": "bill@acme.example" },
					{ "BillingContactID": "2", "ClientID": "2", "ContactName": "Hold Er", "ContactEmail": "hold@holdings.example" },
					{ "BillingContactID": "3", "ClientID": "2", "ContactName": "Jo Plus", "ContactEmail": "jo+1@example.com" },
					{ "BillingContactID": "4", "ClientID": "3", "ContactName": "Solo Payer", "ContactEmail": "solo@third.example" }
				],
				"Projects": [
					{ "ProjectID": "101", "ProjectNumber": "J-001", "ProjectName": "Bridge", "ClientID": "1", "AccountManagerID": "1",
					  "ProjectManagerID": "120", "DefaultBillingContactID": "1", "IsActive": true, "StartDate": "2026-03-01T00:00:00",
					  "ProjectStatusName": "Active", "OfficeName": "North", "ModifiedDate": "{{recent}}",
					  "CustomFields": [ { "Label": "Priority", "Value": "2", "TypeID": 6, "EntityTypeID": 3 } ] },
					{ "ProjectID": "102", "ProjectNumber": "J-002", "ProjectName": "Tunnel", "ClientID": "2", "AccountManagerID": "2",
					  "ProjectManagerID": "2", "DefaultBillingContactID": "2", "IsActive": false, "StartDate": "2026-05-01T00:00:00",
					  "ProjectStatusName": "Archived", "OfficeName": "South", "ModifiedDate": "{{old}}",
					  "CustomFields": [ { "Label": "Priority", "Value": "1", "TypeID": 6, "EntityTypeID": 3 } ] },
					{ "ProjectID": "103", "ProjectNumber": "J-003", "ProjectName": "Road", "ModifiedDate": "{{future}}" }
				],
				"CustomFields": [
					{ "Label": "Priority", "TypeID": 6, "EntityTypeID": 3, "Options": [ { "Value": 1, "Text": "Low" }, { "Value": 2, "Text": "High" } ] },
					{ "Label": "Shoe Size", "TypeID": 1, "EntityTypeID": 1 },
					{ "Label": "Tier", "TypeID": 1, "EntityTypeID": 2 },
					{ "Label": "Odd Type", "TypeID": 99, "EntityTypeID": 3 },
					{ "Label": "Odd Entity", "TypeID": 1, "EntityTypeID": 7 }
				]
			}
			""");
			var users = (JArray)account["Users"];
			// Adds users 2 to 119 after Ada, and then user 120, for 120 users in all. That is more
			// than the stub's default page of 100, so user 120, the manager of Bridge, only
			// appears on a second page.
			for (var i = 2; i < 120; i++)
			{
				users.Add(JObject.FromObject(new { UserID = $"{i}", FirstName = $"User{i}", LastName = "Staff", Email = $"user{i}@example.com" }));
			}
			users.Add(JObject.FromObject(new { UserID = "120", FirstName = "Pat", LastName = "Manager", Email = "pat@example.com" }));
			return account;
		}

		/// <summary>
		/// The stub re-parses this text and listens on a free loopback port; callers dispose it to
		/// stop the listener.
		/// </summary>
		public static ProjectWorksApiStub Serve(JObject account) => new ProjectWorksApiStub(account.ToString(), KEY, SECRET);

		/// <summary>
		/// The describer's default settings pointed at the stand-in, with the given ones changed,
		/// and every default mapping mapped onto an attribute.
		/// </summary>
		public static ConnectorInfo Connector(ProjectWorksApiStub api, params (string name, string value)[] changes)
		{
			var describer = new ProjectWorksDescriber();
			// The base URL, key and secret come first, so a change with the same name replaces
			// them.
			var values = new Dictionary<string, string>
			{
				[Settings.BASE_URL] = api.BaseUrl,
				[Settings.APPLICATION_CONSUMER_KEY] = KEY,
				[Settings.APPLICATION_CONSUMER_SECRET] = SECRET,
			};
			foreach (var (name, value) in changes)
			{
				values[name] = value;
			}
			var configuration = describer.GetDefaultConfig().ToList();
			// Only names found in the describer's default configuration are applied, so a change
			// naming some other setting is silently dropped.
			foreach (var item in configuration.Where(c => values.ContainsKey(c.name)))
			{
				item.value = values[item.name];
			}
			var connector = new ConnectorInfo { configuration = configuration, run_as_user_id = 1 };
			foreach (var mapping in describer.GetDefaultMappings())
			{
				Map(connector, mapping.source_field);
			}
			return connector;
		}

		public static void Map(ConnectorInfo connector, string source_field)
		{
			// Each new mapping gets the next attribute id (1, 2, 3 and so on), so every id is
			// non-null and distinct. Mapping the same field twice adds a second entry.
			connector.mappings.Add(new ConnectorMapping { source_field = source_field, attributeid = connector.mappings.Count + 1 });
		}

		/// <summary>
		/// Offers the custom field to the host and maps it onto an attribute.
		/// </summary>
		public static void MapCustomField(ConnectorInfo connector, ConnectorMappingEntityType entity_type, string label)
		{
			// ConnectorInfo leaves this list null, so it is created on first use.
			connector.custom_field_default_mappings ??= new List<ConnectorDefaultMapping>();
			// The label serves as both source field and attribute name, and the type is always
			// STRING.
			connector.custom_field_default_mappings.Add(new ConnectorDefaultMapping(entity_type, label, label, AttributeType.STRING));
			Map(connector, label);
		}

		public static ModelRoot Extract(ConnectorInfo connector, Log log = null)
		{
			// This uses the three-argument engine constructor, so no test-mode settings or mapping
			// exclusions are passed.
			return new ProjectWorksConnectorEngine(connector, log ?? new Log(), ConnectorRunType.Scheduled).ExtractData();
		}

		public static object Value(ImportEntity entity, string source_field)
		{
			// Returns the first attribute with that source field, or null when the entity has
			// none.
			return entity.Attributes.FirstOrDefault(a => a.SourceField == source_field)?.Value;
		}

		/// <summary>
		/// Keeps every message in order and ignores the level; an exception is stored with its full
		/// ToString text.
		/// </summary>
		public class Log : ILogger
		{
			public readonly List<string> Messages = new List<string>();

			public void LogMessage(string message, LogLevel level) => Messages.Add(message);
			public void LogException(string message, Exception exception) => Messages.Add($"{message}: {exception}");
		}
	}
}
