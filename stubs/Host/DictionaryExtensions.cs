// Stand-in for the connector host: its dictionary helper.
using System.Collections.Generic;
using SynergyServerScripting.Connectors;

namespace Contracts
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Adds a new key; an existing key gets the new value only when overwrite is true.
		/// </summary>
		public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value, bool overwrite, ILogger logger)
		{
			if (!dictionary.ContainsKey(key))
			{
				dictionary.Add(key, value);
				return true;
			}
			if (overwrite)
			{
				dictionary[key] = value;
				return true;
			}
			logger?.LogMessage($"Key {key} is already there and is kept", IO.LogLevel.DEBUG);
			return false;
		}
	}
}
