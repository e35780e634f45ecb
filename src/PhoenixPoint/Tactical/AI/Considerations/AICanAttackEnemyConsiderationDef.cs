/*
 * Def asset, made from the editor menu, that configures the can-attack consideration.
 */
using Base.AI.Defs;
using Base.Defs;
using Base.Eventus;
using Base.UI.MessageBox;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "CanAttackEnemy_AIConsiderationDef", menuName = "Defs/AI/Considerations/CanAttackEnemy_AIConsiderationDef")]
  [DefTarget(typeof (AICanAttackEnemyConsideration))]
  public class AICanAttackEnemyConsiderationDef : AIConsiderationDef
  {
    /// <summary>
    /// True scores 1 when a shot is possible; false inverts this to favour positions with no shot.
    /// </summary>
    public bool CanAttack = true;
  }
}
