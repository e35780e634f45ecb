/*
 * Orders every actor in the source's faction that uses the configured shooter def to fire its
 * selected weapon at one target. TryGetShootTarget turns the target into a synced attack on the
 * actor itself. OnApply then skips shooters with an unusable weapon or a shot that would hit a
 * neutral or friendly actor. For each remaining shooter it starts a coroutine that faces the
 * target and shoots.
 */
using Base.Core;
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	public class MassShootTargetActorEffect : Effect
	{
		public MassShootTargetActorEffectDef MassShootTargetActorEffectDef
		{
			get => (MassShootTargetActorEffectDef) BaseDef;
		}

		protected override void OnApply(EffectTarget target)
		{
			var shootTarget = TryGetShootTarget(target);
			if (shootTarget == null || shootTarget.Actor.IsDead)
			{
				return;
			}

			TacticalActorBase sourceTacticalActor = Source.GetSourceTacticalActorBase();
			// Shooters are matched by exact actor def reference, so the source itself only shoots
			// if it shares that def.
			var shooters = sourceTacticalActor.TacticalFaction.TacticalActors.Where(a => a.TacticalActorBaseDef == MassShootTargetActorEffectDef.ShootersActorDef).ToList();

			using (new MultiForceTargetableLock(sourceTacticalActor.Map.GetActors<TacticalActor>()))
			{
				foreach (var shooterActor in shooters)
				{
                    Weapon weapon = shooterActor.Equipments.SelectedWeapon;
					if (weapon == null || weapon.DefaultShootAbility.GetWeaponDisabledState(IgnoredAbilityDisabledStatesFilter.CreateDefaultFilter()) != AbilityDisabledState.NotDisabled)
					{
						continue;
					}

					TacticalActor hitActor;
					// Shooters whose line of fire would hit a neutral or friendly actor hold fire.
					if (shooterActor.TacticalPerception.CheckFriendlyFire(weapon, shooterActor.Pos, shootTarget, out hitActor, FactionRelation.Neutral | FactionRelation.Friend) == false)
					{
						var shootParams = weapon.GetShootTarget(shootTarget);
						if (shootParams != null)
						{
							// Coroutines are started without waiting, so the loop moves straight
							// on to the next shooter.
							Timing.Current.Start(FaceAndShootAtTarget(shooterActor, weapon, shootTarget));
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks first for the param's actor, then for its damage receiver's actor, then for the
		/// actor on the target's game object. It logs and returns null when none is found.
		/// </summary>
		private TacticalAbilityTarget TryGetShootTarget(EffectTarget effectTarget)
		{
			var shootTarget = effectTarget.GetParam<TacticalAbilityTarget>();
			if (shootTarget == null && effectTarget.Object == null)
			{
				Debug.LogError($"MassShootTargetActorEffect requires a target with a TacticalActorBase! Called from {Source}");
				return null;
			}

			TacticalActorBase targetActor = shootTarget?.Actor;
			if (targetActor == null)
			{
				if (shootTarget?.DamageReceiver != null)
				{
					targetActor = shootTarget.DamageReceiver.GetActor();
				}
				else
				{
					targetActor = (effectTarget.Object.GetSourceTacticalActorBase() != null || effectTarget.GameObject != null)
					                    ? effectTarget.GameObject.transform.GetActorFromTransform<TacticalActorBase>()
					                    : null;
				}
				if (targetActor == null)
				{
					Debug.LogError($"MassShootTargetActorEffect: No actor found to shoot! Called from {Source}");
					return null;
				}
			}

            // The result is always a fresh synced target aimed at the actor, which is also set as
            // its damage receiver.
            shootTarget = new TacticalAbilityTarget(targetActor, AttackType.Synced);
            shootTarget.DamageReceiver = shootTarget.Actor;
            return shootTarget;
		}

		private IEnumerator<NextUpdate> FaceAndShootAtTarget(TacticalActor shooterActor, Weapon weapon, TacticalAbilityTarget shootTarget)
		{
			var toTarget = (shootTarget.Actor.Pos - shooterActor.Pos).normalized;
			yield return shooterActor.Timing.Call(shooterActor.TacticalNav.Face(toTarget));
			yield return weapon.DefaultShootAbility.ExecuteAndWait(shootTarget);
		}
	}
}
