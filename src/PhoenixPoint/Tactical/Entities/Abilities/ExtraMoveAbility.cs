using Base.Entities.Abilities;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using System.Collections.Generic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Class defining runtime for ExtraMoveAbility.
  /// </summary>
  public class ExtraMoveAbility : TacticalAbility
  {
    /// <summary>
    /// Gets the definition for this ability.
    /// </summary>
    public ExtraMoveAbilityDef ExtraMoveAbilityDef
    {
      get { return this.Def<ExtraMoveAbilityDef>(); }
    }

    /// <summary>
    /// This type of ability always has valid targets.
    /// </summary>
    public override bool HasValidTargets
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Activates the ability with given target parameter context.
    /// </summary>
    /// <param name="parameter">optional parameters</param>
    public override void Activate(object parameter = null)
    {
      base.Activate(parameter);
      PlayAction(GrantExtraMove, parameter);
    }

    protected override AbilityDisabledState GetDisabledStateInternal(IgnoredAbilityDisabledStatesFilter filter)
    {
      // Disabled while action points are already full, since restoring more would do nothing; the
      // check is exact equality against Max.
      if (TacticalActor.CharacterStats.ActionPoints.Value == TacticalActor.CharacterStats.ActionPoints.Max)
      {
        return AbilityDisabledState.YouAlreadyHaveMaximumActionPoints;
      }
      return base.GetDisabledStateInternal(filter);
    }

    private IEnumerator<NextUpdate> GrantExtraMove(PlayingAction action)
    {
      TacticalActor.TacticalActorView.ShowNotification("Ability", this);
      yield return Timing.Call(DoActionAnimation(), null);
      // Restores a percentage of the maximum, not of the current value. Example: Max 4 and 50
      // percent gives 4 * 50 / 100 = 2 points.
      TacticalActor.CharacterStats.ActionPoints.Add(TacticalActor.CharacterStats.ActionPoints.Max * ExtraMoveAbilityDef.ActionPointsReturnedPerc / 100);
      // Clears the move counter so the unit can move again this turn after the points are
      // restored.
      TacticalActor.GetAbility<MoveAbility>().UsesThisTurn = 0;
      yield return Timing.Call(WaitForActionAnimationEnd(), null);
    }
  }
}
