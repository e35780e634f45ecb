/*
 * Holds the enemy mask, desired distance and tolerance for the average-distance consideration, and
 * on validation checks that the tolerance is positive.
 */
using Base.AI.Defs;
using Base.Defs;
using Base.UI.MessageBox;
using Base.Utils;
using PhoenixPoint.Tactical.AI;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "AverageDistanceToEnemies_AIConsiderationDef", menuName = "Defs/AI/Considerations/AverageDistanceToEnemies_AIConsiderationDef")]
  [DefTarget(typeof (AIAverageDistanceToEnemiesConsideration))]
  public class AIAverageDistanceToEnemiesConsiderationDef : AIConsiderationDef
  {
    [Base.Utils.PropertyAttributes.EnumMask]
    public ActorType EnemyMask = ActorType.Combatant;
    public float DesiredDistance = 30f;
    /// <summary>
    /// The score formula divides the distance gap by this value, so it has to be above zero.
    /// </summary>
    public float DistanceMaxOffset = 20f;

    public override void ValidateObject()
    {
      base.ValidateObject();
      // A bad value is only logged as an error against this asset, and validation goes on.
      if (this.DistanceMaxOffset > 0.0)
        return;
      Debug.LogError((object) ("Consideration " + this.name + " needs DistanceMaxOffset > 0 to evaluate its score!"), (Object) this);
    }
  }
}
