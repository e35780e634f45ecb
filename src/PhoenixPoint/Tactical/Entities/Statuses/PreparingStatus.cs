using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	/// <summary>
	/// Looks for an Ability with <see cref="T:PhoenixPoint.Tactical.Entities.Statuses.PreparingStatusDef" />.ExecutionTrait and at
	/// the end of the turn executes it on it's <see cref="F:PhoenixPoint.Tactical.Entities.Statuses.PreparingStatus.TargetPos" /> target.
	/// </summary>
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class PreparingStatus : TacStatus
	{
		/// <summary>
		/// Set when OnApply runs on a status that was already applied, so the next StartTurn skips
		/// execution once and clears the flag.
		/// </summary>
		private bool _doNotExecuteThisTurn;

		/// <summary>
		/// Target position.
		/// </summary>
		[SerializeMember]
		public Vector3 TargetPos = Utl.Vector3NaN;

		/// <summary>
		/// Returns preparing status with invalidation on Enemy turn (this is what differs the "Prepare" from the "Supression").
		/// </summary>
		public PreparingStatusDef PreparingStatusDef => (PreparingStatusDef)base.BaseDef;

		/// <summary>
		/// Called when status gets applied to a <see cref="T:PhoenixPoint.Tactical.Entities.TacticalActor" />.
		/// </summary>
		/// <param name="statusComponent">The <see cref="P:Base.Entities.Statuses.Status.StatusComponent" /> that applied the status.</param>
		public override void OnApply(StatusComponent statusComponent)
		{
			// Applied is read before base.OnApply, which changes it; true here means this is a
			// re-apply, not a first application.
			var applied = Applied;
			base.OnApply(statusComponent);
			if (applied)
			{
				//This makes sure supression status is not executed right away if it is applied when an equipment that has it is equipped mid battle (IE.
				//Supression bug #922).
				_doNotExecuteThisTurn = true;
			}

			// If the matching ability is already running, the status is removed at once so it
			// cannot re-trigger during that execution.
			var abilityTref = GetAbility();
			
			//This fixes the bug where the execution phase of the Charge Supression, interrupted by the Nemesis' attack, would start resetting the unit in the
			//middle of the attack when it regains control via Cheat Death after the Nemesis' attack ends (Supression bug #1021).
			if (abilityTref != null && abilityTref.IsExecuting)
			{
				statusComponent.UnapplyStatus(this);
			}

			TacticalActor.Animator.SetBool("Preparing", true);
		}

		/// <summary>
		/// Called on Player turn start if the status is applied.
		/// </summary>
		public override void StartTurn()
		{
			base.StartTurn();

			// One-turn skip: the flag is consumed here so execution happens on the following turn
			// start.
			if (_doNotExecuteThisTurn)
			{
				_doNotExecuteThisTurn = false;
				return;
			}

			//Supression bug #918.
			//This check is also needed to prevent a "freezing issue" when a mech status on an enemy expires
			//turn and that enemy's shooting addon executes supression.
			if (TacticalActor.IsDead || !TacticalActor.InPlay)
			{
				RequestUnapply(StatusComponent);
				return;
			}

			// The preparing animation is cleared before the ability fires or the status is
			// dropped.
			TacticalActor.Animator.SetBool("Preparing", false);
			
			var ability = GetAbility();
			if (ability != null)
			{
				// An ability still running when the status comes due is not started again; the
				// status is just removed.
				if (ability.IsExecuting)
				{
					//Case when preparing ability is currently being executed and a turn that the Status lasts for ends during it.
					RequestUnapply(StatusComponent); //This fixes Supression bug #978, where the Preparing Status was left forever
					return;
				}

				//Supression BUG-#936/#947 is caused by CanUseThisTurn bug returning True when Shoot Ability's LastTurnUsed is "0" and current turn is "0", which causes Supression bug #936.
				if (ability.CanUseThisTurn)
				{
					//For some reason, this only works with this Timing.Start, executing the ability directly causes the Ability to not execute correctly
					Timing.Start(ExecuteAbilityAndUnapply(ability));
				}
				else
				{
					// When the ability cannot be used this turn, the status is removed rather than
					// kept waiting.
					RequestUnapply(StatusComponent); //This fixes Supression bug #1006, where the Preparing Status was left forever
				}
			}
			else
			{
				// No ability carries the execution trait, so there is nothing to fire and the
				// status ends.
				RequestUnapply(StatusComponent);
				Debug.Log(
					$"PreparingStatus on actor {TacticalActor.ToString()} did not find Ability with required trait {PreparingStatusDef.ExecutionTrait}. Was the body part destroyed?");
			}
		}

		private IEnumerator<NextUpdate> ExecuteAbilityAndUnapply(TacticalAbility executionAbility)
		{
			// A NaN TargetPos means no position was stored, so the ability targets the actor
			// itself as a regular attack.
			yield return Timing.Call(executionAbility.Execute(Utl.IsNaN(TargetPos)
				? new TacticalAbilityTarget(TacticalActor, AttackType.Regular)
				: new TacticalAbilityTarget(TargetPos)), null);

			// Waits until the ability has left both the queue and execution before removing the
			// status.
			while (executionAbility.IsEnqueued || executionAbility.IsExecuting)
			{
				yield return NextUpdate.NextFrame;
			}

			// The status may already have been removed while the ability ran, so unapply is
			// requested only if it is still applied.
			if (Applied)
			{
				RequestUnapply(StatusComponent);
			}
		}

		/// <summary>
		/// Only abilities needing the execution trait and affordable with current will points
		/// qualify. Shoot abilities whose weapon is not disabled sort first; returns null if none
		/// match.
		/// </summary>
		private TacticalAbility GetAbility()
		{
			//Main reason for this so complex filtering is that this needs to return the right ability (if equipment has multiple, Shoot and Melee, etc.)
			//IE the right weapon needs to be index within the TacticalActor's Abilities (abilities won't differentiate between the weapons, maybe in
			//another game version they will or the method can figure that out).
			return TacticalActor.GetAbilitiesFiltered<TacticalAbility>(a => ((TacticalAbility)a).TraitsRequired.Contains(
					PreparingStatusDef.ExecutionTrait) && ((TacticalAbility)a).WillPointCost <= TacticalActor.CharacterStats.WillPoints.Value)
				.OrderByDescending(ta => (ta as ShootAbility)?.GetWeaponDisabledState(IgnoredAbilityDisabledStatesFilter.CreateDefaultFilter()) == AbilityDisabledState.NotDisabled).FirstOrDefault();
		}
	}
}
