/*
 * One result row; ObjectData stays null unless a caller such as DmsQuery fills it.
 */
namespace Belveza.DMS.ObjectLibrary
{
	public class DmsObjectTableEntry
	{
		public int ChildCount = 0;
		public int DocumentID = 0;
		public int ObjectID = 0;
		public string Short = "";
		public int Type = 0;
		public DmsObject ObjectData = null;
	}
}
