/*
 * Pulls contacts, companies and jobs from a remote REST API, one page at a time, and turns them
 * into a ModelRoot for the connector base class. MyExtractData first reads the filter values, the
 * access settings and the custom-field option maps. It then runs either a full import or a manual
 * import driven by test-mode filter values. The full import goes contacts, then companies, then
 * jobs, because later entities link to earlier ones through the shared keyed dictionaries. Jobs
 * record which companies and contacts they reference, so a setting can limit the output to those.
 * A job-failure flag and a stored last-updated setting decide the start time of the next
 * incremental run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Contracts;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Contracts.IO;
using Newtonsoft.Json;
using SynergyServerScripting.Connectors;
using Attribute = Contracts.Data.ImportModel.Attribute;
using DateTime = System.DateTime;
using ProjectWorksFieldType = ConnectorProjectWorks.ProjectWorksDescriber.ProjectWorksFieldType;

namespace ConnectorProjectWorks
{
    /// <summary>
    /// Overrides the base hooks for data extraction, pre-load custom attributes, license detail and
    /// test-mode filtering. All fetched data stays in instance dictionaries until one of the
    /// Perform methods copies it into ImportModel.
    /// </summary>
    public class ProjectWorksConnectorEngine : BaseConnectorEngine
    {
        /// <summary>
        /// Created once in the constructor and only appended to, so a second MyExtractData call on
        /// the same instance adds to the same lists.
        /// </summary>
        protected readonly ModelRoot ImportModel;
        /// <summary>
        /// Rebuilt by every LoadAccessSettings call and identified by the run-as user id.
        /// ApplyTestModeFiltering sets a flag on it, so LoadAccessSettings must have run before
        /// that hook.
        /// </summary>
        private Contact _admin_user;

        /// <summary>
        /// Keyed by the job's ProjectId. The Perform methods read it to fill ImportModel.Projects.
        /// </summary>
        private readonly Dictionary<string, Project> _projects = new Dictionary<string, Project>();
        /// <summary>
        /// Keyed by ClientId. CreateCompany fills it, and job linking and COMPANY filter matching
        /// read it.
        /// </summary>
        private readonly Dictionary<string, Company> _companies = new Dictionary<string, Company>();
        /// <summary>
        /// The bool is true for user contacts keyed by UserId and false for billing contacts keyed
        /// by BillingContactId. A user and a billing contact that share an id string therefore
        /// never collide.
        /// </summary>
        private readonly Dictionary<(string, bool), Contact> _contacts = new Dictionary<(string, bool), Contact>();
        /// <summary>
        /// Maps a ClientId to the billing contacts that name it, as pairs of (billing contact id,
        /// contact). Entries are made even when the company has not been loaded yet. CreateCompany
        /// uses the list to seed StaffContacts, and the manual import uses its keys to find
        /// companies it still has to fetch.
        /// </summary>
        private readonly Dictionary<string, List<(string, Contact)>> _company_staff = new Dictionary<string, List<(string, Contact)>>();

        /// <summary>
        /// Test-mode filter values. MyExtractData replaces all three sets at its start, and only
        /// PerformManualImport reads them.
        /// </summary>
        private HashSet<string> _company_name_filters = new HashSet<string>();
        private HashSet<string> _contact_email_filters = new HashSet<string>();
        private HashSet<string> _project_number_filters = new HashSet<string>();

        // These dictionaries keep track of companies/contacts linked to imported jobs
        private readonly Dictionary<string, Company> _associated_companies = new Dictionary<string, Company>();
        /// <summary>
        /// Uses the same (id, is user) key as _contacts, so PerformFullImport can copy its values
        /// straight into the model.
        /// </summary>
        private readonly Dictionary<(string, bool), Contact> _associated_contacts = new Dictionary<(string, bool), Contact>();

        /// <summary>
        /// Maps a custom field label, compared without case, to a map of option value to display
        /// text. The inner maps use the default comparer, so option values must match case exactly.
        /// LoadCustomSettingsValues fills it before any entity is built.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _custom_field_enum_values =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The constructor seeds the last-updated key. LastUpdatedDateTime indexes that key
        /// directly, so a dictionary set through RequiredServerSettings must contain it or the
        /// getter throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> _server_settings = new Dictionary<string, string>();
        /// <summary>
        /// Set only by the catch in ImportProjects. MyExtractData reads it to decide whether the
        /// stored timestamp moves forward.
        /// </summary>
        private bool _job_import_failed;

        /// <summary>
        /// Creates the empty output model and seeds the last-updated setting with an empty string.
        /// The LastUpdatedDateTime getter reads that as "never run".
        /// </summary>
        public ProjectWorksConnectorEngine(ConnectorInfo connector_instance, ILogger logger, ConnectorRunType connector_run_type, List<ConnectorManualModeSetting> manual_mode_settings = null, List<ConnectorMappingExclusion> mapping_exclusions = null) : base(connector_instance, logger, connector_run_type, manual_mode_settings, mapping_exclusions)
        {
            ImportModel = new ModelRoot();
            _server_settings.Add("ProjectWorksLastUpdatedDate", "");
        }

        /// <summary>
        /// Convenience overload with no manual-mode settings and no mapping exclusions.
        /// </summary>
        public ProjectWorksConnectorEngine(ConnectorInfo connector_instance, ILogger logger, ConnectorRunType connector_run_type) : this(connector_instance, logger, connector_run_type, null, null)
        {
        }

        protected override int EngineRevision => 9;

        /// <summary>
        /// Hands out the live dictionary itself. A write through LastUpdatedDateTime is seen by
        /// whoever holds it, and a set swaps in a new dictionary for later reads.
        /// </summary>
        public override Dictionary<string, string> RequiredServerSettings { get => _server_settings; set => _server_settings = value; }

        /// <summary>
        /// Stored as a string in the server settings. A blank or unparseable value reads as
        /// DateTime.MinValue, and GetModifiedSinceFilter treats that as "no lower bound".
        /// </summary>
        public DateTime LastUpdatedDateTime
        {
            get
            {
                var last_updated_date_time = DateTime.MinValue;
                var date_value = _server_settings["ProjectWorksLastUpdatedDate"];
                if (!string.IsNullOrWhiteSpace(date_value))
                {
                    // On failure TryParse sets the out value to default(DateTime), which equals
                    // MinValue, so a bad stored value behaves like no value.
                    DateTime.TryParse(date_value, out last_updated_date_time);
                }
                return last_updated_date_time;
            }
            // "G" writes seconds but no fractional part or Kind, in the current culture. The
            // getter parses in that same culture, and a value with milliseconds comes back
            // truncated to the second.
            set => _server_settings["ProjectWorksLastUpdatedDate"] = value.ToString("G");
        }

        /// <summary>
        /// Order matters here. Filters are read first. Access settings give the auth header and URL
        /// and build the admin user. The enum option maps are loaded before any entity is created,
        /// because CreateAttributeForCustomField and filter matching read them.
        /// </summary>
        public override ModelRoot MyExtractData()
        {
            _company_name_filters = GetTestModeSettingValues("Client Name");
            _contact_email_filters = GetTestModeSettingValues("Staff Email");
            _project_number_filters = GetTestModeSettingValues("Job Number");

            // The out values come back null when the configuration lacks them, and they are passed
            // as they are to every later request.
            LoadAccessSettings(out var auth, out var api_url);
            LoadCustomSettingsValues(auth, api_url);

            // Scheduled and other non-manual runs take the full path and may advance the
            // timestamp. Manual runs never touch it.
            if (_connector_run_type != ConnectorRunType.Manual)
            {
                // The timestamp is taken before any page is fetched, so a job modified during the
                // fetch is asked for again on the next incremental run. A failed job import keeps
                // the previous date, so the jobs it dropped are asked for again.
                var run_started = DateTime.UtcNow;
                PerformFullImport(auth, api_url);
                if (!_job_import_failed)
                {
                    LastUpdatedDateTime = run_started;
                }
            }
            else
            {
                // A manual run imports only what the test-mode filters name, plus the entities
                // those records reference.
                PerformManualImport(auth, api_url);
            }

            return ImportModel;
        }

        /// <summary>
        /// Contacts come first because CreateCompany looks up account managers in _contacts.
        /// Companies come before jobs because job linking and COMPANY filter matching look them up
        /// in _companies. Every loaded job goes into the model. Companies and contacts go in either
        /// all loaded or only those a job referenced.
        /// </summary>
        public void PerformFullImport(string auth, string api_url)
        {
            ImportContacts(auth, api_url);
            ImportCompanies(auth, api_url);
            ImportProjects(auth, api_url);

            foreach (var project in _projects.Values)
            {
                ImportModel.Projects.Add(project);
            }

            // The option is on only when the item exists and its value is exactly "1". A missing
            // item or any other value imports everything loaded.
            var config_item_only_associated = _connector_instance.configuration.FirstOrDefault(c => c.name == "Only import Companies/Contacts associated with imported jobs");
            var only_associated_entities = config_item_only_associated?.value == "1";
            if (!only_associated_entities)
            {
                foreach (var company in _companies.Values)
                {
                    ImportModel.Companies.Add(company);
                }

                foreach (var contact in _contacts.Values)
                {
                    ImportModel.Contacts.Add(contact);
                }
            }
            else
            {
                // Associated entities are each job's client, account manager, project manager and
                // default billing contact, plus the billing contacts listed under that client in
                // _company_staff.
                foreach (var company in _associated_companies.Values)
                {
                    ImportModel.Companies.Add(company);
                }

                foreach (var contact in _associated_contacts.Values)
                {
                    ImportModel.Contacts.Add(contact);
                }
            }
        }

        /// <summary>
        /// Each filter value becomes its own filtered API request. Steps run in this order:
        /// contacts by email, companies by name, companies owning billing contacts already loaded,
        /// billing contacts of the named companies, then jobs by number. The job step can fetch
        /// missing references. Everything loaded is then added, with no associated-only narrowing.
        /// </summary>
        public void PerformManualImport(string auth, string api_url)
        {
            if (_contact_email_filters.Any())
            {
                _logger.LogMessage("Import contacts started", LogLevel.INFO);
                foreach (var email in _contact_email_filters)
                {
                    // The same email filter is sent to both the users endpoint and the billing
                    // contacts endpoint by ImportContacts. The values are already trimmed by
                    // GetTestModeSettingValues.
                    ImportContacts(auth, api_url, "query.email", email?.Trim());
                }
                _logger.LogMessage("Import contacts finished", LogLevel.INFO);
            }

            if (_company_name_filters.Any())
            {
                _logger.LogMessage("Import companies started", LogLevel.INFO);
                foreach (var name in _company_name_filters)
                {
                    // ImportCompanies also drops any returned client whose name is not an exact
                    // case-insensitive match for this value.
                    ImportCompanies(auth, api_url, "query.name", name?.Trim());
                }
                _logger.LogMessage("Import companies finished", LogLevel.INFO);
            }

            // Example: an email filter loads a billing contact whose ClientId is "C7", and no name
            // filter matched C7. C7 is then fetched here by client id, so the contact's company is
            // part of the test import.
            var missing_companies = _company_staff.Keys.Where(k => !_companies.ContainsKey(k)).ToHashSet();
            if (missing_companies.Any())
            {
                _logger.LogMessage("Import associated companies started", LogLevel.INFO);
                foreach (var missing in missing_companies)
                {
                    ImportCompanies(auth, api_url, "query.clientID", missing);
                }
                _logger.LogMessage("Import associated companies finished", LogLevel.INFO);
            }

            // Only companies whose names equal a name filter qualify, ignoring case. Companies
            // pulled in by client id above are skipped unless their name also matches a filter.
            var named_companies = _companies.Where(c => _company_name_filters.Any(f => f.Equals(c.Value.Name, StringComparison.OrdinalIgnoreCase))).ToHashSet();
            // ImportBillingContacts also returns early when the billing contact id source field is
            // unmapped.
            if (named_companies.Any() && !EntityIsExcluded(ConnectorMappingEntityType.CONTACT))
            {
                _logger.LogMessage("Import associated contacts started", LogLevel.INFO);
                foreach (var company in named_companies)
                {
                    // The key is the ClientId, so this loads every billing contact of that client
                    // and adds it to the company's StaffContacts.
                    ImportBillingContacts(auth, api_url, "query.clientID", company.Key);
                }
                _logger.LogMessage("Import associated contacts finished", LogLevel.INFO);
            }

            if (_project_number_filters.Any())
            {
                _logger.LogMessage("Import projects started", LogLevel.INFO);
                foreach (var project_number in _project_number_filters)
                {
                    // ImportProjects keeps only jobs whose number matches exactly, ignoring case,
                    // and fetches their missing contacts and client when those fields are mapped.
                    ImportProjects(auth, api_url, "query.projectNumber", project_number?.Trim());
                }
                _logger.LogMessage("Import projects finished", LogLevel.INFO);
            }

            // Contacts go in before companies and jobs, unlike the full import. Each dictionary is
            // copied whole, so filtered and referenced entities end up together.
            foreach (var contact in _contacts)
            {
                ImportModel.Contacts.Add(contact.Value);
            }

            foreach (var company in _companies)
            {
                ImportModel.Companies.Add(company.Value);
            }

            foreach (var project in _projects)
            {
                ImportModel.Projects.Add(project.Value);
            }
        }

        /// <summary>
        /// Reads every custom field definition and describes each as a ConnectorCustomField with
        /// its entity, label and allowed attribute types. A failure on one item logs an error and
        /// skips that item. Any other failure is logged at DEBUG and rethrown to the caller.
        /// </summary>
        protected override List<ConnectorCustomField> MyExtractPreLoadAttributes()
        {
            try
            {
                LoadAccessSettings(out var auth, out var api_url);
                var page_number = 1;
                var custom_fields = new List<ConnectorCustomField>();
                var api_url_custom_fields = api_url + "/CustomFields";

                _logger.LogMessage("Extract pre load attributes started", LogLevel.DEBUG);

                // Paging starts at 1. The loop stops when GetPagedData reports no next page or
                // returns an empty page.
                while (page_number > 0)
                {
                    var page = HttpHelper.GetPagedData<CustomFieldItem>(api_url_custom_fields, auth, page_number, out var next_page_number);
                    if (!page.Any())
                    {
                        break;
                    }

                    foreach (var item in page)
                    {
                        var attrib_name = "";
                        try
                        {
                            attrib_name = item.Label;
                            if (!string.IsNullOrWhiteSpace(attrib_name))
                            {
                                // The type id picks the attribute types the field may map to. Only
                                // type id 6 also carries its option texts as enum values.
                                var attrib_types = new List<AttributeType>();
                                List<string> attrib_enums_values = null;
                                switch (item.TypeId)
                                {
                                    case 1:
                                    case 2:
                                        attrib_types.AddRange(new[] { AttributeType.STRING, AttributeType.COMMENT });
                                        break;
                                    case 3:
                                        attrib_types.AddRange(new[] { AttributeType.DATETIME, AttributeType.DATE });
                                        break;
                                    case 4:
                                        attrib_types.Add(AttributeType.INTEGER);
                                        break;
                                    case 5:
                                        attrib_types.AddRange(new[] { AttributeType.DECIMAL, AttributeType.CURRENCY });
                                        break;
                                    case 6:
                                        attrib_types.AddRange(new[] { AttributeType.ENUM, AttributeType.MULTIENUM });
                                        // A null Options list leaves the enum values null rather
                                        // than empty.
                                        attrib_enums_values = item.Options?.Select(x => x.Text).ToList();
                                        break;
                                    case 7:
                                        attrib_types.Add(AttributeType.CONTACT);
                                        break;
                                    case 8:
                                        attrib_types.AddRange(new[] { AttributeType.BOOLEAN, AttributeType.TOGGLE });
                                        break;
                                    case 9:
                                        attrib_types.AddRange(new[] { AttributeType.URL, AttributeType.COMMENT });
                                        break;
                                    case 10:
                                        attrib_types.AddRange(new[] { AttributeType.STRING, AttributeType.ENUM, AttributeType.MULTIENUM });
                                        break;
                                }

                                // A type id outside the handled cases gives no types, so the field
                                // is left out entirely.
                                if (!attrib_types.Any())
                                {
                                    continue;
                                }

                                // Entity type ids 1, 2 and 3 map to contact, company and job. Any
                                // other id is dropped even when its types were recognised.
                                switch (item.EntityTypeId)
                                {
                                    case 1:
                                        custom_fields.Add(new ConnectorCustomField(ConnectorMappingEntityType.CONTACT, attrib_name, attrib_name, attrib_types, attrib_enums_values));
                                        break;
                                    case 2:
                                        custom_fields.Add(new ConnectorCustomField(ConnectorMappingEntityType.COMPANY, attrib_name, attrib_name, attrib_types, attrib_enums_values));
                                        break;
                                    case 3: // JOB
                                        custom_fields.Add(new ConnectorCustomField(ConnectorMappingEntityType.JOB, attrib_name, attrib_name, attrib_types, attrib_enums_values));
                                        break;
                                }
                            }
                        }
                        catch (Exception inner_ex)
                        {
                            _logger.LogMessage("Error importing Custom Field Attribute (" + attrib_name + "): " + inner_ex.Message + ". Skipping Attribute", LogLevel.ERROR);
                        }
                    }

                    // A next page number of zero or less ends the while loop.
                    page_number = next_page_number;
                }

                return custom_fields;
            }
            catch (Exception ex)
            {
                _logger.LogMessage($"Error in pre loading custom attributes: {ex}", LogLevel.DEBUG);
                throw;
            }
        }

        /// <summary>
        /// Builds _custom_field_enum_values from the full custom field list. It returns early when
        /// no job filter field is named and no custom field mappings exist, because the maps are
        /// only read for custom field values and filter matching.
        /// </summary>
        private void LoadCustomSettingsValues(string auth, string api_url)
        {
            // A null mapping list and an empty one both count as "nothing mapped" in the check
            // below.
            var mapped_custom_fields = _connector_instance.custom_field_default_mappings?.Select(x => x.source_field)?.ToList();
            var job_filter_field_name = _connector_instance.configuration.FirstOrDefault(c => c.name == "Filter field name")?.value;
            if (string.IsNullOrWhiteSpace(job_filter_field_name) && (mapped_custom_fields == null || !mapped_custom_fields.Any()))
            {
                return;
            }

            try
            {
                var page_number = 1;
                // The custom fields of every entity type are loaded, the same path the pre-load
                // reads, so contact and company dropdown fields get their option maps too.
                var api_url_custom_fields = api_url + "/CustomFields";

                _logger.LogMessage("Extract pre load attributes started", LogLevel.DEBUG);

                while (page_number > 0)
                {
                    var page = HttpHelper.GetPagedData<CustomFieldItem>(api_url_custom_fields, auth, page_number, out var next_page_number);
                    if (!page.Any())
                    {
                        break;
                    }

                    foreach (var item in page)
                    {
                        // Options take priority and are keyed by the string form of each option's
                        // Value. MultiSelectValues map each entry to itself. Duplicate keys make
                        // ToDictionary throw, and the catch below logs and rethrows, which stops
                        // the whole extraction.
                        if (item.Options != null && item.Options.Any())
                        {
                            var enum_vals = item.Options.ToDictionary(x => x.Value.ToString(), x => x.Text);
                            _custom_field_enum_values.TryAdd(item.Label, enum_vals, false, null);
                        }
                        else if (item.MultiSelectValues != null && item.MultiSelectValues.Any())
                        {
                            var enum_vals = item.MultiSelectValues.ToDictionary(x => x, x => x);
                            _custom_field_enum_values.TryAdd(item.Label, enum_vals, false, null);
                        }
                    }

                    page_number = next_page_number;
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage($"Error in loading custom attributes values: {ex}", LogLevel.DEBUG);
                throw;
            }
        }

        /// <summary>
        /// Reads the public key, private key and base URL from the configuration by exact item
        /// name. Null items fall through the switch, and when a name repeats the last one read
        /// wins.
        /// </summary>
        public void LoadAccessSettings(out string auth, out string api_url)
        {
            api_url = null;
            auth = null;

            _logger.LogMessage("Load Access settings started", LogLevel.DEBUG);

            // The admin contact is updated but not created, and is identified only by the run-as
            // user's entity id.
            _admin_user = new Contact { ImportMode = ImportMode.UPDATE };
            _admin_user.IdentifyByEntityID(_connector_instance.run_as_user_id);

            string public_key = null;
            string private_key = null;

            foreach (var item in _connector_instance.configuration)
            {
                switch (item?.name)
                {
                    case "Application Public Key":
                        public_key = item.value;
                        break;
                    case "Application Private Key":
                        private_key = item.value;
                        break;
                    case "Base URL":
                        api_url = item.value;
                        break;
                }
            }

            // The header is built once here and passed unchanged to every GetPagedData call in
            // this run.
            auth = HttpHelper.GetAuthHeader(public_key, private_key);

            // One trailing slash is dropped so that appended paths such as "/Clients" do not make
            // a double slash. For example, "api/v1/" becomes "api/v1". A URL that is just "/" is
            // left as it is.
            if (!string.IsNullOrWhiteSpace(api_url) && api_url.EndsWith("/") && api_url.Length > 1)
            {
                api_url = api_url.Substring(0, api_url.Length - 1);
            }

            _logger.LogMessage("Load Access settings finished", LogLevel.DEBUG);
        }

        /// <summary>
        /// User contacts load before billing contacts, and both receive the same optional filter.
        /// The inner methods catch per-page errors themselves, so this catch only sees failures
        /// outside their paging loops. It logs them and does not rethrow.
        /// </summary>
        private void ImportContacts(string auth, string api_base_url, string filter_name = null, string filter_value = null)
        {
            if (EntityIsExcluded(ConnectorMappingEntityType.CONTACT))
            {
                return;
            }

            try
            {
                ImportUserContacts(auth, api_base_url, filter_name, filter_value);
                ImportBillingContacts(auth, api_base_url, filter_name, filter_value);
            }
            catch (Exception ex)
            {
                _logger.LogMessage($"Error in importing contacts: {ex}", LogLevel.ERROR);
            }
            LogIfNotManual("Import contacts finished", LogLevel.INFO);
        }

        /// <summary>
        /// Loads billing contacts, but only when the billing contact id source field is mapped.
        /// Each new contact is linked to its client company if that company is already loaded, and
        /// is always recorded in _company_staff under its ClientId.
        /// </summary>
        private void ImportBillingContacts(string auth, string api_base_url, string filter_name = null, string filter_value = null)
        {
            if (!IsSourceFieldMapped("ProjectWorks Billing Contact ID"))
            {
                LogIfNotManual("Import billing contacts skipped. ProjectWorks Billing Contact ID is not mapped.", LogLevel.INFO);
                return;
            }

            var billing_url = api_base_url + "/Clients/BillingContacts";

            // A filter is only appended when both its name and value are non-blank. Otherwise the
            // unfiltered list is read.
            if (!string.IsNullOrWhiteSpace(filter_name) && !string.IsNullOrWhiteSpace(filter_value))
            {
                // "?" starts the query here because this base URL has no query string, unlike the
                // users and clients URLs.
                billing_url += "?" + filter_name + "=" + Uri.EscapeDataString(filter_value);
            }

            LogIfNotManual("Import billing contacts started", LogLevel.INFO);
            var page_number = 1;
            while (page_number > 0)
            {
                try
                {
                    LogIfNotManual("Getting billing contact list started", LogLevel.DEBUG);
                    // If a page fails, the catch logs it and stops paging. Contacts from earlier
                    // pages stay loaded.
                    var billing_contact_list = HttpHelper.GetPagedData<BillingContactItem>(billing_url, auth, page_number, out var next_page_number);

                    foreach (var billing_contact in billing_contact_list)
                    {
                        var contact = CreateBillingContact(billing_contact);
                        if (contact == null)
                        {
                            continue;
                        }

                        // A billing contact already loaded under its id is not added again. One
                        // whose client company already exists joins that company's StaffContacts.
                        if (!_contacts.TryAdd((billing_contact.BillingContactId, false), contact, false, null))
                        {
                            continue;
                        }
                        // This only runs for newly added contacts, so a company's StaffContacts
                        // does not get the same contact twice from this method.
                        if (_companies.TryGetValue(billing_contact.ClientId, out var company))
                        {
                            company.StaffContacts.Add(contact);
                        }
                        if (_company_staff.TryGetValue(billing_contact.ClientId, out var list))
                        {
                            list.Add((billing_contact.BillingContactId, contact));
                        }
                        else
                        {
                            list = new List<(string, Contact)> { (billing_contact.BillingContactId, contact) };
                            _company_staff.Add(billing_contact.ClientId, list);
                        }
                    }
                    page_number = next_page_number;
                }
                catch (Exception ex)
                {
                    _logger.LogMessage($"Error in importing contacts: {ex}", LogLevel.ERROR);
                    if (!string.IsNullOrWhiteSpace(billing_url))
                    {
                        _logger.LogMessage("Url when error happened: " + billing_url, LogLevel.ERROR);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Loads user contacts, but only when the user id source field is mapped. They are keyed
        /// with true so they never collide with billing contacts. ImportProjects also calls this in
        /// manual mode with a "query.userID" filter to fetch a missing manager.
        /// </summary>
        private void ImportUserContacts(string auth, string api_base_url, string filter_name = null, string filter_value = null)
        {
            if (!IsSourceFieldMapped("ProjectWorks User ID"))
            {
                LogIfNotManual("Import user contacts skipped. ProjectWorks User ID is not mapped.", LogLevel.INFO);
                return;
            }

            // This URL already has a query string, so filters are joined with "&".
            var user_url = api_base_url + "/Users?includeCustomFields=true";
            if (!string.IsNullOrWhiteSpace(filter_name) && !string.IsNullOrWhiteSpace(filter_value))
            {
                user_url += "&" + filter_name + "=" + Uri.EscapeDataString(filter_value);
            }

            LogIfNotManual("Import user contacts started", LogLevel.INFO);
            var page_number = 1;
            while (page_number > 0)
            {
                try
                {
                    LogIfNotManual("Getting user contact list started", LogLevel.DEBUG);
                    var user_contact_list = HttpHelper.GetPagedData<UserContactItem>(user_url, auth, page_number, out var next_page_number);
                    foreach (var user_contact in user_contact_list)
                    {
                        var contact = CreateUserContact(user_contact);
                        if (contact == null)
                        {
                            continue;
                        }
                        // User contacts are not linked to companies or to _company_staff; only
                        // billing contacts are.
                        _contacts.TryAdd((user_contact.UserId, true), contact, false, null);
                    }

                    page_number = next_page_number;
                }
                catch (Exception ex)
                {
                    _logger.LogMessage($"Error in importing user contacts: {ex}", LogLevel.ERROR);
                    if (!string.IsNullOrWhiteSpace(user_url))
                    {
                        _logger.LogMessage("Url when error happened: " + user_url, LogLevel.ERROR);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Loads clients as companies. The inner catch stops paging on the first failed page and
        /// keeps earlier pages. The outer catch covers setup failures, and neither rethrows.
        /// </summary>
        private void ImportCompanies(string auth, string api_base_url, string filter_name = null, string filter_value = null)
        {
            if (EntityIsExcluded(ConnectorMappingEntityType.COMPANY))
            {
                return;
            }
            LogIfNotManual("Import companies started", LogLevel.INFO);
            try
            {
                var clients_url = api_base_url + "/Clients?includeCustomFields=true";
                if (!string.IsNullOrWhiteSpace(filter_name) && !string.IsNullOrWhiteSpace(filter_value))
                {
                    clients_url += "&" + filter_name + "=" + Uri.EscapeDataString(filter_value);
                }
                var page_number = 1;

                while (page_number > 0)
                {
                    try
                    {
                        var page = HttpHelper.GetPagedData<CompanyItem>(clients_url, auth, page_number, out var next_page_number);
                        // With a null page the page number is never advanced, so this repeats the
                        // same request.
                        if (page == null)
                        {
                            continue;
                        }

                        foreach (var client in page)
                        {
                            // For a name search only exact matches are kept, ignoring case, so a
                            // manual "Acme" filter does not load "Acme Holdings".
                            if (filter_name == "query.name" && !client.ClientName.Equals(filter_value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }

                            var company = CreateCompany(client);
                            if (company == null)
                            {
                                continue;
                            }
                            // Keyed by ClientId, the same id that billing contacts and jobs use to
                            // refer to their client.
                            _companies.TryAdd(client.ClientId, company, false, null);
                        }

                        page_number = next_page_number;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogMessage($"Error in importing companies: {ex}", LogLevel.ERROR);
                        if (!string.IsNullOrWhiteSpace(clients_url))
                        {
                            _logger.LogMessage("Url when error happened: " + clients_url, LogLevel.ERROR);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogMessage($"Error in importing companies: {ex}", LogLevel.ERROR);
            }
            LogIfNotManual("Importing companies finished", LogLevel.INFO);
        }

        /// <summary>
        /// Loads jobs, optionally filtered by an API query. It validates the day-limit setting,
        /// adds the modified-since filter, then pages through the results. Each job is filtered,
        /// linked to its contacts and client, built into a Project with its identities and custom
        /// fields, and stored. A page failure sets _job_import_failed.
        /// </summary>
        private void ImportProjects(string auth, string api_base_url, string filter_name = null, string filter_value = null)
        {
            if (EntityIsExcluded(ConnectorMappingEntityType.JOB))
            {
                return;
            }
            var page_number = 1;

            var projects_url = api_base_url + "/Projects?query.includeCustomFields=true";
            if (!string.IsNullOrWhiteSpace(filter_name) && !string.IsNullOrWhiteSpace(filter_value))
            {
                projects_url += "&" + filter_name + "=" + Uri.EscapeDataString(filter_value);
            }

            var only_jobs_updated_since_last_updated_date_item = _connector_instance.configuration
                .FirstOrDefault(c => c.name == "Only import the jobs created/updated after the last connector run");
            // The setting counts as on only for the exact value "1".
            var only_jobs_updated_since_last_updated_date = !string.IsNullOrWhiteSpace(only_jobs_updated_since_last_updated_date_item?.value) && only_jobs_updated_since_last_updated_date_item.value == "1";

            var num_days_str = _connector_instance.configuration.FirstOrDefault(c => c.name == "Only import jobs created/updated in the last (X) number of days only.")?.value;
            // The validation below throws outside any try block, so a bad setting aborts the whole
            // extraction before any job request is made.
            var num_days = 0;
            // Empty means no day limit. A value that is non-numeric or parses to zero or less is
            // rejected.
            if (!(string.IsNullOrWhiteSpace(num_days_str) || (int.TryParse(num_days_str, out num_days) && num_days > 0)))
            {
                throw new Exception("The input [Only import jobs created/updated in the last (X) number of days only.] must be set to a valid number greater than zero, or empty");
            }

            // Update url with filters
            projects_url += GetModifiedSinceFilter(num_days, only_jobs_updated_since_last_updated_date);

            LogIfNotManual("Import jobs started", LogLevel.INFO);

            // System field mappings, used by IsProjectIncludedInFilter to tell system fields from
            // custom fields.
            var mappings = ProjectWorksDescriber.GetMappingsList();
            while (page_number > 0)
            {
                try
                {
                    var page = HttpHelper.GetPagedData<ProjectItem>(projects_url, auth, page_number, out var next_page_number);
                    foreach (var project in page)
                    {
                        // The API filter may return more than the exact number asked for, so only
                        // an exact match, ignoring case, is kept.
                        if (filter_name == "query.projectNumber" && !project.ProjectNumber.Equals(filter_value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            continue;
                        }

                        if (!IsProjectIncludedInFilter(project, mappings))
                        {
                            continue;
                        }

                        var project_name = project.ProjectName?.Trim();

                        // The same cleaning is applied to the name before "ProjectWorks Project
                        // Name" filter matching, so filter values compare against the cleaned
                        // name.
                        project_name = RemoveInvalidWindowsCharacters(project_name); // Remove/Replace invalid characters for project name

                        Contact account_manager = null;
                        Contact project_manager = null;
                        Contact billing_contact = null;
                        // Each reference is first looked up among loaded contacts and recorded as
                        // associated when found. In manual mode a missing one is fetched by id,
                        // but only when its field is mapped, and then looked up again. If it is
                        // still missing it stays null.
                        if (!EntityIsExcluded(ConnectorMappingEntityType.CONTACT))
                        {
                            if (!string.IsNullOrWhiteSpace(project.AccountManagerId))
                            {
                                // Managers are user contacts, so the lookup key uses true.
                                if (_contacts.TryGetValue((project.AccountManagerId, true), out account_manager))
                                {
                                    _associated_contacts[(project.AccountManagerId, true)] = account_manager;
                                }
                                else if (_connector_run_type == ConnectorRunType.Manual && IsSourceFieldMapped("ProjectWorks Project Account Manager"))
                                {
                                    ImportUserContacts(auth, api_base_url, "query.userID", project.AccountManagerId);
                                    _contacts.TryGetValue((project.AccountManagerId, true), out account_manager);
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(project.ProjectManagerId))
                            {
                                if (_contacts.TryGetValue((project.ProjectManagerId, true), out project_manager))
                                {
                                    _associated_contacts[(project.ProjectManagerId, true)] = project_manager;
                                }
                                else if (_connector_run_type == ConnectorRunType.Manual && IsSourceFieldMapped("ProjectWorks Project Manager"))
                                {
                                    ImportUserContacts(auth, api_base_url, "query.userID", project.ProjectManagerId);
                                    _contacts.TryGetValue((project.ProjectManagerId, true), out project_manager);
                                }
                            }

                            if (!string.IsNullOrWhiteSpace(project.DefaultBillingContactId))
                            {
                                // Default billing contacts are billing contacts, so the lookup key
                                // uses false.
                                if (_contacts.TryGetValue((project.DefaultBillingContactId, false), out billing_contact))
                                {
                                    _associated_contacts[(project.DefaultBillingContactId, false)] = billing_contact;
                                }
                                else if (_connector_run_type == ConnectorRunType.Manual && IsSourceFieldMapped("ProjectWorks Project Default Billing Contact"))
                                {
                                    ImportBillingContacts(auth, api_base_url, "query.billingContactID", project.DefaultBillingContactId);
                                    _contacts.TryGetValue((project.DefaultBillingContactId, false), out billing_contact);
                                }
                            }
                        }

                        Company client = null;
                        // When the client is found, its billing contacts in _company_staff are
                        // also marked associated. That lets the associated-only output include a
                        // company's staff even when no job names them directly.
                        if (!EntityIsExcluded(ConnectorMappingEntityType.COMPANY) && !string.IsNullOrWhiteSpace(project.ClientId))
                        {
                            if (_companies.TryGetValue(project.ClientId, out client))
                            {
                                _associated_companies[project.ClientId] = client;
                                if (_company_staff.TryGetValue(project.ClientId, out var staff))
                                {
                                    foreach (var (id, contact) in staff)
                                    {
                                        _associated_contacts[(id, false)] = contact;
                                    }
                                }
                            }
                            else if (_connector_run_type == ConnectorRunType.Manual && IsSourceFieldMapped("ProjectWorks Project Client"))
                            {
                                ImportCompanies(auth, api_base_url, "query.clientID", project.ClientId);
                                _companies.TryGetValue(project.ClientId, out client);
                            }
                        }

                        // A blank type or status name leaves an EnumValue with no string_value
                        // set.
                        var project_type = new EnumValue();
                        var project_status = new EnumValue();
                        if (!string.IsNullOrWhiteSpace(project.ProjectTypeName))
                        {
                            project_type.string_value = project.ProjectTypeName;
                        }

                        if (!string.IsNullOrWhiteSpace(project.ProjectStatusName))
                        {
                            project_status.string_value = project.ProjectStatusName;
                        }

                        // Dates pass through SpecifyDateKind. Contact and company references are
                        // passed as objects, and any that were not found are null.
                        var input_project = new Project
                        {
                            Name = project_name,
                            Attributes = AttributeList.Create(new[] {
                                CreateAttrib("ProjectWorks Project ID", project.ProjectId),
                                CreateAttrib("ProjectWorks Project Number", project.ProjectNumber),
                                CreateAttrib("ProjectWorks Project Name", project_name),
                                CreateAttrib("Project Start Date", SpecifyDateKind(project.StartDate, true)),
                                CreateAttrib("Project End Date", SpecifyDateKind(project.EndDate, true)),
                                CreateAttrib("Is the Project active", project.IsActive),
                                CreateAttrib("Is Approved Expense Billable", project.IsApprovedExpenseBillable),
                                CreateAttrib("Is Pending Expense Billable", project.IsPendingExpenseBillable),
                                CreateAttrib("Is Non-Reimbursable Expense Billable", project.IsNonReimbursableExpenseBillable),
                                CreateAttrib("ProjectWorks Project Currency Code", project.CurrencyCode),
                                CreateAttrib("ProjectWorks Project Status", project_status),
                                CreateAttrib("ProjectWorks Project Type", project_type),
                                CreateAttrib("ProjectWorks Project Account Manager", account_manager),
                                CreateAttrib("ProjectWorks Project Default Billing Contact", billing_contact),
                                CreateAttrib("ProjectWorks Project Client", client),
                                CreateAttrib("ProjectWorks Project Manager", project_manager),
                                CreateAttrib("ProjectWorks Project Office", project.OfficeName),
                                CreateAttrib("Send Invoices To Finance Email", project.SendInvoicesToFinanceEmail),
                                CreateAttrib("Send Invoices To Billing Contact Email", project.SendInvoicesToBillingContactEmail),
                        })
                        };

                        // Identities are added in order: job id attribute first, then optionally
                        // the job number, then the Name property.
                        input_project.IdentifyByAttribute(ResolveMappedAttrib(input_project, "ProjectWorks Project ID"));

                        // If we have an application run setting that Projects should be unique by [Job Number], then we add it as an additional identify as well
                        if (_connector_instance.configuration.FirstOrDefault(c => c.name == "Match Existing Jobs by Job Number")?.value == "1")
                        {
                            input_project.IdentifyByAttribute(ResolveMappedAttrib(input_project, "ProjectWorks Project Number"));
                        }

                        input_project.IdentifyByProperty(nameof(Project.Name));

                        // Custom fields are added only when some JOB custom field default mapping
                        // has an attribute assigned. Fields that convert to null are dropped.
                        if (project.CustomFields != null && CustomFieldsAreMapped(ConnectorMappingEntityType.JOB))
                        {
                            var custom_fields_attribs =
                            from attrib in project.CustomFields.Select(CreateAttributeForCustomField)
                            where attrib is not null
                            select attrib;

                            foreach (var custom_field_attrib in custom_fields_attribs)
                            {
                                input_project.Attributes.Add(custom_field_attrib);
                            }
                        }

                        _logger.LogMessage($"Added job {project.ProjectId} - {input_project.Name} to the import list", LogLevel.DEBUG);

                        // A repeated ProjectId, for example when two manual filters return the
                        // same job, keeps the first.
                        _projects.TryAdd(project.ProjectId, input_project, false, null);
                    }

                    // The next page is requested only after every job on this page has been
                    // processed.
                    page_number = next_page_number;
                }
                catch (Exception ex)
                {
                    // Setting this keeps MyExtractData from moving the timestamp forward, so the
                    // next incremental run asks again for jobs this run dropped. Jobs from pages
                    // already read stay loaded.
                    _job_import_failed = true;
                    _logger.LogMessage($"Error in importing jobs: {ex}", LogLevel.ERROR);
                    if (!string.IsNullOrWhiteSpace(projects_url))
                    {
                        // The page number is logged because the URL itself does not carry the page
                        // number.
                        _logger.LogMessage($"Url when error happened (Page { page_number }: { projects_url}", LogLevel.ERROR);
                    }
                    break;
                }
            }

            LogIfNotManual("Import jobs finished", LogLevel.INFO);
        }

        /// <summary>
        /// Returns null, so the caller skips the record, when the item is null or either name is
        /// blank. A null email becomes an empty string.
        /// </summary>
        private Contact CreateUserContact(UserContactItem item)
        {
            if (item is null || string.IsNullOrWhiteSpace(item.FirstName) || string.IsNullOrWhiteSpace(item.LastName))
            {
                return null;
            }

            var contact = new Contact
            {
                FirstName = item.FirstName,
                LastName = item.LastName,
                Email = item.Email ?? "",
                Attributes = AttributeList.Create(new[] {
                    CreateAttrib("ProjectWorks User ID", item.UserId),
                    CreateAttrib("Contact Job Title", item.JobTitle),
                    CreateAttrib("Contact Alternate Email", item.AlternateEmail),
                    CreateAttrib("Contact Birth Date", SpecifyDateKind(item.BirthDate, true)),
                    CreateAttrib("Employee Start Date", SpecifyDateKind(item.EmployeeStartDate, true)),
                    CreateAttrib("Employee End Date", SpecifyDateKind(item.EmployeeEndDate, true)),
                    CreateAttrib("Contact Is Active", item.IsActive)
                })
            };

            // Identified by the user id attribute first, then by Email.
            contact.IdentifyByAttribute(ResolveMappedAttrib(contact, "ProjectWorks User ID"));
            contact.IdentifyByProperty(nameof(Contact.Email));

            // Without custom fields, or without any CONTACT custom field mapping, only the fixed
            // attributes are set.
            if (item.CustomFields is null || !CustomFieldsAreMapped(ConnectorMappingEntityType.CONTACT))
            {
                return contact;
            }

            var cf_attribs =
                from attrib in item.CustomFields.Select(CreateAttributeForCustomField)
                where attrib is not null
                select attrib;

            foreach (var custom_field_attrib in cf_attribs)
            {
                contact.Attributes.Add(custom_field_attrib);
            }

            return contact;
        }

        /// <summary>
        /// Returns null for a null item or a blank contact name. Otherwise it splits the name into
        /// first and last parts and builds a contact identified by billing contact id and then
        /// Email.
        /// </summary>
        private Contact CreateBillingContact(BillingContactItem item)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.ContactName))
                return null;

            string first_name, last_name;

            // Split the contact name into first and last name
            if (item.ContactName.Contains(" "))
            {
                // Example: "Ann Marie Lee" gives first name "Ann". Removing "Ann " leaves "Marie
                // Lee" as the last name.
                var name_parts = item.ContactName.Split(' ');
                first_name = name_parts[0];
                last_name = item.ContactName.Replace(first_name + " ", "");
            }
            else
            {
                first_name = item.ContactName;
                // A one-word name becomes the first name, and the last name is a single space
                // rather than empty.
                last_name = " ";
            }

            var contact = new Contact
            {
                FirstName = first_name,
                LastName = last_name,
                Email = item.ContactEmail ?? "",
                Attributes = AttributeList.Create(new[] {
                    CreateAttrib("ProjectWorks Billing Contact ID", item.BillingContactId),
                    CreateAttrib("Contact Is Active", item.IsActive),
                    CreateAttrib("Contact Email CC", item.ContactEmailCc),
                    CreateAttrib("Contact Phone Number", item.ContactPhoneNumber),
                    CreateAttrib("Contact Use Company Address?", item.UseCompanyAddress),
                    CreateAttrib("Contact Note", item.Note),
                    CreateAttrib("Contact Country", item.CountryName),
                    CreateAttrib("Contact Address", GetImportModelAddress(item)),
                })
            };

            contact.IdentifyByAttribute(ResolveMappedAttrib(contact, "ProjectWorks Billing Contact ID"));
            contact.IdentifyByProperty(nameof(Contact.Email));

            return contact;
        }

        /// <summary>
        /// Builds a company from a client record. The account manager is looked up among user
        /// contacts loaded earlier, and the company is identified by company id and then Name.
        /// StaffContacts starts empty and is replaced by the client's entries in _company_staff
        /// when there are any.
        /// </summary>
        private Company CreateCompany(CompanyItem item)
        {
            if (item == null)
                return null;

            Contact account_manager = null;
            // A null id skips the lookup. A missing contact leaves the manager attribute null.
            if (item.AccountManagerId != null)
            {
                _contacts.TryGetValue((item.AccountManagerId, true), out account_manager);
            }

            var company = new Company
            {
                Name = item.ClientName,
                Attributes = AttributeList.Create(new[] {
                    CreateAttrib("ProjectWorks Company ID", item.ClientId),
                    CreateAttrib("Company Office", item.OfficeName),
                    CreateAttrib("Company Type", item.ClientTypeName),
                    CreateAttrib("Company Finance Email", item.FinanceEmail),
                    CreateAttrib("Company Finance Phone Number", item.FinancePhone),
                    CreateAttrib("Company Finance Notes", item.FinanceNotes),
                    CreateAttrib("Company Finance Payment Terms", item.FinancePaymentTermTypeName),
                    CreateAttrib("Company Finance Payment Term Days", item.FinancePaymentTermDays),
                    CreateAttrib("Company Is Active", item.IsActive),
                    CreateAttrib("Company Tax Number", item.CompanyTaxNumber),
                    CreateAttrib("Company Account Manager", account_manager),
                    CreateAttrib("Company Address", GetImportModelAddress(item.Address)),
                }),
                StaffContacts = new List<Contact>(),
            };

            company.IdentifyByAttribute(ResolveMappedAttrib(company, "ProjectWorks Company ID"));

            company.IdentifyByProperty(nameof(Company.Name));

            if (item.CustomFields != null && CustomFieldsAreMapped(ConnectorMappingEntityType.COMPANY))
            {
                var custom_fields_attribs =
                from attrib in item.CustomFields.Select(CreateAttributeForCustomField)
                where attrib is not null
                select attrib;

                foreach (var custom_field_attrib in custom_fields_attribs)
                {
                    // CreateCompany always sets Attributes above, so the null-conditional call
                    // here only guards this one step.
                    company.Attributes?.Add(custom_field_attrib);
                }
            }

            if (_company_staff != null && item.ClientId != null && _company_staff.TryGetValue(item.ClientId, out var all_staff))
            {
                // Billing contacts loaded after this company was created are added to
                // StaffContacts by ImportBillingContacts.
                company.StaffContacts = all_staff.Select(c => c.Item2).ToList();
            }

            return company;
        }

        /// <summary>
        /// Turns one custom field into an attribute named by its label. A null item or null Value
        /// gives null, and the callers filter those out. Enum, multi-select and date fields are
        /// converted first. Every other type keeps its raw string.
        /// </summary>
        private Attribute CreateAttributeForCustomField(CustomFieldItem item)
        {
            if (item == null)
            {
                return null;
            }

            var attrib_name = item.Label;
            var attrib_value = item.Value;

            if (attrib_value is null)
            {
                return null;
            }

            // For an ENUM field the stored option value is replaced with its display text
            // when known. Unknown or empty text keeps the raw value.
            if (item.TypeId == (int)ProjectWorksFieldType.ENUM && _custom_field_enum_values.TryGetValue(attrib_name, out var mapped_enum_vals))
            {
                if (mapped_enum_vals.TryGetValue(attrib_value, out var resultValue) && !string.IsNullOrEmpty(resultValue))
                {
                    attrib_value = resultValue;
                }
            }
            else if (item.TypeId == (int)ProjectWorksFieldType.MULTI_SELECT && item.MultiSelectValues != null && _custom_field_enum_values.TryGetValue(attrib_name, out var mapped_vals))
            {
                var values = new List<string>();
                foreach (var selected in item.MultiSelectValues)
                {
                    if (mapped_vals.TryGetValue(selected, out var resultValue))
                    {
                        values.Add(resultValue);
                    }
                }
                attrib_value = string.Join(", ", values);
            }
            else if (item.TypeId == (int)ProjectWorksFieldType.DATE && DateTime.TryParse(attrib_value, out var attrib_date))
            {
                // A date that does not parse falls through and is stored as the raw string.
                return CreateAttrib(attrib_name, SpecifyDateKind(attrib_date, true));
            }

            return CreateAttrib(attrib_name, attrib_value);
        }

        #region Address helpers

        /// <summary>
        /// Maps a billing contact's postal fields to an Address. CityOrState goes into Suburb, and
        /// Country takes the country code, while the contact's separate "Contact Country" attribute
        /// uses the country name.
        /// </summary>
        private static Address GetImportModelAddress(BillingContactItem contact)
        {
            if (contact == null)
                return null;
            return new Address()
            {
                Address1 = contact.PostalAddress1,
                Address2 = contact.PostalAddress2,
                Suburb = contact.CityOrState,
                PostCode = contact.Postcode,
                Country = contact.CountryCode,
            };
        }
        /// <summary>
        /// Same mapping for a client address. A null address gives a null "Company Address"
        /// attribute value.
        /// </summary>
        private static Address GetImportModelAddress(AddressItem address)
        {
            if (address == null)
                return null;
            return new Address()
            {
                Address1 = address.PostalAddress1,
                Address2 = address.PostalAddress2,
                Suburb = address.CityOrState,
                PostCode = address.Postcode,
                Country = address.CountryCode,
            };
        }

        #endregion

        #region HELPER METHODS

        /// <summary>
        /// Replaces every character that is invalid in a path or file name on the current platform
        /// with a space. Length is kept, so "Site A/B" becomes "Site A B". Blank input is returned
        /// as it is.
        /// </summary>
        private static string RemoveInvalidWindowsCharacters(string project_name)
        {
            if (string.IsNullOrWhiteSpace(project_name))
            {
                return project_name;
            }

            var invalid_chars = Path.GetInvalidPathChars().Union(Path.GetInvalidFileNameChars());
            return invalid_chars.Aggregate(project_name, (current, ch) => current.Replace(ch, ' '));
        }

        /// <summary>
        /// A null entity type means "any entity". The result is true only when some connector
        /// mapping has the same source field as one of the matching custom field defaults and a
        /// non-null attributeid.
        /// </summary>
        private bool CustomFieldsAreMapped(ConnectorMappingEntityType? entity_type)
        {
            if (_connector_instance.custom_field_default_mappings == null)
            {
                return false;
            }

            var custom_field_mappings = entity_type == null ?
                _connector_instance.custom_field_default_mappings :
                _connector_instance.custom_field_default_mappings.Where(m => m.entity_type == entity_type);

            if (!custom_field_mappings.Any())
            {
                return false;
            }

            // True when a custom field of this entity type has a mapping with an attribute.
            var mapped_field_mappings = _connector_instance.mappings
                .SelectMany(m => custom_field_mappings,
                    (m, f) => new { m, f })
                .Where(c => c.m.source_field == c.f.source_field && c.m.attributeid != null)
                .Select(c => c.f);

            return mapped_field_mappings.Any();
        }

        /// <summary>
        /// True when any mapping names the source field, even one with no attribute assigned. A
        /// null instance or null mappings list gives false.
        /// </summary>
        private bool IsSourceFieldMapped(string source_field)
        {
            return _connector_instance?.mappings?.Any(m => m.source_field == source_field) == true;
        }

        /// <summary>
        /// Picks the later of two lower bounds, now minus the day limit and the last successful
        /// run, and formats it without a zone or fractional seconds. Example: a 30-day limit plus a
        /// last run three days earlier gives the last-run time. With both off, both stay MinValue
        /// and no filter is added.
        /// </summary>
        private string GetModifiedSinceFilter(int num_days, bool only_jobs_updated_since_last_run)
        {
            DateTime days_ago = DateTime.MinValue;
            DateTime last_updated_datetime = DateTime.MinValue;

            if (num_days > 0)
            {
                days_ago = DateTime.UtcNow.AddDays(-num_days);
            }

            if (only_jobs_updated_since_last_run)
            {
                last_updated_datetime = LastUpdatedDateTime;
            }

            // A bound that is off stays MinValue, so it never wins this comparison against one
            // that is on.
            var use_datetime = DateTime.Compare(days_ago, last_updated_datetime) > 0 ? days_ago : last_updated_datetime;

            return use_datetime > DateTime.MinValue ? $"&query.modifiedSinceDate={use_datetime:yyyy-MM-dd'T'HH:mm:ss}" : string.Empty;
        }

        /// <summary>
        /// Exclusion of archived jobs comes first. Then a single configured field and value filter
        /// applies. With no field name set, every remaining job passes. A name matching a system
        /// mapping's source field, ignoring case, uses the project's own properties. Any other name
        /// is treated as a custom field label.
        /// </summary>
        private bool IsProjectIncludedInFilter(ProjectItem item, IEnumerable<ConnectorDefaultMapping> mappings)
        {
            // Archived means the status name equals "Archived", ignoring case. A null status never
            // counts as archived.
            var exclude_archived = _connector_instance.configuration.FirstOrDefault(c => c.name == "Exclude Archived Jobs")?.value == "1";
            if (exclude_archived && item.ProjectStatusName?.Equals("Archived", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                return false;
            }

            var field_name = _connector_instance.configuration.FirstOrDefault(c => c.name == "Filter field name")?.value?.Trim();
            var field_value = _connector_instance.configuration.FirstOrDefault(c => c.name == "Filter field value")?.value?.Trim();
            if (string.IsNullOrWhiteSpace(field_name))
            {
                return true;
            }

            // First, try to match with a system field
            var field = mappings.FirstOrDefault(m => m.source_field.Equals(field_name, StringComparison.InvariantCultureIgnoreCase));
            if (field != null)
            {
                return MatchSystemFieldValue(item, field, field_value);
            }

            // Try match with a custom field
            return MatchCustomFieldValue(item, field_name, field_value);
        }

        /// <summary>
        /// Reads the project property behind the mapped source field and compares it with the
        /// filter value according to the mapping's attribute type. A source field not listed in the
        /// switch rejects every job.
        /// </summary>
        private bool MatchSystemFieldValue(ProjectItem proj, ConnectorDefaultMapping field, string field_value)
        {
            var src_is_user = false;
            object field_object;

            switch (field.source_field)
            {
                case "ProjectWorks Project ID":
                    field_object = proj.ProjectId;
                    break;
                case "ProjectWorks Project Number":
                    field_object = proj.ProjectNumber;
                    break;
                case "ProjectWorks Project Name":
                    field_object = RemoveInvalidWindowsCharacters(proj.ProjectName?.Trim());
                    break;
                case "ProjectWorks Project Status":
                    field_object = proj.ProjectStatusName;
                    break;
                case "ProjectWorks Project Account Manager":
                    // The account manager and project manager ids are user ids, so CONTACT
                    // matching below looks them up with the user half of the contact key.
                    src_is_user = true;
                    field_object = proj.AccountManagerId;
                    break;
                case "ProjectWorks Project Manager":
                    src_is_user = true;
                    field_object = proj.ProjectManagerId;
                    break;
                case "ProjectWorks Project Office":
                    field_object = proj.OfficeName;
                    break;
                case "Send Invoices To Finance Email":
                    field_object = proj.SendInvoicesToFinanceEmail;
                    break;
                case "Send Invoices To Billing Contact Email":
                    field_object = proj.SendInvoicesToBillingContactEmail;
                    break;
                case "Project Start Date":
                    field_object = proj.StartDate;
                    break;
                case "Project End Date":
                    field_object = proj.EndDate;
                    break;
                case "Is the Project active":
                    field_object = proj.IsActive;
                    break;
                case "ProjectWorks Project Type":
                    field_object = proj.ProjectTypeName;
                    break;
                case "ProjectWorks Project Client":
                    field_object = proj.ClientId;
                    break;
                case "ProjectWorks Project Default Billing Contact":
                    src_is_user = false;
                    field_object = proj.DefaultBillingContactId;
                    break;
                case "ProjectWorks Project Currency Code":
                    field_object = proj.CurrencyCode;
                    break;
                case "Is Pending Expense Billable":
                    field_object = proj.IsPendingExpenseBillable;
                    break;
                case "Is Approved Expense Billable":
                    field_object = proj.IsApprovedExpenseBillable;
                    break;
                case "Is Non-Reimbursable Expense Billable":
                    field_object = proj.IsNonReimbursableExpenseBillable;
                    break;
                default:
                    return false;
            }

            // A missing value only matches an empty filter value
            if (field_object == null)
            {
                return string.IsNullOrWhiteSpace(field_value);
            }

            // Values are compared as trimmed strings. Bools become "True" or "False", which
            // IsTruthy reads without regard to case.
            var field_string_value = field_object.ToString().Trim();

            // We have to specially handle nullable fields and referenced fields for matching
            switch (field.attribute_type)
            {
                case AttributeType.BOOLEAN:
                case AttributeType.TOGGLE:
                    // Any value other than true, yes or 1 counts as false, so an empty or missing
                    // filter value matches false fields.
                    return IsTruthy(field_string_value) == IsTruthy(field_value);
                case AttributeType.DATE:
                case AttributeType.DATETIME:
                    // Date properties are turned into text and parsed back in the same culture,
                    // and only the date parts are compared, so a time of day in the filter value
                    // is ignored.
                    if (DateTime.TryParse(field_string_value, out DateTime field_date) &&
                        DateTime.TryParse(field_value, out DateTime filter_date))
                    {
                        return field_date.Date == filter_date.Date;
                    }
                    return false;
                case AttributeType.COMPANY:
                    // Matches on the company's name or on the raw client id, both ignoring case.
                    // Only loaded companies can match. In a full import companies are loaded
                    // before jobs.
                    if (_companies.TryGetValue(field_string_value, out var company))
                    {
                        return company.Name.Equals(field_value, StringComparison.InvariantCultureIgnoreCase)
                            || field_string_value.Equals(field_value, StringComparison.InvariantCultureIgnoreCase);
                    }
                    return false;
                case AttributeType.CONTACT:
                    // Matches on the contact's email or the raw id, ignoring case, but only when
                    // that contact is already loaded under the matching half of the key.
                    if (_contacts.TryGetValue((field_string_value, src_is_user), out var contact))
                    {
                        return contact.Email.Equals(field_value, StringComparison.InvariantCultureIgnoreCase)
                             || field_string_value.Equals(field_value, StringComparison.InvariantCultureIgnoreCase);
                    }
                    return false;
            }

            // If we've made it to here, it's a string-based (straight string, ENUM or MULTIENUM) comparison
            return field_string_value.Equals(field_value, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Only "true", "yes" and "1", ignoring case, count as true. Null, empty and any other text
        /// count as false.
        /// </summary>
        private bool IsTruthy(string value)
        {
            return string.Equals(value, "true", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(value, "yes", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(value, "1", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Finds the job's custom field whose trimmed label equals the filter name, ignoring case.
        /// It then matches by the field's type id. With no custom fields or no such label, the job
        /// is excluded.
        /// </summary>
        private bool MatchCustomFieldValue(ProjectItem proj, string field_name, string field_value)
        {
            if (proj.CustomFields == null || !proj.CustomFields.Any())
                return false;

            var field = proj.CustomFields.FirstOrDefault(f => f.Label != null && f.Label.Trim().Equals(field_name, StringComparison.InvariantCultureIgnoreCase));
            if (field is null)
                return false;

            // A null Value compares as an empty string, so it only matches an empty filter value
            // in the string compare.
            var field_string_value = field.Value?.Trim() ?? string.Empty;

            switch ((ProjectWorksFieldType)field.TypeId)
            {
                case ProjectWorksFieldType.DATE:
                    return DateTime.TryParse(field_string_value, out var field_date) && DateTime.TryParse(field_value, out var filter_date) && field_date.Date == filter_date.Date;
                case ProjectWorksFieldType.ENUM:
                    var enum_val = string.Empty;
                    _custom_field_enum_values.TryGetValue(field_name, out var mapped_enum_vals);
                    // With no option map, or no entry for this value, enum_val stays empty and the
                    // raw stored value is compared instead.
                    mapped_enum_vals?.TryGetValue(field_string_value, out enum_val);

                    if (!string.IsNullOrEmpty(enum_val))
                    {
                        field_string_value = enum_val;
                    }

                    return field_string_value.Equals(field_value, StringComparison.InvariantCultureIgnoreCase);
                case ProjectWorksFieldType.CHECKBOX:
                    return IsTruthy(field_string_value) == IsTruthy(field_value);
                case ProjectWorksFieldType.MULTI_SELECT:
                    _custom_field_enum_values.TryGetValue(field_name, out var mapped_vals);
                    var values = new List<string>();
                    // A null selection list is treated as empty, and then nothing can match.
                    foreach (var selected in field.MultiSelectValues ?? new List<string>())
                    {
                        if (mapped_vals != null && mapped_vals.TryGetValue(selected, out var resultValue))
                        {
                            values.Add(resultValue);
                        }
                    }
                    // A MULTI_SELECT field only matches when its option map exists and a mapped
                    // selection equals the filter value.
                    return mapped_vals != null && values.Any(v => v.Equals(field_value, StringComparison.InvariantCultureIgnoreCase));
            }

            // Everything else is a string compare
            return field_string_value.Equals(field_value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the trimmed, non-blank values of every manual setting with this exact name.
        /// Duplicates are collapsed with case counted. Null settings give an empty set.
        /// </summary>
        private HashSet<string> GetTestModeSettingValues(string setting_name)
        {
            return _manual_mode_settings?.Where(s => s != null && s.Name == setting_name && !string.IsNullOrWhiteSpace(s.Value)).Select(s => s.Value.Trim()).ToHashSet() ?? new HashSet<string>();
        }

        /// <summary>
        /// Manual runs call the import methods once per filter value. Their per-call start and
        /// finish messages are therefore suppressed there, and PerformManualImport logs grouped
        /// messages instead.
        /// </summary>
        private void LogIfNotManual(string message, LogLevel level)
        {
            if (_connector_run_type != ConnectorRunType.Manual)
            {
                _logger?.LogMessage(message, level);
            }
        }

        /// <summary>
        /// Keeps the clock value and changes only its Kind: Local for date-only values and Utc
        /// otherwise. Every call in this class passes true. Null stays null.
        /// </summary>
        private DateTime? SpecifyDateKind(DateTime? date, bool is_date_only)
        {
            if (!date.HasValue)
            {
                return null;
            }

            return DateTime.SpecifyKind(date.Value, is_date_only ? DateTimeKind.Local : DateTimeKind.Utc);
        }
        #endregion

        /// <summary>
        /// Returns a fixed license identifier and marks the connector as needing a license.
        /// </summary>
        public override ConnectorLicenseDetail GetLicenseDetail()
        {
            return new ConnectorLicenseDetail
            {
                ConnectorLicenseId = Guid.Parse("A2DE3CB7-B0E3-4B73-AB49-67F7A4BD30F8"),
                RequiresLicense = true
            };
        }

        /// <summary>
        /// Applies only to manual runs. It sets the model's test-mode flag and includes the admin
        /// user, which LoadAccessSettings must already have built. Then every loaded company,
        /// contact and job is marked included through MarkFilterEntityIncluded, matched by
        /// Identity.
        /// </summary>
        protected override void ApplyTestModeFiltering(ModelRoot data)
        {
            if (_connector_run_type != ConnectorRunType.Manual)
            {
                return;
            }

            data.IsTestMode = true;
            _admin_user.IncludedInTestMode = true;

            foreach (var company in data.Companies)
            {
                // Each call gets a predicate comparing against the current entity's Identity, so
                // every entity with that identity in the list is marked.
                MarkFilterEntityIncluded(data.Companies, c => c.Identity == company.Identity);
            }

            foreach (var contact in data.Contacts)
            {
                MarkFilterEntityIncluded(data.Contacts, c => c.Identity == contact.Identity);
            }

            foreach (var project in data.Projects)
            {
                MarkFilterEntityIncluded(data.Projects, c => c.Identity == project.Identity);
            }
        }
    }

}
