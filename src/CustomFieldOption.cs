/*
 * One selectable custom field option: an integer value and its text.
 */
using System;

namespace ConnectorProjectWorks
{
	[Serializable]
	public class CustomFieldOption
	{
		public int Value { get; set; }
		public string Text { get; set; }
	}
}
