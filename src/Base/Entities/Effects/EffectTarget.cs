/*
 * Describes where and on what an effect applies, plus an optional parameter object.
 */
using UnityEngine;

namespace Base.Entities.Effects
{
	public class EffectTarget
	{
		public object Object;

		public Vector3 Position;

		public Quaternion Rotation;

		public object Param;

		public GameObject GameObject
		{
			get
			{
				return Object as GameObject;
			}
			set
			{
				Object = value;
			}
		}

		/// <summary>
		/// Shallow copy: Object and Param still refer to the same instances.
		/// </summary>
		public EffectTarget Copy()
		{
			return new EffectTarget
			{
				Object = Object,
				Position = Position,
				Rotation = Rotation,
				Param = Param
			};
		}

		public T GetParam<T>() where T : class
		{
			return Param as T;
		}
	}
}
