/*
 * An empty asset type that acts as the def of StatusComponent, created from the editor menu.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;

namespace Base.Entities.Statuses
{
    [CreateAssetMenu(fileName = "StatusComponentDef", menuName = "Defs/Entities/StatusComponent")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class StatusComponentDef : ObjectDef
    {
    }
}
