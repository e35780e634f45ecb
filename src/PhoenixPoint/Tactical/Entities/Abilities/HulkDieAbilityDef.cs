/*
 * Def data for HulkDieAbility: the component set that is spawned as the item container, and the
 * two animation events that time the death effect and the spawn.
 */
using Base.Core;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Defs;
using UnityEngine;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Entities;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Defs class defining metadata for HulkDieAbility.
  /// </summary>
  [CreateAssetMenu(fileName = "HulkDieAbilityDef", menuName = "Defs/Abilities/Tactical/Die/HulkDie/")]
  [DefTarget(typeof(HulkDieAbility))]
  [SerializeType(InheritCustomCreateFrom = typeof(DieAbilityDef))]
  public class HulkDieAbilityDef : DieAbilityDef
  {
    /// <summary>
    /// Spawned as an ItemContainer unless DestroyItems is set.
    /// </summary>
    [Header("HulkDieAbilityDef")]
    public ComponentSetDef Hulk;

    /// <summary>
    /// When this is false, or either event name is empty, no death animation plays and the effect
    /// spawns right after the items drop.
    /// </summary>
    public bool PlayDeathAnimation;

    [Tooltip("Event which spawns effect if PlayDeathAnimation is checked.\nCode assumes it will be played first!")]
    public string EffectAnimationEventName;

    [Tooltip("The name of the event at which the hulk will be spawned if PlayDeathAnimation is checked.\nCode assumes it will be played second!")]
    public string HulkSpawnAnimationEventName;
  }
}
