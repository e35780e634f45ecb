/*
 * Def listing the child status defs that a MultiStatus instantiates.
 */
using Base.Serialization.General;
using UnityEngine;
using UnityEngine.Serialization;

namespace Base.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(StatusDef))]
    [CreateAssetMenu(fileName = "MultiStatusDef", menuName = "Defs/Statuses/MultiStatus")]
    public class MultiStatusDef : StatusDef
    {
        /// <summary>
        /// Data serialized under the field name Effects loads into Statuses.
        /// </summary>
        [FormerlySerializedAs("Effects")]
        public StatusDef[] Statuses;

        protected void OnEnable()
        {
            base.OnEnable();

            // Guarantees a non-null array, so the child list can be built from it.
            if (Statuses == null)
            {
                Statuses = new StatusDef[0];
            }
        }
    }
}
