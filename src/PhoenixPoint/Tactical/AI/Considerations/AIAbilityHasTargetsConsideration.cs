/*
 * Scores 1 when the acting unit owns the ability named by the def and that ability reports valid
 * targets, and 0 otherwise. The candidate target is never consulted.
 */
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using Base.Entities.Abilities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [DefTarget(typeof (AIAbilityHasTargetsConsideration))]
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "AbilityHasTargets_AIConsiderationDef", menuName = "Defs/AI/Considerations/AbilityHasTargets_AIConsiderationDef")]
  public class AIAbilityHasTargetsConsiderationDef : AIConsiderationDef
  {
    /// <summary>
    /// This is looked up directly on the actor rather than through AIAbilityConsiderationDef, so
    /// the weapon default shoot ability option does not apply here.
    /// </summary>
    public AbilityDef Ability;
  }

  public class AIAbilityHasTargetsConsideration : AIConsideration
  {
    public AIAbilityHasTargetsConsiderationDef Def => (AIAbilityHasTargetsConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalAbility abilityWithDef = ((TacticalActorBase) actor).GetAbilityWithDef<TacticalAbility>(this.Def.Ability);
      if (abilityWithDef == null)
        return 0.0f;
      return !abilityWithDef.HasValidTargets ? 0.0f : 1f;
    }
  }
}
