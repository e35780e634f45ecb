/*
 * Asset data for a status: a name used for case-insensitive lookups, and a duration whose default,
 * infinity, keeps the status until it is unapplied.
 */
using Base.Defs;
using Base.Serialization.General;
using UnityEngine;
using UnityEngine.Serialization;

namespace Base.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "StatusDef", menuName = "Defs/Statuses/Status")]
    public class StatusDef : BaseDef
    {
        /// <summary>
        /// Keeps values saved under the old field name "Name" loading into EffectName.
        /// </summary>
        [FormerlySerializedAs("Name")]
        public string EffectName;
        public float Duration = float.PositiveInfinity;
    }
}
