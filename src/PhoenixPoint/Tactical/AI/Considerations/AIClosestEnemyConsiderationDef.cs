/*
 * Def for the closest-enemy consideration: which enemies count, how distance is measured, the
 * distance band mapped to the score, and what happens with the winner.
 */
using Base.AI.Defs;
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "ClosestEnemy_AIConsiderationDef", menuName = "Defs/AI/Considerations/ClosestEnemy_AIConsiderationDef")]
  [DefTarget(typeof (AIClosestEnemyConsideration))]
  public class AIClosestEnemyConsiderationDef : AIConsiderationDef
  {
    [Base.Utils.PropertyAttributes.EnumMask]
    public ActorType EnemyMask = ActorType.All;
    public DistanceType DistanceType;
    public float DestinationRadius;
    public float MinDistance;
    /// <summary>
    /// Must be greater than MinDistance, because the score divides by their difference.
    /// </summary>
    public float MaxDistance;
    /// <summary>
    /// Returned when no enemy scores above 0.
    /// </summary>
    public float NoEnemiesValue;
    public bool SetEnemyAsTarget;
    public bool ConsiderEnemyWeight;
  }
}
