/*
 * Severity of a debug message, from Message (0) up to Error (2).
 */
namespace SETUtil
{
	public enum DebugPreference
	{
		Message,
		Warning,
		Error
	}
}
