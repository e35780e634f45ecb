/*
 * Draws a ram ability's line-to-cursor as a single ground marker that starts just ahead of the
 * actor and is oriented to the floor beneath it.
 */
using System;
using Base.Levels;
using Base.Levels.Nav;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
	public class RamAbilitySceneViewElement : SceneViewElement
	{
		protected TacticalViewContext Context { get; private set; }

		/// <summary>
		/// Does nothing when the def's LineToCursor type is None.
		/// </summary>
		protected override void DrawLineToCursor(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target)
		{
			if (this.Def.LineToCursor == GroundMarkerType.None)
			{
				return;
			}
			TacticalMap map = this.Ability.TacticalActorBase.Map;
			float agentRadius = this.Ability.TacticalActorBase.NavigationComponent.AgentNavSettings.AgentRadius;
			NavAreas navAreas = this.Ability.TacticalActor.TacticalNav.NavAreas;
			// The direction points from the actor toward the cursor, flattened to the horizontal
			// plane. When the two points are within 0.3 units, the actor's forward is used
			// instead.
			Vector3 direction = Utl.Equals(to, from, 0.3f) ? this.Ability.Actor.transform.forward : (to - from).normalized;
			Vector3 up = this.Ability.Actor.transform.up;
			direction = Utl.Get3dDirectionForSurface(Utl.GetYFlatDirection(direction), up);
			float y = 1f;
			Vector3 lineStart = from + direction * agentRadius + new Vector3(0f, y, 0f);
			// The start point comes from a floor cast one agent radius ahead, raised by 1 unit.
			// The surface normal comes from a second cast 1.5 radii ahead.
			CastResult castResult = map.CastFirstFloorAt(lineStart, map.LayersForNavAreas(navAreas), null);
			Vector3 normalSample = from + direction * agentRadius * 1.5f + new Vector3(0f, y, 0f);
			CastResult normalHit = map.CastFirstFloorAt(normalSample, map.LayersForNavAreas(navAreas), null);
			Vector3 normal = normalHit.Normal;
			// The marker is lifted 0.1 along the normal, and the direction is refitted to that
			// normal so the line follows the slope.
			Vector3 position = castResult.Point + normal * 0.1f;
			direction = Utl.Get3dDirectionForSurface(Utl.GetYFlatDirection(direction), normal);
			this.LineToTarget = new GroundMarker(this.Def.LineToCursor, position, direction, normal);
			context.View.Markers.AddGroundMarker(GroundMarkerGroup.HoverSelection, this.LineToTarget, false);
		}
	}
}
