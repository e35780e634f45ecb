/*
 * Serialized definition asset holding a tactical actor's faction, substance tag, game tags,
 * toughness, endurance-to-health ratio and the will points its death is worth. CreateInstanceData
 * gives each actor built from it a TacActorBaseInstanceData.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Base.Defs;
using Base.Entities;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;

namespace PhoenixPoint.Tactical.Entities
{
  [CreateAssetMenu(fileName = "TacticalActorBaseDef", menuName = "Defs/Entities/TacticalActorBase")]
  public class TacticalActorBaseDef : ActorComponentDef
  {
    public PPFactionDef FactionDef;
    public SubstanceTypeTagDef SubstanceTypeTag;
    public GameTagsList GameTags;

    /// <summary>
    /// FormerlySerializedAs makes assets saved under the old field name Health load that value into
    /// Toughness.
    /// </summary>
    [FormerlySerializedAs("Health")]
    public int Toughness;

    [Tooltip("How many points of health per point of endurance.")]
    public float EnduranceToHealthMultiplier = 10.0f;

    [Tooltip("Will points which will be added/subtracted on this actor's death")]
    public int WillPointWorth;

    public override ActorInstanceData CreateInstanceData()
    {
      return (ActorInstanceData) new TacActorBaseInstanceData();
    }
  }
}
