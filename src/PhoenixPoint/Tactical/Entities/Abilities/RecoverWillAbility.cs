/*
 * Restores a share of the unit's maximum Will Points as a self-targeted action. The coroutine
 * shows the ability notification, starts the action animation, adds the amount capped at the
 * maximum, and waits for the animation to end. The ability is disabled while Will Points are full,
 * or when the rounded-up share is below one.
 */
using System.Collections.Generic;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class RecoverWillAbility : TacticalAbility
	{
		public RecoverWillAbilityDef RecoverWillAbilityDef
		{
			get { return this.Def<RecoverWillAbilityDef>(); }
		}

		public override bool HasValidTargets
		{
			get { return true; }
		}

		public override void Activate(object parameter = null)
		{
			base.Activate(parameter);
			PlayAction(RecoverWill, parameter);
		}

        private float GetWillpowerRecover()
        {
            // Rounds the percentage share up; for example, maximum 13 at 50% gives 6.5, which
            // becomes 7. A maximum of 0 gives 0, which disables the ability.
            return Mathf.Ceil((float)base.TacticalActor.CharacterStats.WillPoints.Max * this.RecoverWillAbilityDef.WillPointsReturnedPerc / 100f);
        }

        protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
        {
            if ((float)base.TacticalActor.CharacterStats.WillPoints.Value >= (float)base.TacticalActor.CharacterStats.WillPoints.Max)
            {
                return AbilityDisabledState.NoWillpowerRecover;
            }
            if (this.GetWillpowerRecover() < 1f)
            {
                return AbilityDisabledState.NoWillpowerRecover;
            }
            return base.GetDisabledStateInternal(filter);
        }
        private IEnumerator<NextUpdate> RecoverWill(PlayingAction action)
        {
            base.TacticalActor.TacticalActorView.ShowNotification("Ability", new object[]
            {
                this
            });
            yield return Timing.Call(DoActionAnimation(false), null);
            float willpowerRecover = this.GetWillpowerRecover();
            base.TacticalActor.CharacterStats.WillPoints.AddRestrictedToMax(willpowerRecover);
            yield return Timing.Call(WaitForActionAnimationEnd(), null);
            yield break;
        }
	}
}
