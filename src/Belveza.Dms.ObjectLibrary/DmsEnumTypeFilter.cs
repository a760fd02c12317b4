/*
 * Which kinds of children a listing asks for.
 */
namespace Belveza.DMS.ObjectLibrary
{
	public enum DmsEnumTypeFilter
	{
		All,
		Documents,
		Elements
	}
}
