/*
 * Toggles a tactical actor into or out of a stance. Activation queues an action that checks
 * whether the def's stance status is present and picks the in or out clip from that. It plays the
 * clip and, once the animation ends, applies or removes that status.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Levels;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.View;
using UnityEngine;
using Base.Serialization.General;
using PhoenixPoint.Common;


namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class SwitchStanceAbility : TacticalAbility
    {
        public SwitchStanceAbilityDef SwitchStanceAbilityDef
        {
            get
            {
                return base.BaseDef as SwitchStanceAbilityDef;
            }
        }

        public override bool ShouldDisplay
        {
            get
            {
                // Checks for any stance status, not just this def's. With none active, the ability
                // shows only if the def's flag is false; with one active, only if it is true.
                return (this.TacticalActor.Status.GetStatus<StanceStatus>() == null) ? !this.SwitchStanceAbilityDef.DisplayInStabilityStance : this.SwitchStanceAbilityDef.DisplayInStabilityStance;
            }
        }

        public override bool HasValidTargets => true;


        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            PlayAction(SwitchStance, parameter);
        }

        private IEnumerator<NextUpdate> SwitchStance(PlayingAction action)
        {
            var clip = TacticalActor.ActorAnimActions.TacActorAnimActionsDef.DefaultActionClip;
            // Read once at the start, so the same result picks the clip and later decides apply
            // versus remove, even if the status changes during the animation.
            var status = TacticalActor.Status.GetStatus<StanceStatus>(SwitchStanceAbilityDef.stanceStatusDef);
            if (status == null)
            {
                // Overriding the default action clip slot makes DoActionAnimation play the stance
                // transition instead of the generic action clip.
                TacticalActor.AnimatorOverrides[clip] = SwitchStanceAbilityDef.StabilityStanceIn;
            }
            else
            {
                TacticalActor.AnimatorOverrides[clip] = SwitchStanceAbilityDef.StabilityStanceOut;
            }
            // The override is applied before the animation call, so the overridden clip is the one
            // that plays.
            TacticalActor.AnimatorOverrides.ApplyOverrides();

            yield return Timing.Call(DoActionAnimation(false));
            yield return Timing.Call(WaitForActionAnimationEnd());
            // The status changes only after the animation finishes, so the actor keeps its
            // previous stance state throughout the transition.
            if (status == null)
            {
                TacticalActor.Status.ApplyStatus(SwitchStanceAbilityDef.stanceStatusDef, SwitchStanceAbilityDef);
            }
            else
            {
                TacticalActor.Status.UnapplyStatus(status);
            }
        }
    }
}
