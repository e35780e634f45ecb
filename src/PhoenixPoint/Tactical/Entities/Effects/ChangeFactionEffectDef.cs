/*
 * Definition holding the faction that a change-faction effect moves its target into.
 */
using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects;

[CreateAssetMenu(fileName = "ChangeFactionEffectDef", menuName = "Defs/Effects/ChangeFactionEffect")]
public class ChangeFactionEffectDef : Base.Entities.Effects.EffectDef
{
	public PPFactionDef FactionDef;
}
