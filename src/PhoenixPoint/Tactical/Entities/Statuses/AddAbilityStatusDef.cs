/*
 * Def for AddAbilityStatus: the ability to grant and whether the status should drop itself when
 * the actor already owns that ability.
 */
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
  [SerializeType(InheritCustomCreateFrom = typeof (TacStatusDef))]
  [CreateAssetMenu(fileName = "AddAbilityStatusDef", menuName = "Defs/Statuses/AddAbilityStatus")]
  public class AddAbilityStatusDef : TacStatusDef
  {
    [Header("Add Ability Status")]
    public TacticalAbilityDef AbilityDef;
    [Tooltip("Status will not be applied if ability is found in actor")]
    public bool UnapplyIfAbilityExists;
  }
}
