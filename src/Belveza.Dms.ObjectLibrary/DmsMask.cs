/*
 * Plain data for one mask: fixed header fields plus its lines, held in a list that starts empty
 * and keeps insertion order.
 */
using System.Collections.Generic;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsMask
	{
		public string BarcodeInfo = "";
		public int Flags = 0;
		public string Index = "";
		public int Key = 0;
		public int Lock = 0;
		public string Name = "";
		public int Number = 0;
		public string LifeTime = "";
		public string PositionInfo = "";
		public string TimeStamp = "";
		public int WorkflowID = 0;
		public string Headers = "";
		public List<DmsMaskLine> MaskLines = new List<DmsMaskLine>();
	}
}
