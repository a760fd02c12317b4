/*
 * Parses GUIDs, giving Guid.Empty for null or bad text; IsGuid is false for bad text and for text
 * that parses to Guid.Empty.
 */
using System;

namespace Belveza.DMS.ObjectLibrary
{
	public static class Utils
	{
		public static Guid ParseGuid(string text)
		{
			Guid guid;
			return Guid.TryParse(text, out guid) ? guid : Guid.Empty;
		}

		public static bool IsGuid(string text)
		{
			return ParseGuid(text) != Guid.Empty;
		}
	}
}
