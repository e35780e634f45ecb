/*
 * Returns 1 as soon as any weapon the actor carries has an enabled default shoot ability, and 0
 * otherwise; the target and context are not used.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AICanShootConsideration : AIConsideration
  {
    public new AICanShootConsiderationDef Def => (AICanShootConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      foreach (Weapon weapon in ((TacticalActor) actor).Equipments.GetWeapons())
      {
        ShootAbility shootAbility = weapon.DefaultShootAbility;
        // Because no-valid-targets and equipment-not-selected states are ignored, a weapon still
        // counts when it isn't in hand or nothing is in range.
        if (shootAbility != null && shootAbility.IsEnabled(IgnoredAbilityDisabledStatesFilter.IgnoreNoValidTargetsAndEquipmentNotSelected))
          return 1f;
      }
      return 0.0f;
    }
  }
}
