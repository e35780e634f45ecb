/*
 * Asset wrapper that exposes a TacEquipmentCrateData as its instance data and checks its item list
 * during validation.
 */
using Base.Core;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Common.Entities.GameTags;
using System.Linq;
using UnityEngine;
using Dbg = Base.Utils.Dbg;

namespace PhoenixPoint.Tactical.Entities.ActorsInstance
{
    [CreateAssetMenu(fileName = "TacEquipmentCrateDef", menuName = "Defs/Entities/ActorInstance/TacEquipmentCrateDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(TacActorDef))]
    public class TacEquipmentCrateDef : TacActorDef
    {
        public TacEquipmentCrateData Data;

        public override TacActorData InstanceData => Data;

        public override void ValidateObject()
        {
            base.ValidateObject();
            // Logs one error for the whole asset, however many entries are null; Data.Items must
            // be non-null for Any to run.
            if (Data.Items.Any(it => it.ItemDef == null))
            {
                Dbg.Diag.LogError(name + " has null item", this);
            }
        }
    }
}
