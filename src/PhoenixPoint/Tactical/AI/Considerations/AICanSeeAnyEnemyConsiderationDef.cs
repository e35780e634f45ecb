/*
 * Def holding the enemy mask and the two scores the can-see consideration returns.
 */
using Base.AI.Defs;
using Base.Defs;
using Base.Utils;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "CanSeeAnyEnemy_AIConsiderationDef", menuName = "Defs/AI/Considerations/CanSeeAnyEnemy_AIConsiderationDef")]
  [DefTarget(typeof (AICanSeeAnyEnemyConsideration))]
  public class AICanSeeAnyEnemyConsiderationDef : AIConsiderationDef
  {
    [Base.Utils.PropertyAttributes.EnumMask]
    public ActorType EnemyMask = ActorType.All;
    public float CanSeeScore = 1f;
    /// <summary>
    /// With the defaults 1 and 0.5, having no enemy in sight halves the score instead of zeroing
    /// it.
    /// </summary>
    public float CantSeeScore = 0.5f;
  }
}
