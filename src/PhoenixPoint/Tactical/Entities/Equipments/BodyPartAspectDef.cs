using System;
using System.Collections.Generic;
using System.Linq;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Equipments
{
    // Token: 0x02000402 RID: 1026
    [Serializable]
    [DefTarget(typeof(BodyPartAspect))]
    [CreateAssetMenu(fileName = "BodyPartAspectDef", menuName = "Defs/Entities/BodyPartAspect")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class BodyPartAspectDef : BaseDef
    {
        // Token: 0x06001757 RID: 5975 RVA: 0x0788BA28 File Offset: 0x0788AE28
        public List<StatModification> GetBaseStatModifications()
        {
            // Always six Add modifications with this def as source, zeros included; callers filter
            // them.
            return new List<StatModification>
                {
                    this.GetStatModification(StatModificationTarget.Endurance, this.Endurance),
                    this.GetStatModification(StatModificationTarget.Speed, this.Speed),
                    this.GetStatModification(StatModificationTarget.Willpower, this.WillPower),
                    this.GetStatModification(StatModificationTarget.Perception, this.Perception),
                    this.GetStatModification(StatModificationTarget.Stealth, this.Stealth),
                    this.GetStatModification(StatModificationTarget.Accuracy, this.Accuracy)
                };
        }

        // Token: 0x06001758 RID: 5976 RVA: 0x0001C1CB File Offset: 0x0001A3CB
        private StatModification GetStatModification(StatModificationTarget targetStat, float value)
        {
            // The stat name is the enum member name, so renaming a StatModificationTarget member
            // changes which stat is hit.
            return new StatModification(StatModificationType.Add, targetStat.ToString(), value, this, 0f);
        }

        // Token: 0x06001759 RID: 5977 RVA: 0x0008B338 File Offset: 0x00089538
        public IEnumerable<StatModification> GetNonZeroBaseModifications()
        {
            // Values within 1E-05 of zero are dropped so empty modifications are never added or
            // removed.
            return from s in this.GetBaseStatModifications()
                   where !s.Value.IsZero(1E-05f)
                   select s;
        }

        // Token: 0x04001634 RID: 5684
        public BodyPartGroup Group;

        // Token: 0x04001635 RID: 5685
        public BodyPartType Type;

        // Token: 0x04001636 RID: 5686
        public float BleedValue = 10f;

        // Token: 0x04001637 RID: 5687
        [Header("Stats")]
        public float Endurance;

        // Token: 0x04001638 RID: 5688
        public float Speed;

        // Token: 0x04001639 RID: 5689
        public float WillPower;

        // Token: 0x0400163A RID: 5690
        public float Perception;

        // Token: 0x0400163B RID: 5691
        public float Stealth;

        // Token: 0x0400163C RID: 5692
        public float Accuracy;

        // Token: 0x0400163D RID: 5693
        public ItemStatModification[] StatModifications;
    }
}
