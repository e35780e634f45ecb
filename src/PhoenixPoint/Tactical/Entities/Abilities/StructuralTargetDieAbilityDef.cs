/*
 * Gives StructuralTargetDieAbility the explosion force it uses for points without a positive force
 * and for roots without explosion points.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "StructuralTargetDieAbilityDef", menuName = "Defs/Abilities/Tactical/Die/StructuralTargetDie")]
  [SerializeType(InheritCustomCreateFrom = typeof (DieAbilityDef))]
  public class StructuralTargetDieAbilityDef : DieAbilityDef
  {
    [Header("Structural Target")]
    public float DefaultExplosionForce;
  }
}
