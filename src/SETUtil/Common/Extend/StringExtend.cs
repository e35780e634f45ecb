namespace SETUtil.Common.Extend
{
	public static class StringExtend
	{
		/// <summary>
		/// The text when the condition holds, else an empty string.
		/// </summary>
		public static string ShowIf(this string text, bool condition)
		{
			return condition ? text : string.Empty;
		}
	}
}
