/*
 * Def holding the enemy mask and the straight-line range, 6 by default, that the enemies-in-range
 * consideration tests against.
 */
using Base.AI.Defs;
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "AIHasEnemiesInRangeConsideration", menuName = "Defs/AI/Considerations/AIHasEnemiesInRangeConsideration")]
  [DefTarget(typeof (AIHasEnemiesInRangeConsideration))]
  [DontCreateDefaultDefInstance]
  public class AIHasEnemiesInRangeConsiderationDef : AIConsiderationDef
  {
    [Base.Utils.PropertyAttributes.EnumMask]
    public ActorType EnemyMask = ActorType.All;
    public float MaxRange = 6f;
  }
}
