/*
 * Wraps a float distance, treated as kilometres since InMeters multiplies by 1000, in a
 * serializable value type with ordering, equality and arithmetic operators. ToGlobe rescales it
 * into GlobeUnits by the ratio of GlobeUnits.GlobeRadius to the 6371 Earth radius, so it depends
 * on the globe data that GlobeUnits holds statically. Localization parameter lookups go through
 * GetValue.
 */
using System;
using System.Globalization;
using Base.Localization;
using Base.Serialization.General;
using Base.Utils;

namespace PhoenixPoint.Common.Core
{
	[Serializable]
	[SerializeType(Embedded = true)]
	public struct EarthUnits : IComparable<EarthUnits>, ILocalizationParamHandler, IInterpolatableObject
	{
		/// <summary>
		/// Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
		/// </summary>
		public int RoundedValue => UnityEngine.Mathf.RoundToInt(this.Value);

		/// <summary>
		/// float.MinValue is the most negative finite float, not the smallest positive one.
		/// </summary>
		public static readonly EarthUnits MinValue = new EarthUnits(float.MinValue);

		public static readonly EarthUnits MaxValue = new EarthUnits(float.MaxValue);

		public static EarthUnits Zero => new EarthUnits(0.0f);

		public static EarthUnits One => new EarthUnits(1f);

		public float InMeters
		{
			get
			{
				return this.Value * 1000f;
			}
		}

		public GlobeUnits ToGlobe
		{
			get
			{
				// Example: with a globe radius of 100, a value of 6371 maps to 100 globe units. If
				// the globe data is not set yet, GlobeRadius logs an error and returns 0.01, so
				// the result comes out near zero.
				return new GlobeUnits(this.Value * ( GlobeUnits.GlobeRadius / 6371f));
			}
		}

		public const float EarthRadius = 6371f;

		[SerializeMember]
		public float Value;

		public EarthUnits(float value)
		{
			this.Value = value;
		}

		public override string ToString()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		public object GetValue(string key)
		{
			return this.GetDefaultValue(key);
		}

		public int CompareTo(EarthUnits other)
		{
			// float.CompareTo orders NaN below every other value and equal to itself, while the ==
			// and != operators use IEEE comparison where NaN equals nothing, so <= and == can
			// disagree on NaN.
			return Value.CompareTo(other.Value);
		}

		public override bool Equals(object other)
		{
			return Value == ((EarthUnits)other).Value;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public static bool operator <(EarthUnits v1, EarthUnits v2)
		{
			return v1.CompareTo(v2) < 0;
		}

		public static bool operator >(EarthUnits v1, EarthUnits v2)
		{
			return v1.CompareTo(v2) > 0;
		}

		public static bool operator <=(EarthUnits v1, EarthUnits v2)
		{
			return v1.CompareTo(v2) <= 0;
		}

		public static bool operator >=(EarthUnits v1, EarthUnits v2)
		{
			return v1.CompareTo(v2) >= 0;
		}

		public static bool operator ==(EarthUnits v1, EarthUnits v2)
		{
			return v1.Value == v2.Value;
		}

		public static bool operator !=(EarthUnits v1, EarthUnits v2)
		{
			return v1.Value != v2.Value;
		}

		public static EarthUnits operator +(EarthUnits v1, EarthUnits v2)
		{
			return new EarthUnits(v1.Value + v2.Value);
		}

		public static EarthUnits operator -(EarthUnits v1, EarthUnits v2)
		{
			return new EarthUnits(v1.Value - v2.Value);
		}

		public static EarthUnits operator *(EarthUnits v1, EarthUnits v2)
		{
			return new EarthUnits(v1.Value * v2.Value);
		}

		public static EarthUnits operator /(EarthUnits v1, EarthUnits v2)
		{
			// Float division: a zero divisor yields infinity or NaN rather than an exception, and
			// sums or products that overflow likewise become infinity.
			return new EarthUnits(v1.Value / v2.Value);
		}

		public static EarthUnits operator *(EarthUnits v1, float v2)
		{
			return new EarthUnits(v1.Value * v2);
		}

		public static EarthUnits operator *(float v1, EarthUnits v2)
		{
			return new EarthUnits(v1 * v2.Value);
		}

		public static EarthUnits operator /(EarthUnits v1, float v2)
		{
			return new EarthUnits(v1.Value / v2);
		}

		public static EarthUnits operator /(float v1, EarthUnits v2)
		{
			return new EarthUnits(v1 / v2.Value);
		}
	}
}
