namespace Base.Utils
{
	/// <summary>
	/// The game's native code library. These scripts ship no native library and nothing here loads
	/// one, so it is never loaded and there is nothing to finish.
	/// </summary>
	public static class CUtils
	{
		private static bool _nativeCodeLoaded;

		public static bool IsNativeCodeLoaded()
		{
			return _nativeCodeLoaded;
		}

		public static void FinishNativeCode()
		{
			_nativeCodeLoaded = false;
		}
	}
}
