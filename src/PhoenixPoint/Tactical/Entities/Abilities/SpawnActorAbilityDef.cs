/*
 * Configures SpawnActorAbility: which character to spawn or whether to copy the user, the share of
 * action points the spawn gets, and switches for facing, animation and camera hints.
 * ValidateObject warns about a possible double camera hint and reports an error when the
 * spawned-actor tag is missing.
 */
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  [CreateAssetMenu(fileName = "SpawnActorAbilityDef", menuName = "Defs/Abilities/Tactical/SpawnActor/SpawnActorAbility")]
  [DontCreateDefaultDefInstance]
  [DefTarget(typeof (SpawnActorAbility))]
  [SerializeType(InheritCustomCreateFrom = typeof (TacticalAbilityDef))]
  public class SpawnActorAbilityDef : TacticalAbilityDef
  {
    [Header("SpawnActorAbilityDef")]
    public TacCharacterDef TacCharacterDef;
    [Tooltip("Required for identifying spawned actors when going back to Geoscape!")]
    public Base.Core.ComponentSetDef ActorComponentSetDef;
    public bool UseSelfAsTemplate;
    /// <summary>
    /// The fraction of the spawned actor's maximum action points it starts with.
    /// </summary>
    [Range(0.0f, 1f)]
    public float ActorActionPoints = 1f;
    public bool FacePosition = true;
    public bool PlaySpawningActorAnimation = true;
    public bool OverrideDefaultActionAnimation = true;
    public bool WaitsForActionEnd = true;
    public bool HintCamera;
    public SpawnedActorTagDef SpawnedActorTag;

    public override void ValidateObject()
    {
      base.ValidateObject();
      // TrackWithCamera together with HintCamera can make two AbilityActivated hints.
      if (this.TrackWithCamera && this.HintCamera)
        Debug.LogWarning((object) (this.name + " may send 2 AbilityActivated hints to the camera director!!!"), (UnityEngine.Object) this);
      // The tag is required because OnActorSpawned adds it to every spawned actor.
      if ((bool) (UnityEngine.Object) this.SpawnedActorTag)
        return;
      Debug.LogError((object) (this.name + " requires a SpawnedActorTag!"), (UnityEngine.Object) this);
    }
  }
}
