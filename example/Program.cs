// The start: does the host's part. It shows what a host shows of the connector, sets up the
// engine with the default settings, and asks the licence service before any extract.
using System;
using System.Linq;
using ConnectorProjectWorks;
using Contracts.Data;
using Contracts.IO;
using SynergyServerScripting.Connectors;

// Messages go straight to the console; there is no level filter, so every level is shown.
var logger = new ConsoleLogger();
var describer = new ProjectWorksDescriber();

Console.WriteLine($"Connector: {describer.GetFriendlyName()}");
Console.WriteLine($"Download: {describer.GetDownloadLink()}");
// A logo that comes back null prints as 0 bytes rather than failing the listing.
Console.WriteLine($"Logos: small {describer.GetLogoSmall(logger)?.Length ?? 0} bytes, large {describer.GetLogoLarge(logger)?.Length ?? 0} bytes");

Console.WriteLine("Settings:");
var config = describer.GetDefaultConfig();
foreach (var setting in config)
{
	Console.WriteLine($"  {setting.name} ({setting.type}) = \"{setting.value}\"");
}

Console.WriteLine("Default mappings:");
foreach (var mapping in describer.GetDefaultMappings())
{
	Console.WriteLine($"  {mapping.entity_type}: {mapping.source_field} -> {mapping.attribute_name} ({mapping.attribute_type})");
}

var test_mode = describer.GetTestModeSetup();
Console.WriteLine($"Test mode supported: {test_mode.IsSupported}");
foreach (var input in test_mode.Settings)
{
	Console.WriteLine($"  {input.Name} ({input.Type}, {input.SourceField}): {input.Description}");
}
Console.WriteLine($"Custom fields supported: {describer.GetCustomFieldSettings().IsSupported}");
Console.WriteLine($"Connection test supported: {describer.ConnectionTestSupported()}");

// Only the configuration is filled in, from the unchanged defaults; no mappings are set here.
var connector = new ConnectorInfo { configuration = config.ToList() };
var engine = new ProjectWorksConnectorEngine(connector, logger, ConnectorRunType.Scheduled);
var licence = engine.GetLicenseDetail();
Console.WriteLine($"Licence {licence.ConnectorLicenseId}, required: {licence.RequiresLicense}");

// The licence is asked for before ExtractData, so a refusal ends the run with exit code 1 and
// nothing is fetched.
if (!new LicenseService().IsLicensed(licence, out var reason))
{
	Console.WriteLine($"Licence refused: {reason}. Nothing is extracted.");
	return 1;
}

var model = engine.ExtractData();
Console.WriteLine($"Extracted {model.Projects.Count} jobs, {model.Companies.Count} companies, {model.Contacts.Count} contacts");
return 0;

class ConsoleLogger : ILogger
{
	public void LogMessage(string message, LogLevel level) => Console.WriteLine($"[{level}] {message}");
	/// <summary>
	/// Only the exception's message is written, not its stack trace.
	/// </summary>
	public void LogException(string message, Exception exception) => Console.WriteLine($"[ERROR] {message}: {exception.Message}");
}
