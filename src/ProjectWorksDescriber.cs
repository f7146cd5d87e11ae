/*
 * Describes the connector to its host. It supplies a display name, two embedded logos, the default
 * settings list, the default field mappings, the manual import options and two capability flags.
 * The nested constant classes hold the strings those members use. Settings names each config
 * entry, SourceFields names the source side of each mapping, and the MANUAL_ constants name the
 * manual settings. Each member builds its result fresh on every call. Only the logo getters read
 * anything, from embedded resources, and they turn any exception into a logged null.
 */
using Contracts.Data;
using System;
using System.Collections.Generic;
using System.Reflection;
using SynergyServerScripting.Connectors;

namespace ConnectorProjectWorks
{
	/// <summary>
	/// The type argument pairs this describer with its engine class. No instance state is kept, so
	/// the members can be called in any order.
	/// </summary>
	public class ProjectWorksDescriber : BaseConnectorDescriber<ProjectWorksConnectorEngine>
	{
		/// <summary>
		/// Field kinds with explicit, non-contiguous numbers, with nothing at 2 or 9. Casting an
		/// integer outside these values still gives an enum value, but one that equals none of
		/// these names.
		/// </summary>
		public enum ProjectWorksFieldType
		{
			TEXT = 1,
			DATE = 3,
			CURRENCY = 4,
			PERCENTAGE = 5,
			ENUM = 6,
			HYPERLINK = 7,
			CHECKBOX = 8,
			MULTI_SELECT = 10
		}

		/// <summary>
		/// Each constant here is the name of exactly one entry built in GetDefaultConfig. Changing
		/// its text renames that entry, and anything looking a setting up by the old text would no
		/// longer find it.
		/// </summary>
		public static class Settings
		{
			public const string BASE_URL = "Base URL";
			/// <summary>
			/// The secret constant carries the private-key label and the key constant the
			/// public-key label. GetDefaultConfig lists the key entry before the secret, the
			/// reverse of the declaration order here.
			/// </summary>
			public const string APPLICATION_CONSUMER_SECRET = "Application Private Key";
			public const string APPLICATION_CONSUMER_KEY = "Application Public Key";

			/// <summary>
			/// These four are the import filters. In GetDefaultConfig the last-run and archived
			/// checkboxes default to "0" and the associated-entities checkbox to "1". The days
			/// entry is a TEXT field that starts empty, so any number arrives as text.
			/// </summary>
			public const string GET_JOBS_CREATED_UPDATED_AFTER_LAST_UPDATED_DATE = "Only import the jobs created/updated after the last connector run";
			public const string GET_JOBS_CREATED_IN_THE_LAST_X_DAYS = "Only import jobs created/updated in the last (X) number of days only.";
			public const string EXCLUDE_ARCHIVED_JOBS = "Exclude Archived Jobs";
			public const string IMPORT_ONLY_ASSOCIATED_ENTITIES = "Only import Companies/Contacts associated with imported jobs";

			/// <summary>
			/// Used as a pair. Per its config description, the name must equal a source field name
			/// from the mappings or a job custom field, and the value is matched against that
			/// field.
			/// </summary>
			public const string FILTER_FIELD_NAME = "Filter field name";
			public const string FILTER_FIELD_VALUE = "Filter field value";

			/// <summary>
			/// Defaults to "1" in GetDefaultConfig. Its description says to turn it off when job
			/// numbers are not unique.
			/// </summary>
			public const string MATCH_JOBS_BY_JOB_NUMBER = "Match Existing Jobs by Job Number";
		}

