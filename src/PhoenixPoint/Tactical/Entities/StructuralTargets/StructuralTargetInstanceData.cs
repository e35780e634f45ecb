/*
 * Save data for a structural target: the facility id, armor and UI offsets written by
 * RecordInstanceData. It also builds the unit result that StructuralTarget.GenerateUnitResultData
 * forwards to.
 */
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Statuses;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.StructuralTargets
{
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class StructuralTargetInstanceData : TacActorBaseInstanceData, IUnitResultHolder
    {
        public int FacilityID;
        public float Armor;
        public Vector3 UIElementWorldOffset;
        public Vector3 UIElementScreenOffset;

        /// <summary>
        /// Health is included only if the saved stats contain it. Tags are taken first from the
        /// additional tags and then from the def, and duplicates are not removed.
        /// </summary>
        public IUnitResultData GenerateUnitResultData()
        {
            var result = new StructuralTargetResult { FacilityID = FacilityID };
            var health = GetStatusStat(StatModificationTarget.Health);
            if (health != null)
            {
                result.Health = health.GenerateStatResult();
            }

            if (AdditionalGameTags != null)
            {
                result.GameTags.AddRange(AdditionalGameTags);
            }

            if (TacticalActorBaseDef != null)
            {
                result.GameTags.AddRange(TacticalActorBaseDef.GameTags);
            }

            return result;
        }
    }
}
