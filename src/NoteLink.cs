/*
 * Serializable wrapper for a single optional project id, null when absent.
 */
using System;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class NoteLink
	{
		public int? projectId { get; set; }
	}
}
