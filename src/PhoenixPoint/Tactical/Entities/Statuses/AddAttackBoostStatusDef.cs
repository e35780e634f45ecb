/*
 * Def for AddAttackBoostStatus: damage keyword pairs added while it is applied, statuses applied
 * alongside it, and how many attacks the boost lasts, which defaults to 1.
 */
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatusDef))]
  [CreateAssetMenu(fileName = "AddAttackBoostStatusDef", menuName = "Defs/Statuses/AddAttackBoostStatus")]
  public class AddAttackBoostStatusDef : TacStatusDef
  {
    public DamageKeywordPair[] DamageKeywordPairs;
    public TacStatusDef[] AdditionalStatusesToApply;
    [Header("Attack Boost Status")]
    [Tooltip("If <= 0 attack boost lasts as long as the status")]
    public int NumberOfAttacks = 1;
  }
}
