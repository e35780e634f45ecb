/*
 * Data asset for MorphIntoActorAbility that keeps every spawn setting from SpawnActorAbilityDef
 * and adds one optional status for the morphed actor.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "MorphIntoActorAbilityDef", menuName = "Defs/Abilities/Tactical/SpawnActor/MorphIntoActorAbility")]
  [DontCreateDefaultDefInstance]
  [DefTarget(typeof (MorphIntoActorAbility))]
  [SerializeType(InheritCustomCreateFrom = typeof (SpawnActorAbilityDef))]
  public class MorphIntoActorAbilityDef : SpawnActorAbilityDef
  {
    /// <summary>
    /// May be left null; MorphIntoActorAbility checks for null and then applies no status.
    /// </summary>
    [Header("MorphIntoActorAbilityDef")]
    [Tooltip("Disabling status applied on the actor resulting from the morph.")]
    public TacStatusDef MorphResultStatusDef;
  }
}
