using System;
using Base.Levels.SceneObjectIds;
using UnityEngine;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	/// <summary>
	/// A place in a plot that one parcel fills: where it is, which parcels may go there and how
	/// they may turn. A fake position is filled for looks only.
	/// </summary>
	[Serializable]
	public class MapParcelPosition
	{
		public SceneObjectId Id;
		public Vector3 Position;
		public MapParcelVariant[] ParcelVariants = new MapParcelVariant[0];
		public Rotations ValidRotations = Rotations.Any;
		public bool Fake;

		/// <summary>
		/// Gives a position without an id a new one and a missing variant list an empty one.
		/// </summary>
		public void Validate()
		{
			if (!Id.IsValid)
			{
				Id = SceneObjectId.CreateNew();
			}

			if (ParcelVariants == null)
			{
				ParcelVariants = new MapParcelVariant[0];
			}
		}

		/// <summary>
		/// The first variant's bounds moved to this position; an empty box at the position when
		/// there is no variant.
		/// </summary>
		public Bounds GetBounds()
		{
			if (ParcelVariants == null || ParcelVariants.Length == 0 || ParcelVariants[0].ParcelDef == null)
			{
				return new Bounds(Position, Vector3.zero);
			}

			var bounds = ParcelVariants[0].ParcelDef.Bounds;
			bounds.center += Position;
			return bounds;
		}
	}
}
