/*
 * Scores a target by whether the target's equipment, taken as a weapon, could shoot from the
 * target position, giving 1 or 0, with the def's CanAttack flag able to invert that.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AICanAttackEnemyConsideration : AIConsideration
  {
    public AICanAttackEnemyConsiderationDef AICanAttackEnemyConsiderationDef => this.BaseDef as AICanAttackEnemyConsiderationDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacAITarget tacAitarget = (TacAITarget) target;
      Weapon weapon = (Weapon) tacAitarget.Equipment;
      // A disabled default shoot ability scores 0 in both modes, even when CanAttack is false;
      // no-valid-targets and unselected-equipment states don't count as disabled here.
      if (!weapon.DefaultShootAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
        return 0.0f;
      TacticalAbilityTarget abilityTarget = tacAitarget.ToAbilityTarget();
      // The shot is tested from the candidate position tacAitarget.Pos, not from where the actor
      // stands now.
      bool canShoot = AIUtil.GetShootTarget(weapon, abilityTarget, new Vector3?(tacAitarget.Pos)) != null;
      if (this.AICanAttackEnemyConsiderationDef.CanAttack)
        return canShoot ? 1f : 0.0f;
      return canShoot ? 0.0f : 1f;
    }
  }
}
