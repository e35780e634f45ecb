/*
 * A preparing ability tied to the equipped weapon that records where the later shot is aimed. Its
 * targeting data and cone come from the weapon's default shoot ability, so target selection
 * matches a normal shot. The overridden coroutine optionally faces the target, plays the action
 * animation, applies PreparingStatus with the target's working position, and waits for the
 * animation to end. Like the base class, it does nothing if the actor is already preparing.
 */
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities.Weapons;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class StartPreparingShootAbility : StartPreparingAbility, IConeTargetedAbility
  {
    public StartPreparingShootAbilityDef StartPreparingShootAbilityDef
    {
      get
      {
        return (StartPreparingShootAbilityDef) this.BaseDef;
      }
    }

    public Weapon Weapon
    {
      get
      {
        // Null when the equipment is not a Weapon.
        return this.Equipment as Weapon;
      }
    }

    public override TacticalTargetData OriginTargetData
    {
      get
      {
        // Origin and target rules are borrowed from the weapon's default shoot ability.
        return this.Weapon.GetWeaponOriginTargetingData(this.Weapon.DefaultShootAbility.ShootAbilityDef);
      }
    }

    public override TacticalTargetData TargetsTargetData
    {
      get
      {
        return this.Weapon.GetWeaponTargetsTargetingData(this.Weapon.DefaultShootAbility.ShootAbilityDef);
      }
    }

    protected override IEnumerator<NextUpdate> StartPreparingCrt(PlayingAction action)
    {
      if (!this.TacticalActorBase.Status.HasStatus<PreparingStatus>())
      {
        TacticalAbilityTarget target = (TacticalAbilityTarget) action.Param;
        if (this.StartPreparingShootAbilityDef.DoFacing)
          yield return Timing.Call(this.TacticalActor.TacticalNav.Face((target.GetWorkingPosition() - this.TacticalActor.Pos).normalized, false));
        yield return Timing.Call(this.DoActionAnimation(true));
        // The target position is stored on the new status.
        this.TacticalActorBase.Status.ApplyStatus<PreparingStatus>((StatusDef) this.StartPreparingAbilityDef.PreparingStatusDef, (object) null).TargetPos = target.GetWorkingPosition();
        this.TacticalActor.RefreshAnimations();
        yield return Timing.Call(this.WaitForActionAnimationEnd());
      }
    }

    /// <summary>
    /// The cone comes only from the weapon and its default shoot ability; targetPosition and
    /// spreadAngle are not read.
    /// </summary>
    public Cone GetAbilityTargetCone(
      Vector3 targetPosition,
      float spreadAngle,
      TacticalAbilityTarget abilityTarget)
    {
      return this.Weapon.GetConeToTarget(this.TacticalActor, this.Weapon.DefaultShootAbility, abilityTarget, new Vector3?());
    }

    public float GetConeSpreadDegrees()
    {
      // Reports the weapon's own spread angle.
      return this.Weapon.WeaponDef.SpreadDegrees;
    }
  }
}
