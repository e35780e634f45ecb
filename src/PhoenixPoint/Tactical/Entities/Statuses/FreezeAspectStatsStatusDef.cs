/*
 * Editor asset for the aspect-stat status; it adds nothing to TacStatusDef.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
    [CreateAssetMenu(fileName = "FreezeAspectStatsStatusDef", menuName = "Defs/Statuses/FreezeAspectStatsStatus")]
    public class FreezeAspectStatsStatusDef : TacStatusDef
    {

    }
}
