/*
 * Ability def types that resolve on deserialization through BaseDef's GUID lookup; the progression
 * def holds stat requirements, a skill point cost and personal track tags.
 */
using Base.Defs;
using System;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;

namespace Base.Entities.Abilities;

[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
public class AbilityDef : BaseDef
{

}

[SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
public class AbilityCharacterProgressionDef : BaseDef
{
    [Header("Character Progression Requirements")]
    public Int32 RequiredStrength;
    public Int32 RequiredWill;
    public Int32 RequiredSpeed;
    public Int32 SkillPointCost;

    [Header("Personal Track Filter")]
    public GameTagDef[] PersonalTrackTags;
}
