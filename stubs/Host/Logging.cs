// Stand-in for the connector host: its logging contract.
using System;

namespace Contracts.IO
{
	/// <summary>
	/// How much a logged message matters.
	/// </summary>
	public enum LogLevel
	{
		DEBUG,
		INFO,
		ERROR
	}
}

namespace SynergyServerScripting.Connectors
{
	/// <summary>
	/// Where a connector writes its log.
	/// </summary>
	public interface ILogger
	{
		void LogMessage(string message, Contracts.IO.LogLevel level);
		void LogException(string message, Exception exception);
	}
}
