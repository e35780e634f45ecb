/*
 * Triggers hatching in the targeted actors together. After a notification and the caster's
 * animation, each TacticalActor target that isn't already busy either morphs at once or starts
 * preparing, depending on the def. The caster then gets the exhausted status, and the action lasts
 * until the targets finish their own abilities.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Abilities;
using Base.Entities.Effects.ApplicationConditions;
using Base.Serialization.General;
using PhoenixPoint.Common;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Eventus;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    public class MassHatchAbility : TacticalAbility
    {
        public MassHatchAbilityDef MassHatchAbilityDef
        {
            get { return (MassHatchAbilityDef)this.BaseDef; }
        }

        /// <summary>
        /// Always true, so the ability is never disabled for lack of targets; targets are only
        /// gathered when the coroutine runs.
        /// </summary>
        public override bool HasValidTargets
        {
            get { return true; }
        }

        public override void Activate(object parameter = null)
        {
            base.Activate(parameter);
            PlayAction(MassHatchCrt, parameter);
        }

        private IEnumerator<NextUpdate> MassHatchCrt(PlayingAction action)
        {
            this.TacticalActor.TacticalActorView.ShowNotification("Ability", this);
            yield return Timing.Call(DoActionAnimation(), null);
            // Non-TacticalActor targets are dropped. ToArray fixes the set, so the final wait
            // checks the same actors.
            var targetActors = GetTargets().Where(t => t.Actor is TacticalActor).Select(t => (TacticalActor)t.Actor).ToArray();
            foreach (TacticalActor target in targetActors)
            {
                // Targets already running an ability are skipped.
                if (!target.HasExecutingAbility(null))
                {
                    if (MassHatchAbilityDef.HatchImmediately)
                    {
                        // Actors without MorphIntoActorAbility are skipped silently through the
                        // null-conditional call.
                        target.GetAbility<MorphIntoActorAbility>()?.Activate(new TacticalAbilityTarget(target));
                    }
                    else
                    {
                        // Actors that already have PreparingStatus are not started again.
                        if (!target.Status.HasStatus<Tactical.Entities.Statuses.PreparingStatus>() && !target.HasExecutingAbility())
                        {
                            target.GetAbility<StartPreparingAbility>()?.Activate(); 
                        }
                    }
                }
            }

            yield return Timing.Call(WaitForActionAnimationEnd(), null);
            // Applied after the animation ends and before waiting on the targets.
            TacticalActor.Status.ApplyStatus(this.MassHatchAbilityDef.ExhaustedStatusDef);
            // Keeps the action running until every target finishes, so control does not return
            // while hatches are still playing.
            while (targetActors.Any(a => a.HasExecutingAbility()))
            {
                yield return NextUpdate.NextFrame;
            }
        }
    }
}
