/*
 * Asset def listing the stat modifications that a StatsModifyStatus copies on its first apply.
 * OnEnable replaces a null list with an empty one, so that copy never starts from null.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using System.Collections.Generic;
using UnityEngine;

namespace Base.Entities.Statuses
{
    [CreateAssetMenu(fileName = "StatsModifyStatusDef", menuName = "Defs/Statuses/StatsModifyStatus")]
    [SerializeType(InheritCustomCreateFrom = typeof(StatusDef))]
    public class StatsModifyStatusDef : StatusDef
    {
        public List<StatModification> StatModifications;

        protected void OnEnable()
        {
            base.OnEnable();

            if (StatModifications == null)
            {
                StatModifications = new List<StatModification>();
            }
        }
    }
}
