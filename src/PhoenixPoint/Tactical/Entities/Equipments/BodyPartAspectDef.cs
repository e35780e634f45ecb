/*
 * Data asset for a body part: group, type, bleed value, six flat stats and extra stat
 * modifications. The six stats are turned into Add modifications sourced from this def, and the
 * near-zero ones are filtered out before BodyPartAspect applies them.
 */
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
    [Serializable]
    [DefTarget(typeof(BodyPartAspect))]
    [CreateAssetMenu(fileName = "BodyPartAspectDef", menuName = "Defs/Entities/BodyPartAspect")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    public class BodyPartAspectDef : BaseDef
    {
        /// <summary>
        /// Builds a new list on each call with six Add modifications in a fixed order: Endurance,
        /// Speed, Willpower, Perception, Stealth, Accuracy; BleedValue is not among them.
        /// </summary>
        public List<StatModification> GetBaseStatModifications()
        {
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

        /// <summary>
        /// The stat is named by the enum value's string and the modification's source is this def.
        /// </summary>
        private StatModification GetStatModification(StatModificationTarget targetStat, float value)
        {
            return new StatModification(StatModificationType.Add, targetStat.ToString(), value, this, 0f);
        }

        /// <summary>
        /// Keeps only stats whose value is not zero within 1e-5; for example Speed 2 with every
        /// other stat 0 yields a single Speed modification.
        /// </summary>
        public IEnumerable<StatModification> GetNonZeroBaseModifications()
        {
            return from s in this.GetBaseStatModifications()
                   where !s.Value.IsZero(1E-05f)
                   select s;
        }

        public BodyPartGroup Group;

        public BodyPartType Type;

        /// <summary>
        /// Defaults to 10 and is exposed through BodyPartAspect.BleedValue, but it is not part of
        /// the base stat modifications.
        /// </summary>
        public float BleedValue = 10f;

        [Header("Stats")]
        public float Endurance;

        public float Speed;

        public float WillPower;

        public float Perception;

        public float Stealth;

        public float Accuracy;

        /// <summary>
        /// Applied on enable and removed on disable alongside the base stats, except for
        /// CombinationHolder parts.
        /// </summary>
        public ItemStatModification[] StatModifications;
    }
}
