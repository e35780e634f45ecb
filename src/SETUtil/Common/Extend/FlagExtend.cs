using System;

namespace SETUtil.Common.Extend
{
	public static class FlagExtend
	{
		/// <summary>
		/// True when every bit of the flag is set in the value.
		/// </summary>
		public static bool ContainsFlag(this int value, int flag)
		{
			return (value & flag) == flag;
		}

		/// <summary>
		/// True when any bit of the flags is set in the value.
		/// </summary>
		public static bool ContainsAnyFlag(this int value, int flags)
		{
			return (value & flags) != 0;
		}

		public static bool ContainsFlag<T>(this T value, T flag) where T : struct, Enum
		{
			long flagBits = Convert.ToInt64(flag);
			return (Convert.ToInt64(value) & flagBits) == flagBits;
		}
	}
}
