/*
 * Wraps a float distance measured in the globe's own scene units, with the same comparison and
 * arithmetic operators as EarthUnits. The globe center, radius and transform are static and shared
 * by all values. SetGlobeData must run before GlobeCenter, GlobeRadius or any conversion to or
 * from EarthUnits gives real results.
 */
using System;
using UnityEngine;

namespace PhoenixPoint.Common.Core
{
	[Serializable]
	public struct GlobeUnits : IComparable<GlobeUnits>
	{
		/// <summary>
		/// 0 here and negative infinity below act as not-set markers checked by the getters.
		/// </summary>
		private static float _globeRadius = 0;

		private static Vector3 _globeCenter = Vector3.negativeInfinity;

		public static Vector3 GlobeCenter
		{
			get
			{
				// Only x is tested, so a center passed with x at negative infinity also reads as
				// not set.
				if (_globeCenter.x == float.NegativeInfinity)
				{
					UnityEngine.Debug.LogError("Requesting GlobeCenter, that is not set yet!");
					return Vector3.zero;
				}

				return _globeCenter;
			}
		}

		public static float GlobeRadius
		{
			get
			{
				if (_globeRadius == 0)
				{
					UnityEngine.Debug.LogError("Requesting GlobeRadius, that is not set yet!");
					// The non-zero fallback keeps ToEarth, which divides by the radius, from
					// dividing by zero.
					return 0.01f;
				}

				return _globeRadius;
			}
		}

		public static Transform GlobeTransform { get; private set; }

		public int RoundedValue => UnityEngine.Mathf.RoundToInt(this.Value);

		public EarthUnits ToEarth
		{
			get
			{
				// Example: with a radius of 100, a value of 1 becomes 63.71 earth units, the
				// inverse of EarthUnits.ToGlobe.
				return new EarthUnits(this.Value * ( 6371f / GlobeRadius));
			}
		}

		public float Value;

		public GlobeUnits(float value)
		{
			this.Value = value;
		}

		public override string ToString()
		{
			// Uses the current culture, unlike EarthUnits.ToString, so the decimal separator can
			// vary.
			return Value.ToString();
		}

		public static void SetGlobeData(Vector3 center, float radius, Transform globeTransform)
		{
			// Passing 0 as radius leaves GlobeRadius reporting not set.
			_globeRadius = radius;
			_globeCenter = center;
			GlobeTransform = globeTransform;
		}

		public int CompareTo(GlobeUnits other)
		{
			return Value.CompareTo(other.Value);
		}

		public override bool Equals(object other)
		{
			return Value == ((GlobeUnits)other).Value;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public static bool operator <(GlobeUnits v1, GlobeUnits v2)
		{
			return v1.CompareTo(v2) < 0;
		}

		public static bool operator >(GlobeUnits v1, GlobeUnits v2)
		{
			return v1.CompareTo(v2) > 0;
		}

		public static bool operator <=(GlobeUnits v1, GlobeUnits v2)
		{
			return v1.CompareTo(v2) <= 0;
		}

		public static bool operator >=(GlobeUnits v1, GlobeUnits v2)
		{
			return v1.CompareTo(v2) >= 0;
		}

		public static bool operator ==(GlobeUnits v1, GlobeUnits v2)
		{
			return v1.Value == v2.Value;
		}

		public static bool operator !=(GlobeUnits v1, GlobeUnits v2)
		{
			return v1.Value != v2.Value;
		}

		public static GlobeUnits operator +(GlobeUnits v1, GlobeUnits v2)
		{
			return new GlobeUnits(v1.Value + v2.Value);
		}

		public static GlobeUnits operator -(GlobeUnits v1, GlobeUnits v2)
		{
			return new GlobeUnits(v1.Value - v2.Value);
		}

		public static GlobeUnits operator *(GlobeUnits v1, GlobeUnits v2)
		{
			return new GlobeUnits(v1.Value * v2.Value);
		}

		public static GlobeUnits operator /(GlobeUnits v1, GlobeUnits v2)
		{
			return new GlobeUnits(v1.Value / v2.Value);
		}

		public static GlobeUnits operator *(GlobeUnits v1, float v2)
		{
			return new GlobeUnits(v1.Value * v2);
		}

		public static GlobeUnits operator /(GlobeUnits v1, float v2)
		{
			return new GlobeUnits(v1.Value / v2);
		}
	}
}
