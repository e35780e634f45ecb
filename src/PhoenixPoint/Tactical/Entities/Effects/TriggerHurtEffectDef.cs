/*
 * Def for TriggerHurtEffect; it carries no settings of its own.
 */
using Base.Defs;
using Base.Entities.Effects;
using Base.Entities.Effects.ApplicationConditions;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{ 
	[SerializeType(InheritCustomCreateFrom = typeof(EffectDef))]
    [CreateAssetMenu(fileName = "TriggerHurtEffectDef", menuName = "Defs/Effects/TriggerHurtEffect")]
    public class TriggerHurtEffectDef : EffectDef
    {
	}
}
