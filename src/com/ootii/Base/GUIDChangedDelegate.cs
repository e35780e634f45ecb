/*
 * Callback given the old and new string values of a GUID.
 */
namespace com.ootii.Base
{
	public delegate void GUIDChangedDelegate(string rOldGUID, string rNewGUID);
}
