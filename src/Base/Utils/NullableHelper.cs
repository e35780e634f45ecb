/*
 * Converts between bool, bool? and the three-state NullableBoolStates, where null maps to NotSet.
 * Reading a state back yields null, a caller default, or an exception for any state other than
 * True or False.
 */
using System;
using UnityEngine;

namespace Base.Utils
{
	public static class NullableHelper
	{
		public static NullableBoolStates ToNullableBool(this bool b)
		{
			return b ? NullableBoolStates.True : NullableBoolStates.False;
		}

		public static NullableBoolStates ToNullableBool(this bool? b)
		{
			return b != null ? b.Value.ToNullableBool() : NullableBoolStates.NotSet;
		}

		public static bool? FromNullableBool(this NullableBoolStates s)
		{
			switch (s)
			{
				case NullableBoolStates.False: return false;
				case NullableBoolStates.True: return true;
				default: return null;
			}
		}

		public static bool ToBoolWithDefault(this NullableBoolStates s, bool deflt)
		{
			switch (s)
			{
				case NullableBoolStates.False: return false;
				case NullableBoolStates.True: return true;
				default: return deflt;
			}
		}

		public static bool ToBool(this NullableBoolStates s)
		{
			switch (s)
			{
				case NullableBoolStates.False: return false;
				case NullableBoolStates.True: return true;
				// NotSet, or any value other than True or False, throws here instead of falling
				// back to a default.
				default: throw new ArgumentException("NullableBoolStates must he True or False");
			}
		}
	}
}
