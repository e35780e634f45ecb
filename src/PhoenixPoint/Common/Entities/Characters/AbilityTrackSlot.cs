/*
 * Single level of an ability track: the ability it grants, if any, whether a lower ability is
 * needed first, and a back-link to its owning track.
 */
using System;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Common.Entities.Characters
{
    [Serializable]
    [SerializeType]
    public class AbilityTrackSlot
    {
        /// <summary>
        /// Not serialized; AbilityTrack sets it in its constructor and again after deserialization.
        /// </summary>
        public AbilityTrack AbilityTrack { get; private set; }

        [SerializeMember]
        public TacticalAbilityDef Ability;

        [SerializeMember]
        public bool RequiresPrevAbility;

        public void SetAbilityTrack(AbilityTrack track)
        {
            AbilityTrack = track;
        }
    }
}
