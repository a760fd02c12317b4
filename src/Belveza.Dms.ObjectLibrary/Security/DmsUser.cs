/*
 * Account data for one user, with its property strings and group memberships in lists that start
 * empty.
 */
using System.Collections.Generic;

namespace Belveza.DMS.ObjectLibrary.Security
{
	public class DmsUser
	{
		public int AccountType = 0;
		public string Email = "";
		public string NTName = "";
		public string Password = "";
		public int UserID = 0;
		public string UserName = "";
		public List<string> Properties = new List<string>();
		public List<DmsGroupMembership> Groups = new List<DmsGroupMembership>();
	}
}
