/*
 * Data asset that holds the slot array an AbilityTrack is built from; that track keeps and shares
 * these slot objects.
 */
using Base.Core;
using Base.Defs;
using Base.Serialization;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace PhoenixPoint.Common.Entities.Characters
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    [CreateAssetMenu(fileName = "AbilityTrackDef", menuName = "Defs/Entities/AbilityTrackDef")]
    public class AbilityTrackDef : BaseDef
    {
        public AbilityTrackSlot[] AbilitiesByLevel;
    }
}