		/// <summary>
		/// Every constant here appears exactly once as a source field in GetMappingsList: 14
		/// contact, 12 company and 19 project, 45 in all. PROJECT_NUMBER is also the source field
		/// of the manual job-number setting.
		/// </summary>
		public static class SourceFields
		{
			/// <summary>
			/// The user-style fields (job title, alternate email, birth date, employee dates) line
			/// up by name with UserContactItem. Email CC, phone, address flag, note and country
			/// line up with BillingContactItem.
			/// </summary>
			public const string CONTACT_PROJECT_WORKS_USER_ID = "ProjectWorks User ID";
			public const string CONTACT_PROJECT_WORKS_BILLING_CONTACT_ID = "ProjectWorks Billing Contact ID";
			public const string CONTACT_IS_ACTIVE = "Contact Is Active";
			public const string CONTACT_JOB_TITLE = "Contact Job Title";
			public const string CONTACT_ALTERNATE_EMAIL = "Contact Alternate Email";
			public const string CONTACT_BIRTH_DATE = "Contact Birth Date";
			public const string CONTACT_EMPLOYEE_START_DATE = "Employee Start Date";
			public const string CONTACT_EMPLOYEE_END_DATE = "Employee End Date";
			public const string CONTACT_EMAIL_CC = "Contact Email CC";
			public const string CONTACT_PHONE_NUMBER = "Contact Phone Number";
			public const string CONTACT_USE_COMPANY_ADDRESS = "Contact Use Company Address?";
			public const string CONTACT_ADDRESS = "Contact Address";
			public const string CONTACT_NOTE = "Contact Note";
			public const string CONTACT_COUNTRY = "Contact Country";

			/// <summary>
			/// In the default mappings, COMPANY_ACCOUNT_MANAGER targets a CONTACT attribute and
			/// COMPANY_FINANCE_PAYMENT_TERM_DAYS an INTEGER one. The rest of this group are STRING,
			/// BOOLEAN or ADDRESS.
			/// </summary>
			public const string COMPANY_PROJECT_WORKS_ID = "ProjectWorks Company ID";
			public const string COMPANY_ACCOUNT_MANAGER = "Company Account Manager";
			public const string COMPANY_OFFICE = "Company Office";
			public const string COMPANY_TYPE = "Company Type";
			public const string COMPANY_FINANCE_EMAIL = "Company Finance Email";
			public const string COMPANY_FINANCE_PHONE = "Company Finance Phone Number";
			public const string COMPANY_FINANCE_NOTES = "Company Finance Notes";
			public const string COMPANY_FINANCE_PAYMENT_TERMS = "Company Finance Payment Terms";
			public const string COMPANY_FINANCE_PAYMENT_TERM_DAYS = "Company Finance Payment Term Days";
			public const string COMPANY_IS_ACTIVE = "Company Is Active";
			public const string COMPANY_ADDRESS = "Company Address";
			public const string COMPANY_TAX_NUMBER = "Company Tax Number";

			/// <summary>
			/// Most project strings share a common prefix that the default mappings drop on the
			/// target side. For example, PROJECT_NAME maps to the attribute named "Project Name".
			/// </summary>
			public const string PROJECT_PROJECT_WORKS_ID = "ProjectWorks Project ID";
			public const string PROJECT_NUMBER = "ProjectWorks Project Number";
			public const string PROJECT_NAME = "ProjectWorks Project Name";
			public const string PROJECT_STATUS = "ProjectWorks Project Status";
			public const string PROJECT_ACCOUNT_MANAGER = "ProjectWorks Project Account Manager";
			public const string PROJECT_PROJECT_MANAGER = "ProjectWorks Project Manager";
			public const string PROJECT_OFFICE = "ProjectWorks Project Office";
			public const string PROJECT_SEND_INVOICES_TO_FINANCE = "Send Invoices To Finance Email";
			public const string PROJECT_SEND_INVOICE_TO_BILLING_CONTACT = "Send Invoices To Billing Contact Email";
			public const string PROJECT_START_DATE = "Project Start Date";
			public const string PROJECT_END_DATE = "Project End Date";
			public const string PROJECT_IS_ACTIVE = "Is the Project active";
			public const string PROJECT_TYPE = "ProjectWorks Project Type";
			public const string PROJECT_CLIENT = "ProjectWorks Project Client";
			public const string PROJECT_DEFAULT_BILLING_CONTACT = "ProjectWorks Project Default Billing Contact";
			public const string PROJECT_CURRENCY_CODE = "ProjectWorks Project Currency Code";

			/// <summary>
			/// These three have source and target names spelled the same in GetMappingsList.
			/// </summary>
			public const string PROJECT_IS_PENDING_EXPENSE_BILLABLE = "Is Pending Expense Billable";
			public const string PROJECT_IS_APPROVED_EXPENSE_BILLABLE = "Is Approved Expense Billable";
			public const string PROJECT_IS_NON_REIMBURSABLE_EXPENSE_BILLABLE = "Is Non-Reimbursable Expense Billable";
		}

