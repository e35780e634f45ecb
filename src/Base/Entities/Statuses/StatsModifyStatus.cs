/*
 * A status that adds a list of stat modifications to its component's stats while it is active, and
 * removes the same list when it is unapplied.
 */
using System.Collections.Generic;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;
using UnityEngine.Serialization;

namespace Base.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(Status))]
    public class StatsModifyStatus : Status
    {
        [SerializeMember]
        public List<StatModification> StatModifications;

        public StatsModifyStatusDef ModifyDef => this.Def<StatsModifyStatusDef>();

        public override void OnApply(StatusComponent statusComponent)
        {
            bool wasApplied = Applied;
            base.OnApply(statusComponent);

            // Applied is read before base.OnApply sets it, so the def's list is copied only on the
            // first apply. A status restored with Applied already true re-adds its own serialized
            // list instead.
            if (!wasApplied)
            {
                StatModifications = new List<StatModification>(ModifyDef.StatModifications);
            }

            foreach (StatModification statMod in StatModifications)
            {
                statusComponent.AddStatModification(statMod);
            }
        }

        public override void OnUnapply()
        {
            base.OnUnapply();
            // Relies on OnApply having run, since that set StatusComponent and StatModifications.
            foreach (StatModification statMod in StatModifications)
            {
                StatusComponent.RemoveStatModification(statMod);
            }
        }
    }
}
