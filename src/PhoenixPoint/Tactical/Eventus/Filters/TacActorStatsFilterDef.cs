/*
 * Passes an actor event when the Ratio of the actor's health or will stat meets every configured
 * condition. ShouldPlayEvent picks the stat from Type, then gives its Ratio to each Condition in
 * turn and stops at the first failure. An empty Conditions array passes.
 */
using System;
using Base.Defs;
using Base.Eventus;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacActorStatsFilterDef", menuName = "Defs/Events/Actor Stats Filter", order = 200)]
  [DontCreateDefaultDefInstance]
  public class TacActorStatsFilterDef : BaseEventFilterDef
  {
    public TacActorStatsFilterDef.StatType Type;
    public TacActorStatsFilterDef.Condition[] Conditions;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      // Non-actor contexts never pass.
      if (!(context is TacActorEventContext actorEventContext))
        return false;
      var actor = actorEventContext.Actor;
      // Any Type other than Health reads WillPoints.
      var statusStat = this.Type == StatType.Health ? actor.CharacterStats.Health : (Base.Entities.Statuses.StatusStat) actor.CharacterStats.WillPoints;
      // E.g. the conditions Less 0.5 and Greater 0.2 pass a Ratio of 0.3, but a Ratio of 0.6 stops
      // at the first.
      foreach (var condition in this.Conditions)
      {
        if (!condition.IsSatisfied(statusStat.Ratio))
          return false;
      }
      return true;
    }

    [Serializable]
    public class Condition
    {
      public TacActorStatsFilterDef.Condition.CompareType Operator;
      public float ValueToCompareWith;

      public bool IsSatisfied(float value)
      {
        switch (this.Operator)
        {
          case CompareType.Equals:
            return Utl.Equals(value, this.ValueToCompareWith);
          case CompareType.Less:
            return Utl.LesserThan(value, this.ValueToCompareWith);
          case CompareType.LessOrEqual:
            return Utl.LesserThanOrEqualTo(value, this.ValueToCompareWith);
          case CompareType.Greater:
            return Utl.GreaterThan(value, this.ValueToCompareWith);
          case CompareType.GreaterOrEqual:
            return Utl.GreaterThanOrEqualTo(value, this.ValueToCompareWith);
          // An operator value outside the enum satisfies the condition.
          default:
            return true;
        }
      }

      public enum CompareType
      {
        /// <summary>
        /// Unity serializes enum fields as their numeric values, so reordering these members
        /// changes the meaning of saved defs.
        /// </summary>
        Equals,
        Less,
        Greater,
        LessOrEqual,
        GreaterOrEqual,
      }
    }

    [Serializable]
    public enum StatType
    {
      Health,
      Will,
    }
  }
}
