using System;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	/// <summary>
	/// One parcel that may fill a parcel position, with its draw weight and allowed rotations
	/// (None takes the position's).
	/// </summary>
	[Serializable]
	public class MapParcelVariant
	{
		public MapParcelDef ParcelDef;
		public int RandomWeight = 1;
		public Rotations ValidRotations;
	}
}
