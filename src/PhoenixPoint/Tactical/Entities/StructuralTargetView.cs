/*
 * Shows a structural target's UI only if at least one of its highlightable renderers is not hidden
 * by map obstructions, the base view allows UI, and the viewer's objectives are interested in this
 * actor.
 */
using Base.Defs;
using Base.Rendering.ObjectRendering;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    public class StructuralTargetView : TacticalActorViewBase
    {
        public StructuralTargetViewDef StructuralTargetViewDef => this.Def<StructuralTargetViewDef>();

        public StructuralTarget StructuralTarget => (StructuralTarget) ActorBase;

        protected override bool ShouldRenderUI()
        {
            foreach (var highlightableRenderer in StructuralTarget.GetHighlightableRenderers())
            {

                if (!MapObstructions.IsHidden(highlightableRenderer.gameObject))
                {
                    return base.ShouldRenderUI() &&
                        ActorBase.TacticalLevel.View.AreViewerObjectivesInterestedInActor(ActorBase);
                }
            }
            // Reached when there are no highlightable renderers or all of them are hidden.
            return false;
        }
    }
}
