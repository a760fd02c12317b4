/*
 * Shared one-character delimiter string, built once from a fixed code point.
 */
namespace Belveza.DMS.ObjectLibrary
{
	public static class DmsGlobal
	{
		public static readonly string Delimiter = char.ConvertFromUtf32(0xbf);
	}
}
