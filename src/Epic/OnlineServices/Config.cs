/*
 * Stores the native DLL name as a compile-time constant, so attributes can use it.
 */
namespace Epic.OnlineServices
{
	internal static class Config
	{
		public const string DllName = "EOSSDK-Win64-Shipping";
	}
}
