using Base.Defs;
using Base.Eventus;
using Base.Levels;
using PhoenixPoint.Common.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
	[CreateAssetMenu(fileName = "EnclosedSpaceFilterDef", menuName = "Defs/Filters/Enclosed Space Filter Filter", order = 210)]
	[DontCreateDefaultDefInstance]
	public class EnclosedSpaceFilterDef : BaseEventFilterDef
	{
		public int MaxDistanceChecked = 50;

		public override bool ShouldPlayEvent(BaseEventContext context)
		{
			// Only world contexts have a position to test; other contexts never play.
			if (!(context is IWorldEventContext worldContext))
			{
				return false;
			}

			// Casts straight up from one unit above the target, or above the context's target
			// position when the transform is missing or destroyed; any floor or wall within
			// MaxDistanceChecked counts as enclosed.
			var startPos = (worldContext.TargetTransform ? worldContext.TargetTransform.position : worldContext.TargetPosition) + Vector3.up;
			var direction = Vector3.up;
			var check = new PhysicsCast
			{
				Ray =
				{
					origin = startPos,
					direction = direction
				},
				LayerMask = (int)UnityLayers.FloorWallsAll,
				MaxDistance = MaxDistanceChecked,
				SingleResult = true
			};
			if (check.Cast())
			{
				return true;
			}
			return false;
		}
	}
}
