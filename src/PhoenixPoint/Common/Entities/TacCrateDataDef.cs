/*
 * Holds the settings for tactical equipment crates: how they are deployed and how many items they
 * contain.
 */
using Base.Serialization.General;
using Base.Utils;
using UnityEngine;
using Base.Defs;
using PhoenixPoint.Common.Levels.ActorDeployment;

namespace PhoenixPoint.Common.Entities
{
    [CreateAssetMenu(fileName = "TacCrateDataDef", menuName = "Defs/Entities/Crate Data Template")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef),
        Embedded = true,
        PreviousFullNames = new[] { "Code.PhoenixPoint.Common.Entities.TacCrateDataDef" })]
    public class TacCrateDataDef : BaseDef
    {
        public ActorDeployData EquipmentCratesDeployData;
        // Defaults to a range from 1 to 3.
        public RangeDataInt ItemRange = new RangeDataInt(1, 3);
    }
}
