/*
 * Rates a weapon by how tightly revealed enemies cluster around the best enemy it can shoot from
 * the candidate position. For each shootable enemy it counts the filtered enemies within MaxRange
 * of that enemy. It divides this count by the smaller of MaxTargets and the revealed enemy count,
 * caps the result at 1 and keeps the highest score. The winning enemy is written into the target's
 * Actor field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.AI;
using Base.AI.Defs;
using Base.Defs;
using Base.Utils.PropertyAttributes;
using PhoenixPoint.Common;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [DefTarget(typeof (AIAbilityNumberOfTargetsInAreaConsideration))]
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "AbilityNumberOfTargetsInArea_AIConsiderationDef", menuName = "Defs/AI/Considerations/AbilityNumberOfTargetsInArea_AIConsiderationDef")]
  public class AIAbilityNumberOfTargetsInAreaConsiderationDef : AIAbilityConsiderationDef
  {
    [EnumMask]
    public ActorType EnemyMask = ActorType.All;
    [Tooltip("If UseRevealedEnemiesAsMaxTargets is true, the MinTargtes will be considered 0")]
    public int MaxTargets = 5;
    /// <summary>
    /// This radius is compared with the straight-line distance between two enemies' positions.
    /// </summary>
    public int MaxRange = 6;
    public bool ConsiderOnlyVulnerableTargetsToDamageType;
  }

  public class AIAbilityNumberOfTargetsInAreaConsideration : AIConsideration
  {
    public AIAbilityNumberOfTargetsInAreaConsiderationDef Def => this.BaseDef as AIAbilityNumberOfTargetsInAreaConsiderationDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      TacAITarget aiTarget = (TacAITarget) target;
      int neighbourCount = 0;
      float bestScore = 0.0f;
      Weapon weapon = aiTarget.Equipment as Weapon;
      DamageTypeBaseEffectDef damageType = weapon.GetDamagePayload().GetTopPriorityDamageType();
      // This is a deferred query, so the immunity filter runs again each time the outer or inner
      // loop enumerates it.
      IEnumerable<TacticalActorBase> affectedEnemies = tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(this.Def.EnemyMask), true).Where<TacticalActorBase>((Func<TacticalActorBase, bool>) (x => this.AffectedActorPredicate(x, damageType)));
      int revealedEnemyCount = tacticalActor.TacticalFaction.AIBlackboard.GetEnemies(tacticalActor.AIActor.GetEnemyMask(this.Def.EnemyMask), true).Count<TacticalActorBase>();
      // With MaxTargets 5 and three revealed enemies the cap is 3, so a full cluster of three
      // scores 1.
      int targetCap = Mathf.Min(this.Def.MaxTargets, revealedEnemyCount);
      TacticalAbilityTarget abilityTarget = new TacticalAbilityTarget();
      foreach (TacticalActorBase enemy in affectedEnemies)
      {
        abilityTarget.Actor = enemy;
        abilityTarget.ActorGridPosition = enemy.Pos;
        if (AIUtil.GetShootTarget(weapon, abilityTarget, new Vector3?(aiTarget.Pos), null) != null)
        {
          neighbourCount = 0;
          foreach (TacticalActorBase neighbour in affectedEnemies)
          {
            // The enemy itself is included here at distance 0.
            if ((enemy.Pos - neighbour.Pos).magnitude <= (double) this.Def.MaxRange)
              ++neighbourCount;
          }
          // Two neighbours against a cap of 3 give 0.67, and any count above the cap is clamped to
          // 1.
          float score = (float) neighbourCount / (float) targetCap > 1.0 ? 1f : (float) neighbourCount / (float) targetCap;
          // The strict comparison keeps the first enemy among ties. When no enemy can be shot, the
          // method returns 0 and leaves aiTarget.Actor unchanged.
          if (bestScore < score)
          {
            bestScore = score;
            aiTarget.Actor = enemy;
          }
        }
      }
      return bestScore;
    }

    private bool AffectedActorPredicate(TacticalActorBase actor, DamageTypeBaseEffectDef damageType)
    {
      if ((Object) damageType == (Object) null)
        return true;
      if (!this.Def.ConsiderOnlyVulnerableTargetsToDamageType)
        return true;
      return !actor.IsImmuneTo(damageType, (object) null);
    }
  }
}
