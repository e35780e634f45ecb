/*
 * Specializes scene view drawing for shooting abilities. Hovering with no target switches to the
 * def's invalid-target hover marker and line types. The hover marker is scaled to the ability's
 * range, and a parabolic line is drawn from the shooter to the cursor. ShootViewElementDef casts
 * Def, so the def must be a ShootAbilitySceneViewDef.
 */
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
	public class ShootAbilitySceneViewElement : SceneViewElement
	{
		public ShootAbilitySceneViewDef ShootViewElementDef
		{
			get
			{
				return (ShootAbilitySceneViewDef)Def;
			}
		}

		protected override GroundMarkerType GetHoverMarkerType(TacticalAbilityTarget target)
		{
			if (target == null)
			{
				return ShootViewElementDef.HoverMarkerInvalidTarget;
			}
			return base.GetHoverMarkerType(target);
		}

		/// <summary>
		/// Scaling runs only after the base draw succeeds and only for a positive finite range; a
		/// range of 5 gives a uniform scale of 10.
		/// </summary>
		public override bool DrawHoverMarker(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target)
		{
			if (!base.DrawHoverMarker(context, to, from, target))
			{
				return false;
			}
			float range = Ability.TargetsTargetData.Range;
			if (range > 0f && !float.IsInfinity(range))
			{
				if (((HoverMarker != null) ? HoverMarker.VisualObject : null) != null)
				{
					HoverMarker.VisualObject.transform.localScale = range * 2f * Vector3.one;
				}
			}
			return true;
		}

		protected GroundMarkerType GetLineToCursorType(TacticalAbilityTarget target)
		{
			if (target == null)
			{
				return ShootViewElementDef.LineToCursorInvalidTarget;
			}
			return ShootViewElementDef.LineToCursor;
		}

		protected override void DrawLineToCursor(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target = null)
		{
			GroundMarkerType lineToCursorType = GetLineToCursorType(target);
			if (lineToCursorType == GroundMarkerType.None)
			{
				return;
			}
			// A non-shoot ability keeps ratio 0, which is still passed as a value, so the
			// tesselator curve is set to 0 rather than left unchanged.
			float heightToLength = 0f;
			ShootAbility shootAbility = Ability as ShootAbility;
			if (shootAbility != null)
			{
				heightToLength = shootAbility.GetParabolaHeightToLengthRatio();
			}
			// Stored in LineToTarget so PauseDrawing and StartDrawing can hide and show it.
			LineToTarget = Utils.AddParableMarker(context, lineToCursorType, from, to, new float?(heightToLength));
		}
	}
}
