using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
    /// <summary>
    /// <see cref="PhoenixPoint.Tactical.Entities.Statuses.ShieldDeployedStatus"/> definition.
    /// </summary>
    [SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
    [Base.Defs.DefTarget(typeof(ShieldDeployedStatus))]
    [CreateAssetMenu(fileName = "ShieldDeployedStatusDef", menuName = "Defs/Statuses/ShieldDeployedStatus")]
    public class ShieldDeployedStatusDef : TacStatusDef
    {
    }
}
