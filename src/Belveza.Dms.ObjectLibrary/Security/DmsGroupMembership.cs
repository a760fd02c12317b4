/*
 * One group membership of a user: group id, name and rights number.
 */
namespace Belveza.DMS.ObjectLibrary.Security
{
	public class DmsGroupMembership
	{
		public int GroupID = 0;
		public string GroupName = "";
		public int Rights = 0;
	}
}
