/*
 * Plain data for one line of a mask.
 */
namespace Belveza.DMS.ObjectLibrary
{
	public class DmsMaskLine
	{
		public string DisplayName = "";
		public int Flags = 0;
		public int Index = 0;
		public int Min = 0;
		public int Max = 0;
		public string Name = "";
		public int Type = 0;
	}
}
