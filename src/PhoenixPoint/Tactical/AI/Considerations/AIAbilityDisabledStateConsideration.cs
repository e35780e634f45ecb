/*
 * Scores a candidate 1 when the resolved ability's disabled-state key equals the configured key.
 * It scores 0 when the key differs or when the actor lacks the ability. The def supplies the
 * ability, the expected key and the states to ignore.
 */
using System.Linq;
using Base.AI;
using Base.Defs;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [DefTarget(typeof(AIAbilityDisabledStateConsideration))]
  [DontCreateDefaultDefInstance]
  [UnityEngine.CreateAssetMenu(fileName = "AbilityDisabledState_AIConsiderationDef", menuName = "Defs/AI/Considerations/AbilityDisabledState_AIConsiderationDef")]
  public class AIAbilityDisabledStateConsiderationDef : AIAbilityConsiderationDef
  {
    public string AbilityDisabledState = "NotDisabled";
    public string[] IgnoredStates;
  }

  public class AIAbilityDisabledStateConsideration : AIConsideration
  {
    public AIAbilityDisabledStateConsiderationDef Def => this.BaseDef as AIAbilityDisabledStateConsiderationDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActorBase tacticalActor = (TacticalActorBase) actor;
      TacAITarget aiTarget = target as TacAITarget;
      TacticalAbility ability = this.Def.GetAbility(tacticalActor, aiTarget);
      if (ability is null)
      {
        return 0f;
      }
      // The filter is rebuilt from IgnoredStates on every call and passed to GetDisabledState, so
      // the states listed there can be set aside when the key is reported.
      var iAbilityDisabledStatesFilter = new IgnoredAbilityDisabledStatesFilter(this.Def.IgnoredStates.Select(x => new AbilityDisabledState(x)).ToArray());
      return ability.GetDisabledState(iAbilityDisabledStatesFilter).Key != this.Def.AbilityDisabledState ? 0f : 1f;
    }
  }
}
