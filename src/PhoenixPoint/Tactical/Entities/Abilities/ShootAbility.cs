/*
 * Fires the equipped weapon at a target. It is the attack path used for normal shots, overwatch
 * and return fire. Targets come from the default target list, which the weapon converts into shoot
 * targets while the map's actors are locked as targetable. Activation either queues or plays the
 * Shoot coroutine, which fires, pauses for AI, and can add a follow-up shoot ability through a
 * status. Follow-up abilities are tracked through IsFollowup and uses this turn. They are removed
 * when their uses run out or at end of turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Entities;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
	public class ShootAbility : TacticalAbility, IAttackAbility
	{
		public ShootAbilityDef ShootAbilityDef => this.Def<ShootAbilityDef>();

		public Weapon Weapon => Equipment as Weapon;

		public override TacticalTargetData OriginTargetData => Weapon.GetWeaponOriginTargetingData(ShootAbilityDef);

		public override TacticalTargetData TargetsTargetData => Weapon.GetWeaponTargetsTargetingData(ShootAbilityDef);

		public override IList<string> TraitsToApply
		{
			get
			{
				if (Weapon != null)
				{
					return base.TraitsToApply.Concat(Weapon.Traits).ToList();
				}
				return base.TraitsToApply;
			}
		}

		public override bool HasValidTargets => GetTargets().Any();

		public override bool ShouldDisplay => base.ShouldDisplay && CheckShouldDisplay();

		public override KnownState ShownModeToTrack
		{
			get
			{
				// A tracked state of Revealed is capped to Located.
				if (ShootAbilityDef.ShownModeToTrack >= KnownState.Revealed)
				{
					return KnownState.Located;
				}
				return ShootAbilityDef.ShownModeToTrack;
			}
		}

		public bool IsDefault => ShootAbilityDef.IsDefault;

		public int TargetsCount => ShootAbilityDef.TargetsCount;

		public AttackType AttackType => ShootAbilityDef.AttackType;

		public bool HasFollowupAbility => ShootAbilityDef.AddFollowupAbilityStatusDef != null;

		public ShootAbility FollowupAbility
		{
			get
			{
				if (!HasFollowupAbility)
				{
					return null;
				}
				return TacticalActor.GetAbilityWithDef<ShootAbility>(ShootAbilityDef.AddFollowupAbilityStatusDef.AbilityDef);
			}
		}

		/// <summary>
		/// Total projectiles for one attack, for example 3 shots of 2 projectiles each gives 6.
		/// </summary>
		protected int NumberOfProjectilesFired => Weapon.GetNumberOfShots(ShootAbilityDef.AttackType) * Weapon.GetProjectilesPerShot();

		protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
		{
			AbilityDisabledState weaponDisabledState = GetWeaponDisabledState(filter);
			if (weaponDisabledState != AbilityDisabledState.NotDisabled)
			{
				return weaponDisabledState;
			}
			// Disabled states ignored by any AbilitiesDisabledStateFilterStatus on the actor are
			// merged with the caller's filter before the default checks run.
			IEnumerable<AbilitiesDisabledStateFilterStatus> statuses = TacticalActorBase.Status.GetStatuses<AbilitiesDisabledStateFilterStatus>();
			List<AbilityDisabledState> other = new List<AbilityDisabledState>();
			foreach (AbilitiesDisabledStateFilterStatus status in statuses)
			{
				other.AddRange(status.GetIgnoredDisabledStates());
			}
			IgnoredAbilityDisabledStatesFilter statusFilter = new IgnoredAbilityDisabledStatesFilter(filter, other.ToArray());
			return GetDisabledStateDefaults(statusFilter);
		}

		public AbilityDisabledState GetWeaponDisabledState(IgnoredAbilityDisabledStatesFilter filter)
		{
			if (TacticalActor == null)
			{
				return AbilityDisabledState.ActorMissing;
			}
			if (!filter.IsStateIgnored(AbilityDisabledState.NoSuitableEquipment))
			{
				if (Weapon == null || !Weapon.IsUsable)
				{
					return AbilityDisabledState.NoSuitableEquipment;
				}
				// The ability also counts as lacking suitable equipment while any usable weapon is
				// mounted as a main addon of this weapon.
				if (Weapon.GetAllMainAddons().OfType<Weapon>().Any((Weapon w) => w.IsUsable))
				{
					return AbilityDisabledState.NoSuitableEquipment;
				}
			}
			return AbilityDisabledState.NotDisabled;
		}

		public override int GetRequiredCharges()
		{
			// Charges scale with shots per attack, for example a base of 1 charge and 3 shots
			// needs 3 charges.
			return base.GetRequiredCharges() * Weapon.GetNumberOfShots(AttackType);
		}

		public override bool ShouldApplyCosts(object activateParam)
		{
			// The parameter must be a TacticalAbilityTarget; return fire and overwatch attacks
			// skip ability costs.
			TacticalAbilityTarget attackTarget = (TacticalAbilityTarget)activateParam;
			if (attackTarget.AttackType != AttackType.ReturnFire)
			{
				return attackTarget.AttackType != AttackType.Overwatch;
			}
			return false;
		}

		public override void Activate(object parameter)
		{
			// Any non-silent shot raises the shooter's known state to Located for every faction
			// before firing.
			if (!Weapon.IsAttackSilent(TacticalActor))
			{
				TacticalFactionVision.IncrementKnownCounterToAll(TacticalActor, KnownState.Located);
			}
			base.Activate(parameter);
			TacticalAbilityTarget tacticalAbilityTarget = (TacticalAbilityTarget)parameter;
			bool value = true;
			// Return fire, overwatch, first-person mode and short-range weapons (range 1.5 or
			// less) play at once instead of waiting in the action queue.
			if (tacticalAbilityTarget.AttackType == AttackType.ReturnFire || tacticalAbilityTarget.AttackType == AttackType.Overwatch || TacticalActor.FPSMode || OriginTargetData.Range <= 1.5f)
			{
				value = false;
			}
			else if (TacticalActor.TacticalFaction.ForcedAIActionsQueue.Count > 0 && TacticalActor.TacticalFaction.ForcedAIActionsQueue.Peek() == TacticalActor)
			{
				value = false;
			}
			if (value)
			{
				EnqueueAction(Shoot, parameter);
			}
			else
			{
				PlayAction(Shoot, parameter);
			}
		}

		public override IEnumerable<TacticalAbilityTarget> GetTargets(TacticalTargetData targetData, TacticalActorBase sourceActor, Vector3 sourcePosition)
		{
			IEnumerable<TacticalAbilityTarget> defaultTargets = GetDefaultTargets(targetData, sourceActor, sourcePosition);
			// Because this is an iterator, the targetable lock stays held while the caller
			// enumerates and is released when enumeration ends or is disposed.
			using (new MultiForceDummyTargetableLock(sourceActor.Map.GetActors<TacticalActor>()))
			{
				foreach (TacticalAbilityTarget defaultTarget in defaultTargets)
				{
					// Each default target is stamped with this ability's attack type before the
					// weapon turns it into a shoot target; targets the weapon rejects are dropped.
					defaultTarget.AttackType = AttackType;
					TacticalAbilityTarget shootTarget = Weapon.GetShootTarget(defaultTarget, sourcePosition, targetData);
					if (shootTarget != null)
					{
						yield return shootTarget;
					}
				}
			}
		}

		public bool CanShootOnEnemyBodyParts()
		{
			return ShootAbilityDef.CanShootOnEnemyBodyParts;
		}

		public bool CheckTargets(TargetResult targetResult)
		{
			return Weapon.WeaponDef.CheckTargets(targetResult);
		}

		public float GetParabolaHeightToLengthRatio()
		{
			if (Weapon == null)
			{
				return 0f;
			}
			// Only parabola and sphere delivery return the payload's ratio; every other delivery
			// type, and having no weapon, gives 0.
			if (Weapon.GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Parabola || Weapon.GetDamagePayload().DamageDeliveryType == DamageDeliveryType.Sphere)
			{
				return Weapon.GetDamagePayload().ParabolaHeightToLengthRatio;
			}
			return 0f;
		}

		protected virtual IEnumerator<NextUpdate> Shoot(PlayingAction action)
		{
			TacticalAbilityTarget target = (TacticalAbilityTarget)action.Param;
			yield return action.Timing.Call(TacticalActor.TacticalLevel.FireWeaponAtTargetCrt(Weapon, target, this));
			// AI shooters, or a shooter that is gone, get a one-second pause after firing.
			if (TacticalActor?.IsControlledByAI ?? true)
			{
				yield return NextUpdate.Seconds(1f);
			}
			if (ShootAbilityDef.AddFollowupAbilityStatusDef != null)
			{
				AddAbilityStatus addAbilityStatus = (AddAbilityStatus)TacticalActor.Status.ApplyStatus(ShootAbilityDef.AddFollowupAbilityStatusDef);
				// The follow-up ability and the status that added it are both flagged as
				// follow-ups, which drives display and removal later.
				FollowupAbility.IsFollowup = (addAbilityStatus.IsFollowup = true);
			}
		}

		protected override bool ShouldClearTacticalAbilityReports => false;

		protected override void OnPlayingActionEnd(PlayingAction action)
		{
			base.OnPlayingActionEnd(action);
			TacticalActor shooter = action.ActionComponent.GetComponent<TacticalActor>();
			shooter.CameraDirector.RemoveHint(Base.Cameras.CameraDirectorHint.Shoot);
			// After a follow-up shot, a use is recorded on the granting status if there is one;
			// otherwise the ability is removed once it has no uses left this turn.
			if (IsFollowup)
			{
				AddAbilityStatus source = GetSource<AddAbilityStatus>();
				if (source != null)
				{
					source.AddUseThisTurn(this);
				}
				else
				{
					if (CanUseThisTurn)
					{
						return;
					}
					TacticalActor.RemoveAbility(this);
				}
			}
		}

		/// <summary>
		/// A follow-up is shown while it can still be used. A primary ability is hidden only after
		/// being used this turn, and only while its follow-up exists, can be used and is enabled.
		/// </summary>
		protected bool CheckShouldDisplay()
		{
			if (ShootAbilityDef.AddFollowupAbilityStatusDef == null && !IsFollowup)
			{
				return true;
			}
			if (IsFollowup)
			{
				return CanUseThisTurn;
			}
			if (UsesThisTurn == 0)
			{
				return true;
			}
			ShootAbility followupAbility = FollowupAbility;
			if (followupAbility == null)
			{
				return true;
			}
			if (!followupAbility.CanUseThisTurn)
			{
				return true;
			}
			if (!followupAbility.IsEnabled())
			{
				return true;
			}
			return false;
		}

		public override void EndTurn()
		{
			base.EndTurn();
			if (HasFollowupAbility)
			{
				RemoveFollowupAbilitiesFromActor();
			}
		}

		/// <summary>
		/// Walks the chain of follow-ups from the deepest one first, so each follow-up's own
		/// follow-up is removed before it is.
		/// </summary>
		public void RemoveFollowupAbilitiesFromActor()
		{
			if (HasFollowupAbility)
			{
				ShootAbility followupAbility = FollowupAbility;
				if (!(followupAbility == null))
				{
					followupAbility.RemoveFollowupAbilitiesFromActor();
					TacticalActor.RemoveAbility(followupAbility);
				}
			}
		}

		/// <summary>
		/// Silent when the skill tags contain every shared silent tag, or when the weapon reports
		/// the attack as silent for this actor.
		/// </summary>
		public bool IsSilent => Global.ContainsSubset(ShootAbilityDef.SkillTags, TacticalActor.SharedData.SharedGameTags.SilentTags) || Weapon.IsAttackSilent(TacticalActor);

		public TacticalAbilityTarget GetAttackActorTarget(TacticalActorBase actor, AttackType attackType)
		{
			// Builds a target of the given attack type for the actor and lets the weapon resolve
			// it; a null result means the actor cannot be shot.
			return Weapon.GetShootTarget(new TacticalAbilityTarget(actor, attackType));
		}
	}
}
