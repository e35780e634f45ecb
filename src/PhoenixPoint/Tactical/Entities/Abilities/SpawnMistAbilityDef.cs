/*
 * Configures SpawnMistAbility: where the mist starts relative to the actor, how many propagation
 * iterations run, the timing of the start and of each batch, and an optional cooldown status
 * applied afterward.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "SpawnMistAbilityDef", menuName = "Defs/Abilities/Tactical/HurtReaction/SpawnMistAbilityDef")]
  [DontCreateDefaultDefInstance]
  [DefTarget(typeof (SpawnMistAbility))]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalHurtReactionAbilityDef))]
  public class SpawnMistAbilityDef : TacticalHurtReactionAbilityDef
  {
    [Header("SpawnMistAbilityDef")]
    [Tooltip("Relative to the position of the actor")]
    public Vector3 SpawnPositionOffset;
    /// <summary>
    /// SpawnMistAbility uses this value plus one as the iteration count.
    /// </summary>
    [Tooltip("Equal to number of propagations")]
    public int HorizontalRadius = 5;
    [Header("Mist spawn visuals")]
    [Tooltip("Delay before the the mist propagation starts. In seconds")]
    public float PropagationsDelay = 3f;
    /// <summary>
    /// The pause after each batch of voxels is converted.
    /// </summary>
    [Tooltip("Time between each propagation in seconds")]
    public float SecondsBetweenPropagations = 0.15f;
    [Tooltip("Optional cooldown status to apply after ability execution")]
    public CooldownStatusDef CooldownStatusDef;
  }
}
