/*
 * Holds an archive's name, storage and online flag; ToString returns just the name for display.
 */
namespace Belveza.DMS.ObjectLibrary
{
	public class DmsArchiveName
	{
		public DmsArchiveName(string name, string storage, bool isOnline)
		{
			Name = name;
			Storage = storage;
			IsOnline = isOnline;
		}
		public string Name = "";
		public string Storage = "";
		public bool IsOnline = false;

		public override string ToString()
		{
			return Name;
		}
	}
}
