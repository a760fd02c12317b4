/*
 * Response codes, in the integer order that the Code property casts from.
 */
namespace Belveza.DMS.ObjectLibrary
{
	public enum DmsResponseCodes
	{
		NoError = 0,
		AccessDenied,
		NotFound,
		InvalidRequest,
		Exception
	}
}
