/*
 * Kill rewards as fractions from 0 to 1 of the receiver's max action points and of the victim's
 * max health, where zero disables each one. A flag chooses whether the report's killer (the
 * default) or the effect target's actor receives them.
 */
using Base.Entities.Effects;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Effects
{
	[CreateAssetMenu(fileName = "ProcessDeathReportEffectDef", menuName = "Defs/Effects/ProcessDeathReportEffect")]
	public class ProcessDeathReportEffectDef : EffectDef
	{
		[Tooltip("Restores percentage of AP on kill.")]
		[Range(0f, 1f)]
		public float RestoreActionPointsFraction;

		[Tooltip("Heals the killer for percentage of victim's starting max HP (Endurance.Max).")]
		[Range(0f, 1f)]
		public float DevourPortionOfVictimMaxHP;

		[Tooltip("True - AP/HP will be given to killer from DeathReport.\n" +
				 "False - AP/HP will be given to the Actor from EffectTarget. ")]
		public bool TargetDeathReportKiller = true;
	}
}