		/// <summary>
		/// Manifest resource names read by the logo getters. They must match the embedded resource
		/// names exactly, or the stream lookup finds nothing.
		/// </summary>
		private const string SMALL_LOGO = "ConnectorProjectworks.LogoSmall.png";
		private const string LARGE_LOGO = "ConnectorProjectworks.LogoLarge.png";

		/// <summary>
		/// Names of the three manual-mode settings built in GetTestModeSetup, one per entity type.
		/// </summary>
		public const string MANUAL_JOB_NUMBER = "Job Number";
		public const string MANUAL_STAFF_EMAIL = "Staff Email";
		public const string MANUAL_CLIENT_NAME = "Client Name";

		/// <summary>
		/// Same text as the status named in the Exclude Archived Jobs setting's description.
		/// </summary>
		public const string ARCHIVED_STATUS = "Archived";

		/// <summary>
		/// Fixed display name, with no lookup.
		/// </summary>
		public override string GetFriendlyName()
		{
			return "ProjectWorks Connector";
		}

		/// <summary>
		/// Reads the embedded small logo as bytes. Any exception is passed to the logger with the
		/// resource name as context, and null is returned instead of the exception propagating.
		/// </summary>
		public override byte[] GetLogoSmall(ILogger logger)
		{
			try
			{
				var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SMALL_LOGO);
				return GetResourceImageBytes(stream);
			}
			catch (Exception e)
			{
				logger.LogException(SMALL_LOGO, e);
				return null;
			}
		}

		/// <summary>
		/// Same pattern as GetLogoSmall, but for the large resource.
		/// </summary>
		public override byte[] GetLogoLarge(ILogger logger)
		{
			try
			{
				var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(LARGE_LOGO);
				return GetResourceImageBytes(stream);
			}
			catch (Exception e)
			{
				logger.LogException(LARGE_LOGO, e);
				return null;
			}
		}

		/// <summary>
		/// Builds the ten default settings in a new list on every call, so callers may change the
		/// returned list freely. Checkbox values are the strings "0" and "1". Only the
		/// associated-entities and match-by-job-number checkboxes start at "1". The key and secret
		/// are PASSWORD entries with empty defaults, and the other text entries also start empty
		/// except the API address.
		/// </summary>
		public override IList<ConnectorConfigInfo> GetDefaultConfig()
		{
			return new List<ConnectorConfigInfo>
			{
				new ConnectorConfigInfo
				{
					// Each entry's name comes from a Settings constant, so that constant and this
					// entry must stay in step.
					name = Settings.BASE_URL,
					value = "https://api.projectworksapp.com/api/v1.0/",
					type = ConnectorConfigInfoType.TEXT,
					description = "The URL of the ProjectWorks API."
				},
				new ConnectorConfigInfo
				{
					name = Settings.APPLICATION_CONSUMER_KEY,
					value = "",
					type = ConnectorConfigInfoType.PASSWORD,
					description = "The consumer key of the application connecting to API"
				},
				new ConnectorConfigInfo
				{
					name = Settings.APPLICATION_CONSUMER_SECRET,
					value = "",
					type = ConnectorConfigInfoType.PASSWORD,
					description = "The consumer secret of the application connecting to API"
				},
				new ConnectorConfigInfo
				{
					name = Settings.GET_JOBS_CREATED_UPDATED_AFTER_LAST_UPDATED_DATE,
					value = "0",
					type = ConnectorConfigInfoType.CHECKBOX,
					description = "Only import the jobs created/updated after the last connector run"
				},
				new ConnectorConfigInfo
				{
					name = Settings.GET_JOBS_CREATED_IN_THE_LAST_X_DAYS,
					value = "",
					type = ConnectorConfigInfoType.TEXT,
					description = "Number of days ago to set as the minimum activity date to consider for importing jobs.\r\n" +
					"Note that this filter only applies to jobs unless 'Only import Companies/Contacts associated with imported jobs' is enabled."
				},
				new ConnectorConfigInfo
				{
					name = Settings.EXCLUDE_ARCHIVED_JOBS,
					value = "0",
					type = ConnectorConfigInfoType.CHECKBOX,
					description = "Do not import jobs marked as 'Archived' in ProjectWorks."
				},
				new ConnectorConfigInfo
				{
					name = Settings.FILTER_FIELD_NAME,
					value = "",
					type = ConnectorConfigInfoType.TEXT,
					description = "Used in conjunction with the 'Filter Field Value' input to filter projects by a specific field value.\r\n" +
					"The field name entered here must exactly match the 'Source Field' name (In the left hand column of the mappings tab)\r\n" +
					"All available job field mappings, as well as any job custom fields, can be used for filtering\r\n" +
					"regardless of whether they are mapped to attributes in Synergy."
				},
				new ConnectorConfigInfo
				{
					name = Settings.FILTER_FIELD_VALUE,
					value = "",
					type = ConnectorConfigInfoType.TEXT,
					description = "Used in conjunction with the 'Filter Field Name' input to filter projects by a specific field value.\r\n" +
					"To match on Contact type attributes, use the contact email.\r\n" +
					"To match on Company type attributes, use the company name."
				},
				new ConnectorConfigInfo
				{
					name = Settings.IMPORT_ONLY_ASSOCIATED_ENTITIES,
					value = "1",
					type = ConnectorConfigInfoType.CHECKBOX,
					description = "Only import Companies/Contacts associated with one or more jobs that are selected for import.\r\n" +
					"This is mainly used when filtering jobs by date range or a specified field value to ensure only the relevant contacts and companies get imported."
				},
				new ConnectorConfigInfo
				{
					name = Settings.MATCH_JOBS_BY_JOB_NUMBER,
					value = "1",
					type = ConnectorConfigInfoType.CHECKBOX,
					description = "When enabled, the connector will attempt to match existing jobs in Synergy by the job number.\r\n" +
					"If you have non-unique job numbers then you will need to disable this setting."
				}
			};
		}

