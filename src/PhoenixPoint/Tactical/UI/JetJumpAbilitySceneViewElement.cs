/*
 * Draws the line to the cursor for special-move abilities along the path points the ability
 * computes toward the cursor, and clears the selection and action markers when drawing stops.
 */
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
    public class JetJumpAbilitySceneViewElement : SceneViewElement
    {
        protected TacticalViewContext Context { get; private set; }

        protected override void DrawLineToCursor(TacticalViewContext context, Vector3 to, Vector3 from, TacticalAbilityTarget target)
        {
            // Abilities that are not special moves draw nothing; the context is stored only once a
            // line is drawn.
            if (Def.LineToCursor == GroundMarkerType.None)
                return;

            if (!(Ability is ISpecialMoveAbility ability))
            {
                return;
            }

            Context = context;

            List<Vector3> pathPointsTo = ability.GetProcessedPathPointsTo(to);
            LineToTarget = Utils.AddMultipointMarker(context, Def.LineToCursor, pathPointsTo);

            Utils.UpdateMultipointMarker(LineToTarget, pathPointsTo);
        }

        public override void StopDrawing()
        {
            Context?.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Selection);
            Context?.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Action);
            base.StopDrawing();
        }
    }
}
