/*
 * Adds a switch that lets StartPreparingShootAbility turn the actor toward its target before
 * preparing.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "StartPreparingShootAbilityDef", menuName = "Defs/Abilities/Tactical/HurtReaction/StartPreparingShootAbility")]
  [SerializeType(InheritCustomCreateFrom = typeof (StartPreparingAbilityDef))]
  public class StartPreparingShootAbilityDef : StartPreparingAbilityDef
  {
    public bool DoFacing;
  }
}
