/*
 * Places ground markers at the movement positions of abilities that implement IObjectiveAbility,
 * using the marker type set in the element's def.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
	public class ObjectiveAbilitySceneViewElement : SceneViewElement
	{
		public ObjectiveAbilitySceneViewElementDef ObjectiveAbilitySceneViewElementDef
		{
			get
			{
				return (ObjectiveAbilitySceneViewElementDef)this.Def;
			}
		}

		/// <summary>
		/// Returns true without adding markers when the def's marker type is None. Otherwise each
		/// objective position gets one marker and is recorded in markedPositions. An ability that
		/// is not an IObjectiveAbility logs an error and falls back to the base behaviour.
		/// </summary>
		public override bool GetPositionMarkers(IEnumerable<MoveAbilityTargetData> validMoves, List<GroundMarker> markers, HashSet<Vector3> markedPositions)
		{
			if (this.ObjectiveAbilitySceneViewElementDef.MovementPositionMarker == GroundMarkerType.None)
			{
				return true;
			}
			IObjectiveAbility objectiveAbility = this.Ability as IObjectiveAbility;
			if (objectiveAbility == null)
			{
				Debug.LogError(this.Ability.TacticalAbilityDef.name + " is not an IObjectiveAbility but has an ObjectiveAbility scene view element! Falling back to base position marker logic...");
				return base.GetPositionMarkers(validMoves, markers, markedPositions);
			}
			foreach (Vector3 position in objectiveAbility.GetObjectiveMovementPositions())
			{
				markers.Add(new GroundMarker(this.ObjectiveAbilitySceneViewElementDef.MovementPositionMarker, position, 0f));
				markedPositions.Add(position);
			}
			return true;
		}
	}
}