		/// <summary>
		/// Delegates to the static GetMappingsList, so the same list is also available without an
		/// instance.
		/// </summary>
		public override IList<ConnectorDefaultMapping> GetDefaultMappings()
		{
			return GetMappingsList();
		}

		/// <summary>
		/// The job's account manager and project manager go to attributes of their own.
		/// </summary>
		public static IList<ConnectorDefaultMapping> GetMappingsList()
		{
			// Returns 45 mappings in three groups: 19 job, 14 contact and 12 company. Each mapping
			// pairs a SourceFields string with a target attribute name and type. On jobs, the
			// account manager, default billing contact and project manager target CONTACT
			// attributes, and the client targets a COMPANY attribute. Target names may repeat
			// across entity types; for example, "Is Active" is used for both contact and company.
			return new List<ConnectorDefaultMapping>
			{
				// Job mappings
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_PROJECT_WORKS_ID, "ProjectWorks ID", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_NUMBER, "Project Number", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_NAME, "Project Name", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_CURRENCY_CODE, "Currency Code", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_START_DATE, "Job Start Date", AttributeType.DATE),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_END_DATE, "Job End Date", AttributeType.DATE),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_IS_ACTIVE, "Is the job active", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_IS_PENDING_EXPENSE_BILLABLE, "Is Pending Expense Billable", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_IS_APPROVED_EXPENSE_BILLABLE, "Is Approved Expense Billable", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_IS_NON_REIMBURSABLE_EXPENSE_BILLABLE, "Is Non-Reimbursable Expense Billable", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_TYPE, "Job Type", AttributeType.ENUM),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_STATUS, "Job Status", AttributeType.ENUM),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_ACCOUNT_MANAGER, "Account Manager", AttributeType.CONTACT),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_DEFAULT_BILLING_CONTACT, "Default Billing Contact", AttributeType.CONTACT),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_CLIENT, "Client", AttributeType.COMPANY),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_OFFICE, "Office", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_PROJECT_MANAGER, "Project Manager", AttributeType.CONTACT),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_SEND_INVOICES_TO_FINANCE, "Send Invoices To Finance Email", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.JOB, SourceFields.PROJECT_SEND_INVOICE_TO_BILLING_CONTACT, "Send Invoices To Billing Contact Email", AttributeType.BOOLEAN),
				
				// Contact Mappings
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_PROJECT_WORKS_USER_ID, "ProjectWorks User ID", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_PROJECT_WORKS_BILLING_CONTACT_ID, "ProjectWorks Billing Contact ID", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_JOB_TITLE, "Contact Job Title", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_ALTERNATE_EMAIL, "Contact Alternate Email", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_BIRTH_DATE, "Contact Birth Date", AttributeType.DATE),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_EMPLOYEE_START_DATE, "Employee Start Date", AttributeType.DATE),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_EMPLOYEE_END_DATE, "Employee End Date", AttributeType.DATE),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_IS_ACTIVE, "Is Active", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_EMAIL_CC, "Contact Email CC", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_PHONE_NUMBER, "Contact Phone Number", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_USE_COMPANY_ADDRESS, "Use Company Address", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_ADDRESS, "Contact Address", AttributeType.ADDRESS),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_NOTE, "Contact Note", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.CONTACT, SourceFields.CONTACT_COUNTRY, "Contact Country", AttributeType.STRING),

				// Company Mappings
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_PROJECT_WORKS_ID, "ProjectWorks Company ID", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_ACCOUNT_MANAGER, "Account Manager", AttributeType.CONTACT),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_OFFICE, "Company Office", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_TYPE, "Company Type", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_FINANCE_EMAIL, "Finance Email", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_FINANCE_PHONE, "Finance Phone", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_FINANCE_NOTES, "Finance Notes", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_FINANCE_PAYMENT_TERMS, "Finance Payment Terms", AttributeType.STRING),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_FINANCE_PAYMENT_TERM_DAYS, "Finance Payment Term Days", AttributeType.INTEGER),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_IS_ACTIVE, "Is Active", AttributeType.BOOLEAN),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_ADDRESS, "Company Address", AttributeType.ADDRESS),
				new ConnectorDefaultMapping(ConnectorMappingEntityType.COMPANY, SourceFields.COMPANY_TAX_NUMBER, "Company Tax Number", AttributeType.STRING)
			};
		}

		/// <summary>
		/// Returns a fixed string with no lookup.
		/// </summary>
		public override string GetDownloadLink()
		{
			return "http://www.connector-downloads.example/downloads/connectors#projectworks";
		}

		/// <summary>
		/// Only IsSupported is set. Every other property keeps its default.
		/// </summary>
		public override ConnectorCustomFieldSettings GetCustomFieldSettings()
		{
			return new ConnectorCustomFieldSettings
			{
				IsSupported = true
			};
		}

		/// <summary>
		/// Offers three single-item manual imports: a job by number, a staff contact by exact email
		/// and a company by exact name. Selected starts as an empty list, so nothing is chosen by
		/// default.
		/// </summary>
		public override ConnectorManualModeSetup GetTestModeSetup()
		{
			return new ConnectorManualModeSetup
			{
				IsSupported = true,
				Settings = new List<ConnectorManualModeSetting>
				{
					new ConnectorManualModeSetting
					{
						// The job setting uses the PROJECT_NUMBER constant as its source field.
						// The contact and company settings use the literal strings "Email" and
						// "Name", which are not SourceFields constants and appear in no default
						// mapping.
						Name = MANUAL_JOB_NUMBER,
						Type = ConnectorMappingEntityType.JOB,
						SourceField = SourceFields.PROJECT_NUMBER,
						Description = "Enter the job number of a single job to import from ProjectWorks"
					},
					new ConnectorManualModeSetting
					{
						Name = MANUAL_STAFF_EMAIL,
						Type = ConnectorMappingEntityType.CONTACT,
						SourceField = "Email",
						Description = "Enter the exact email address of a single staff member to import from ProjectWorks"
					},
					new ConnectorManualModeSetting
					{
						Name = MANUAL_CLIENT_NAME,
						Type = ConnectorMappingEntityType.COMPANY,
						SourceField = "Name",
						Description = "Enter the exact name of a single client company to import from ProjectWorks"
					}
				},
				Selected = new List<ConnectorManualModeSetting>()
			};
		}

		/// <summary>
		/// Returns true unconditionally; this member only declares that a connection test is
		/// supported.
		/// </summary>
		public override bool ConnectionTestSupported()
		{
			return true;
		}
	}
}
