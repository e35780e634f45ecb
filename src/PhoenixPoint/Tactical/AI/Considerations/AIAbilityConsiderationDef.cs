/*
 * Shared settings for considerations built on one ability. GetAbility returns the default shoot
 * ability of the target's weapon when UseWeaponDefaultShootAbility is set, and otherwise the
 * actor's ability that matches Ability.
 */
using Base.AI.Defs;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AIAbilityConsiderationDef : AIConsiderationDef
  {
    public TacticalAbilityDef Ability;
    public bool UseWeaponDefaultShootAbility;

    public TacticalAbility GetAbility(TacticalActorBase actor, TacAITarget target)
    {
      return !this.UseWeaponDefaultShootAbility ? actor.GetAbilityWithDef<TacticalAbility>(this.Ability) : (target.Equipment as Weapon).DefaultShootAbility;
    }
  }
}
