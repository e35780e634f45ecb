/*
 * Volume effect definition adding the faction whose actors the actors-volume effect selects.
 */
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects;

[CreateAssetMenu(fileName = "ActorsVolumeEffectDef", menuName = "Defs/Effects/ActorsVolumeEffect")]
public class ActorsVolumeEffectDef : Base.Entities.Effects.VolumeEffectDef
{
	public TacticalFactionDef TargetFaction;
}
