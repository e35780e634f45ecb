/*
 * Asset definition for the random tag behaviour: a list of tag groups, from each of which
 * TacticalActorRandomTags adds one PossibleTags entry to the actor.
 */
using System.Collections.Generic;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
  [CreateAssetMenu(fileName = "TacticalActorRandomTagsDef", menuName = "Defs/Entities/TacticalActorRandomTagsDef")]
  [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
  public class TacticalActorRandomTagsDef : ObjectDef
  {
    [Tooltip("one tag out of every PossibleTags will be chosen at random and added to the actor")]
    public List<ListWrapper> PossibleTagsList;
    
  }
}
