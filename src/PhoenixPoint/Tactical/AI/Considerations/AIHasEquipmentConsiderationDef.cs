/*
 * Def for the has-equipment consideration: the tags that count as a match, and a flag that flips
 * the 1 or 0 result.
 */
using Base.AI.Defs;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  [CreateAssetMenu(fileName = "HasEquipment_AIConsiderationDef", menuName = "Defs/AI/Considerations/HasEquipment_AIConsiderationDef")]
  [DefTarget(typeof (AIHasEquipmentConsideration))]
  public class AIHasEquipmentConsiderationDef : AIConsiderationDef
  {
    public GameTagDef[] EquipmentTags;
    public bool InvertResult;
  }
}
