/*
 * Ordered list of query or listing entries, read by count and index; entries keep the order in
 * which they were added.
 */
using System.Collections.Generic;

namespace Belveza.DMS.ObjectLibrary
{
	public class DmsObjectTable
	{
		private List<DmsObjectTableEntry> m_entries = new List<DmsObjectTableEntry>();

		public static DmsObjectTable CreateEmpty()
		{
			return new DmsObjectTable();
		}

		public void AddEntry(DmsObjectTableEntry entry)
		{
			m_entries.Add(entry);
		}

		public int Count
		{
			get { return m_entries.Count; }
		}

		public DmsObjectTableEntry this[int index]
		{
			get { return m_entries[index]; }
		}
	}
}
