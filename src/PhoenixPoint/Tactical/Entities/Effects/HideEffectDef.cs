/*
 * Configuration for the hide effect; its single flag is read inverted when the actor is forgotten.
 */
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "HideEffectDef", menuName = "Defs/Effects/Hide Effect")]
	public class HideEffectDef : EffectDef
	{
		public bool HideFromOwnFaction;
	}
}
