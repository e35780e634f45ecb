/*
 * Asset definition for the tactical status component; it adds no fields to the status component
 * definition.
 */
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Statuses;

[CreateAssetMenu(fileName = "TacStatusComponentDef", menuName = "Defs/Entities/TacStatusComponent")]
[SerializeType(InheritCustomCreateFrom = typeof(Base.Defs.BaseDef))]
public class TacStatusComponentDef : Base.Entities.Statuses.StatusComponentDef
{
}
