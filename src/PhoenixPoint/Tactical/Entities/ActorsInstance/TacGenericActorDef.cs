/*
 * Asset that holds a plain TacActorData and returns it as its instance data, with no extra
 * validation or component changes.
 */
using Base.Core;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.ActorsInstance
{
    [CreateAssetMenu(fileName = "TacActorDef", menuName = "Defs/Entities/ActorInstance/TacActorDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacActorDef))]
    public class TacGenericActorDef : TacActorDef
    {
        public TacActorData Data;

        public override TacActorData InstanceData => Data;
    }
}
