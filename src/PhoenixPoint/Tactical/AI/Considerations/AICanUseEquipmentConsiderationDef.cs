/*
 * Def for the can-use-equipment consideration: the tags to match, and a flag that decides whether
 * usable tagged equipment scores 1 or 0.
 */
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "CanUseEquipment_AIConsiderationDef", menuName = "Defs/AI/Considerations/CanUseEquipment_AIConsiderationDef")]
  [DefTarget(typeof (AICanUseEquipmentConsideration))]
  public class AICanUseEquipmentConsiderationDef : AIConsiderationDef
  {
    public bool CanUse;
    public GameTagDef[] EquipmentTags;
  }
}
