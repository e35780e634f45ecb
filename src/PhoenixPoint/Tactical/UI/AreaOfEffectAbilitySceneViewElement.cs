/*
 * Shows the reach of an area-of-effect ability as a ground marker centred on the acting actor and
 * sized to the ability's radius, both while targeting and among the position markers.
 */
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.View;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.UI
{
    public class AreaOfEffectAbilitySceneViewElement : SceneViewElement
    {
        public AreaOfEffectAbilitySceneViewDef AreaOfEffectViewElementDef => (AreaOfEffectAbilitySceneViewDef)Def;

        private TacticalViewContext _context;

        /// <summary>
        /// Adds the marker to the selection group, tilts it to the actor's floor layers and
        /// remembers the context so StopDrawing can clear that group later.
        /// </summary>
        public override bool DrawTargetMarkers(TacticalViewContext context)
        {
            base.DrawTargetMarkers(context);
            _context = context;

            var groundMarker = GetMarker();
            context.View.Markers.AddGroundMarker(GroundMarkerGroup.Selection, groundMarker, true);

            Utils.TiltForTerrain(context, groundMarker, Ability.TacticalActor.TacticalNav.FloorLayers);

            this.IsDrawing = true;
            return true;
        }

        public override bool GetPositionMarkers(IEnumerable<MoveAbilityTargetData> validMoves, List<GroundMarker> markers, HashSet<Vector3> markedPositions)
        {
            // With no marker type configured nothing is added, but true is still returned.
            if (AreaOfEffectViewElementDef.TargetRadiusMarker == GroundMarkerType.None)
                return true;

            markers.Add(GetMarker());
            markedPositions.Add(Ability.TacticalActorBase.Pos);
            return true;
        }

        /// <summary>
        /// The marker is limited to the actor's nav areas. A radius of 3 gives a start scale of (6,
        /// 6, 6), the full diameter; a radius of zero or less leaves the marker at its default
        /// scale.
        /// </summary>
        private GroundMarker GetMarker()
        {
            var groundMarker = new GroundMarker(AreaOfEffectViewElementDef.TargetRadiusMarker, Ability.TacticalActorBase.Pos, 0f)
            {
                Areas = Ability.TacticalActor.TacticalNav.NavAreas
            };

            var areaRadius = GetAreaRadius();
            if (areaRadius > 0f)
            {
                groundMarker.StartScale = areaRadius * 2f * Vector3.one;
            }

            return groundMarker;
        }

        /// <summary>
        /// Damage dealers use their maximum range; other abilities fall back to the target or
        /// origin target-data range depending on UseOriginData.
        /// </summary>
        private float GetAreaRadius()
        {
            if (Ability is IDamageDealer damageDealer)
            {
                return damageDealer.GetMaxRange();
            }

            if (!AreaOfEffectViewElementDef.UseOriginData)
            {
                return Ability.TargetsTargetData.Range;
            }

            return Ability.OriginTargetData.Range;
        }
        /// <summary>
        /// The markers are cleared only when DrawTargetMarkers has stored a context.
        /// </summary>
        public override void StopDrawing()
        {
            base.StopDrawing();
            _context?.View.Markers.ClearGroundMarkers(GroundMarkerGroup.Selection);
        }
    }
}
