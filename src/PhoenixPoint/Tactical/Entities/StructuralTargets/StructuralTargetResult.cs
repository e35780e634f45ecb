/*
 * Outcome record for a structural target, holding its facility id, health result and game tags.
 * Aliveness is judged from health alone.
 */
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class StructuralTargetResult : IUnitResultData
    {
        public int FacilityID;

        public bool IsAlive
        {
            // Any health above zero counts as alive; exactly 0 is dead.
            get { return Health.Value > 0; }
        }

        /// <summary>
        /// Names the health result after the Health enum member and starts with an empty tag list,
        /// so GenerateUnitResultData can add tags straight away.
        /// </summary>
        public StructuralTargetResult()
        {
            Health = new StatResult { Name = StatModificationTarget.Health.ToString() };
            GameTags = new List<GameTagDef>();
        }

        public StatResult Health;
        public List<GameTagDef> GameTags;
    }
}
