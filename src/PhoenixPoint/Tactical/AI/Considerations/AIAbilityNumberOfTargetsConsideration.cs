/*
 * Rates an ability by how many enemies it would hit from the candidate position and maps that
 * count onto a configured value range. Evaluate resolves the ability through the shared def,
 * GetNumberOftargets counts the hits, and EstimateNumberOfTargets interpolates between the min and
 * max settings. For shoot abilities the count comes from the best enemy to aim at. That enemy is
 * also written into the target's Actor field, so later steps see the chosen enemy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.AI;
using Base.Defs;
using Base.Utils.PropertyAttributes;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [DefTarget(typeof (AIAbilityNumberOfTargetsConsideration))]
  [DontCreateDefaultDefInstance]
  [CreateAssetMenu(fileName = "AbilityNumberOfTargets_AIConsiderationDef", menuName = "Defs/AI/Considerations/AbilityNumberOfTargets_AIConsiderationDef")]
  public class AIAbilityNumberOfTargetsConsiderationDef : AIAbilityConsiderationDef
  {
    [EnumMask]
    public ActorType EnemyMask = ActorType.All;
    /// <summary>
    /// When this is set, the maximum becomes the current number of revealed enemies that match
    /// EnemyMask and the minimum becomes 0. Shot counts then include only those enemies.
    /// </summary>
    public bool UseRevealedEnemiesAsMaxTargets;
    public int MaxTargets = 1;
    [Tooltip("If UseRevealedEnemiesAsMaxTargets is true, the MinTargtes will be considered 0")]
    public int MinTargets;
    public float ConsiderationValueAtMinTargets;
    public float ConsiderationValueAtMaxTargets = 1f;
    /// <summary>
    /// When this is set, enemies immune to the ability's top-priority damage type are left out of
    /// the count.
    /// </summary>
    public bool ConsiderOnlyVulnerableTargetsToDamageType;
  }

  public class AIAbilityNumberOfTargetsConsideration : AIConsideration
  {
    public AIAbilityNumberOfTargetsConsiderationDef Def => this.BaseDef as AIAbilityNumberOfTargetsConsiderationDef;

    private int GetMaxTargets(TacticalActor actor)
    {
      return !this.Def.UseRevealedEnemiesAsMaxTargets ? this.Def.MaxTargets : actor.TacticalFaction.AIBlackboard.GetEnemies(actor.AIActor.GetEnemyMask(this.Def.EnemyMask), true).Count<TacticalActorBase>();
    }

    private int GetMinTargets()
    {
      return !this.Def.UseRevealedEnemiesAsMaxTargets ? this.Def.MinTargets : 0;
    }

    /// <summary>
    /// Keeps every actor when there is no damage type or when the vulnerability option is off.
    /// Otherwise it keeps only actors that are not immune to the damage type.
    /// </summary>
    private bool AffectedActorPredicate(TacticalActorBase actor, DamageTypeBaseEffectDef damageType)
    {
      if ((Object) damageType == (Object) null)
        return true;
      if (!this.Def.ConsiderOnlyVulnerableTargetsToDamageType)
        return true;
      return !actor.IsImmuneTo(damageType, (object) null);
    }

    private int GetNumberOftargets(
      TacticalActor actor,
      TacAITarget target,
      TacticalAbility ability)
    {
      DamageTypeBaseEffectDef damageType = (DamageTypeBaseEffectDef) null;
      ActorType enemyMask = actor.AIActor.GetEnemyMask(this.Def.EnemyMask);
      if (ability is ShootAbility shootAbility)
      {
        Weapon weapon = target.Equipment as Weapon;
        // The candidate target carries a specific weapon. A shoot ability bound to a different
        // weapon counts no targets, which makes Evaluate return 0.
        if ((object) shootAbility.Weapon != (object) weapon)
          return 0;
        damageType = weapon.GetDamagePayload().GetTopPriorityDamageType();
        IEnumerable<TacticalActorBase> affectedEnemies = actor.TacticalFaction.AIBlackboard.GetEnemies(enemyMask, true).Where<TacticalActorBase>((Func<TacticalActorBase, bool>) (x => this.AffectedActorPredicate(x, damageType)));
        // One target object is reused for every enemy, and its actor and grid position are
        // overwritten on each pass.
        TacticalAbilityTarget abilityTarget = new TacticalAbilityTarget();
        int bestTargetCount = 0;
        foreach (TacticalActorBase enemy in affectedEnemies)
        {
          abilityTarget.Actor = enemy;
          abilityTarget.ActorGridPosition = enemy.Pos;
          // A null shoot target from the candidate position leaves this enemy's count at 0.
          TacticalAbilityTarget shootTarget = AIUtil.GetShootTarget(weapon, abilityTarget, new Vector3?(target.Pos), null);
          int targetCount = 0;
          if (shootTarget != null)
          {
            IEnumerable<TacticalActorBase> affectedActors = AIUtil.GetAffectedTargetsByShooting(shootTarget.ShootFromPos, actor, weapon, abilityTarget, null);
            if (this.Def.UseRevealedEnemiesAsMaxTargets)
              affectedActors = affectedActors.Where<TacticalActorBase>((Func<TacticalActorBase, bool>) (x => affectedEnemies.Contains<TacticalActorBase>(x)));
            targetCount = affectedActors.Count<TacticalActorBase>();
          }
          // The strict comparison keeps the first enemy among ties. An enemy is written to
          // target.Actor only when it hits at least one actor.
          if (targetCount > bestTargetCount)
          {
            target.Actor = enemy;
            bestTargetCount = targetCount;
          }
        }
        return bestTargetCount;
      }
      if (ability is IDamageDealer)
      {
        IDamageDealer damageDealer = (IDamageDealer) ability;
        if (damageDealer != null)
          damageType = damageDealer.GetDamagePayload().GetTopPriorityDamageType();
      }
      // A valid candidate position replaces the full target list with the targets at that
      // position.
      IEnumerable<TacticalAbilityTarget> abilityTargets = ability.GetTargets();
      if (target.IsPosValid)
        abilityTargets = ability.GetTargetsAt(target.Pos);
      return abilityTargets.Where<TacticalAbilityTarget>((Func<TacticalAbilityTarget, bool>) (x =>
      {
        // Targets without an actor always count. Targets with an actor must match the enemy mask
        // and pass the damage-type filter.
        if ((Object) x.Actor == (Object) null)
          return true;
        return AIUtil.CheckActorType(x.Actor, enemyMask) && this.AffectedActorPredicate(x.Actor, damageType);
      })).Count<TacticalAbilityTarget>();
    }

    /// <summary>
    /// A count below the minimum gives 0, and a count above the maximum gives 1 rather than
    /// ConsiderationValueAtMaxTargets. In between, the value is interpolated linearly. With min 1,
    /// max 5 and values 0.2 and 1.0, three targets give a fraction of 0.5 and a score of 0.6.
    /// </summary>
    public float EstimateNumberOfTargets(int numberOfTargets, TacticalActor actor)
    {
      if (numberOfTargets < this.GetMinTargets())
        return 0.0f;
      if (numberOfTargets > this.GetMaxTargets(actor))
        return 1f;
      float fraction = (float) (numberOfTargets - this.GetMinTargets()) / (float) (this.GetMaxTargets(actor) - this.GetMinTargets());
      float considerationValueAtMinTargets = this.Def.ConsiderationValueAtMinTargets;
      float considerationValueAtMaxTargets = this.Def.ConsiderationValueAtMaxTargets;
      return (float) ((1.0 - (double) fraction) * (double) considerationValueAtMinTargets + (double) fraction * (double) considerationValueAtMaxTargets);
    }

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacticalActor = (TacticalActor) actor;
      TacAITarget aiTarget = target as TacAITarget;
      TacticalAbility ability = this.Def.GetAbility(tacticalActor, aiTarget);
      if (ability == null)
        return 0.0f;
      int numberOftargets = this.GetNumberOftargets(tacticalActor, aiTarget, ability);
      // Zero targets returns 0 before interpolation, so ConsiderationValueAtMinTargets is never
      // returned for an empty count.
      if (numberOftargets == 0)
        return 0.0f;
      return this.EstimateNumberOfTargets(numberOftargets, tacticalActor);
    }
  }
}
