/*
 * Combinable query options, sent by DmsQuery as their integer value.
 */
using System;

namespace Belveza.DMS.ObjectLibrary
{
	[Flags]
	public enum DmsQueryFlags
	{
		None = 0,
		DocumentInfo = 1
	}
}
