/*
 * Abstract base for tactical actor defs: each subclass supplies its instance data through
 * InstanceData, alongside default deployment tags and a spawn command id.
 */
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using Base.Serialization.General;
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities {
  [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
  public abstract class TacActorDef : BaseDef {
    public abstract TacActorData InstanceData { get; }

    public ActorDeploymentTagDef[] DefaultDeploymentTags;

    public string SpawnCommandId;
  }
}
