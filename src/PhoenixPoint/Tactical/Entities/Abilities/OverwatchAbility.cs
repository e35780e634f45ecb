/*
 * Puts a weapon's owner on overwatch over a cone. The ability must sit on a weapon with a default
 * shoot ability, which AbilityAdded enforces by throwing, and it borrows that shoot ability for
 * cost and disabled checks. GetAbilityTargetCone builds the cone from the actor's vision point
 * toward a position, capped by perception and weapon range. StartOverwatch faces the cone when not
 * in cover, plays the action animation and applies the configured status holding the cone.
 * GetTargets yields nothing and HasValidTargets is always true.
 */
using Base;
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Entities.Weapons;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class OverwatchAbility : TacticalAbility, IConeTargetedAbility
  {
    public OverwatchAbilityDef OverwatchAbilityDef => this.Def<OverwatchAbilityDef>();

    public override bool HasValidTargets => true;

    /// <summary>
    /// The cheaper of the two costs applies: own cost 2 and shoot cost 1 give 1.
    /// </summary>
    public override float ActionPointCost => Mathf.Min(base.ActionPointCost, this.GetDefaultShootAbility().ActionPointCost);

    protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
    {
      ShootAbility defaultShootAbility = this.GetDefaultShootAbility();
      // NoValidTarget is ignored because GetTargets never yields a target.
      IgnoredAbilityDisabledStatesFilter overwatchFilter = new IgnoredAbilityDisabledStatesFilter(filter, AbilityDisabledState.NoValidTarget);
      if (defaultShootAbility == null)
        return filter.IsStateIgnored(AbilityDisabledState.NoSuitableEquipment) ? this.GetDisabledStateDefaults(overwatchFilter) : AbilityDisabledState.NoSuitableEquipment;
      // The shoot ability's lack of targets or action points does not disable overwatch; any other
      // disabled state it reports is passed through.
      IgnoredAbilityDisabledStatesFilter shootFilter = new IgnoredAbilityDisabledStatesFilter(filter, AbilityDisabledState.NoValidTarget, AbilityDisabledState.NotEnoughActionPoints);
      AbilityDisabledState disabledState = defaultShootAbility.GetDisabledState(shootFilter);
      return disabledState != AbilityDisabledState.NotDisabled ? disabledState : this.GetDisabledStateDefaults(overwatchFilter);
    }

    public override IEnumerable<TacticalAbilityTarget> GetTargets(
      TacticalTargetData targetData,
      TacticalActorBase sourceActor,
      Vector3 sourcePosition)
    {
      yield break;
    }

    public ShootAbility GetDefaultShootAbility()
    {
      return this.GetSource<Weapon>().DefaultShootAbility;
    }

    public Cone GetAbilityTargetCone(
      Vector3 targetPosition,
      float spreadAngle,
      TacticalAbilityTarget abilityTarget = null)
    {
      Cone cone = new Cone()
      {
        Tip = this.TacticalActor.VisionPoint
      };
      float minHeight = 0.0f;
      // The cone reaches no further than the lower of the actor's perception and the weapon's
      // damage range.
      float maxHeight = Mathf.Min((float) this.TacticalActor.CharacterStats.Perception, this.GetSource<Weapon>().GetDamagePayload().Range);
      // Target raised to the tip's height, so height is horizontal distance. Example: tip (0, 1.8,
      // 0), target (6, 0, 8), perception 15, range 12: height 10; a target 20 away clamps to 12.
      float height = (Utl.SetY(targetPosition, cone.Tip.y) - cone.Tip).magnitude;
      height = Mathf.Clamp(height, minHeight, maxHeight);
      cone.Height = height;
      cone.Forward = targetPosition - cone.Tip;
      cone.SetSpreadAngle(spreadAngle);
      return cone;
    }

    /// <summary>
    /// Fixed 20-degree spread.
    /// </summary>
    public float GetConeSpreadDegrees() => 20f;

    public override void Activate(object parameter = null)
    {
      base.Activate(parameter);
      PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(StartOverwatch), parameter);
    }

    private IEnumerator<NextUpdate> StartOverwatch(object parameter)
    {
      this.TacticalActor.TacticalActorView.ShowNotification("Ability", new object[] { this });
      PlayingAction action = (PlayingAction) parameter;
      TacticalAbilityTarget tacticalAbilityTarget = (TacticalAbilityTarget) action.Param;
      // Turning to face the cone happens only when the current pose has no cover.
      if (this.TacticalActor.IdleAbility.ActivePose.CoverInfo.CoverType == CoverType.None)
        yield return Timing.Call(this.TacticalActor.TacticalNav.Face(tacticalAbilityTarget.Cone.Forward, false));
      yield return Timing.Call(this.DoActionAnimation(false));
      ((OverwatchStatus) this.TacticalActor.Status.ApplyStatus((StatusDef) this.OverwatchAbilityDef.OverwatchStatus, (object) this.GetSource<Weapon>().ItemDef)).SetCone(tacticalAbilityTarget.Cone);
      yield return Timing.Call(this.WaitForActionAnimationEnd());
    }

    public override void AbilityAdded()
    {
      base.AbilityAdded();
      Weapon source = this.GetSource<Weapon>();
      // Checked when the ability is added, so the later GetSource and DefaultShootAbility calls
      // rely on both being present.
      if (source == null)
        throw new NotSupportedException(string.Format("OverwatchAbility is added directly to actor {0} - should be added to a weapon", (object) this.Actor.ActorDef));
      if (source.DefaultShootAbility == null)
        throw new NotSupportedException(string.Format("OverwatchAbility is added to actor {0} weapon {1} that does not have a ShootAbility", (object) this.Actor.ActorDef, (object) source.WeaponDef));
    }
  }
}
