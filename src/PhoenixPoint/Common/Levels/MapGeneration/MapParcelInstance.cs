using System;
using Base.Levels.SceneObjectIds;
using Base.Serialization.General;

namespace PhoenixPoint.Common.Levels.MapGeneration
{
	/// <summary>
	/// The parcel chosen for one position of a plot and its rotation. TargetInPlot is the
	/// position's placeholder once the plot scene is loaded.
	/// </summary>
	[Serializable]
	[SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
	public class MapParcelInstance
	{
		public MapParcelDef MapParcelDef;
		public float RotationDegrees;
		public SceneObjectId MapParcelPositionId;

		[NonSerialized]
		public MapParcelPositionComponent TargetInPlot;
	}
}
