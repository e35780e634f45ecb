/*
 * On first apply, raises an actor's willpower and speed maxima by the def's coefficients and adds
 * the same amount to the current value within bounds. Each stat gets a MultiplyMax modification
 * and a matching AddRestrictedToBounds one, both sourced to the status. On unapply, both are
 * removed by source and a shield-buff-disabled sound event is raised.
 */
using Base.Defs;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.Utils.Maths;
using UnityEngine;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Tactical.Entities.Statuses
{
	[SerializeType(InheritCustomCreateFrom = typeof(TacStatus))]
	public class FrenzyStatus : TacStatus
	{
		private FrenzyStatusDef FrenzyStatusDef => (FrenzyStatusDef)BaseDef;

		public override void OnApply(StatusComponent statusComponent)
		{
			bool isAlreadyApplied = Applied;
			base.OnApply(statusComponent);
			if (isAlreadyApplied)
			{
				return;
			}
			ShowStatusNotification();
			// A zero coefficient skips the stat, so no modifications are added for it.
			if (!Utl.IsZero(FrenzyStatusDef.WillpowerCoefficient))
			{
				float maxMultiplier = 1f + FrenzyStatusDef.WillpowerCoefficient;
				ModifyStat(TacticalActor.CharacterStats.Willpower, maxMultiplier);
			}
			if (!Utl.IsZero(FrenzyStatusDef.SpeedCoefficient))
			{
				float maxMultiplier = 1f + FrenzyStatusDef.SpeedCoefficient;
				ModifyStat(TacticalActor.CharacterStats.Speed, maxMultiplier);
			}
		}

		private void ModifyStat(StatusStat stat, float maxMultiplier)
		{
			StatModification multiplyMaxMod = GetStatModification(stat, StatModificationType.MultiplyMax, maxMultiplier);
			stat.AddStatModification(multiplyMaxMod);
			// The added amount equals the rise in the maximum. Example: max 10 and coefficient 0.2
			// give a multiplier of 1.2, so +2 to the maximum and +2 to the current value.
			stat.AddStatModification(GetStatModification(stat, StatModificationType.AddRestrictedToBounds, multiplyMaxMod.GetApplicationValue()));
		}

		public override void OnUnapply()
		{
			base.OnUnapply();
			TacticalActor.CharacterStats.Willpower.RemoveStatModificationsWithSource(this);
			TacticalActor.CharacterStats.Speed.RemoveStatModificationsWithSource(this);
			SharedData sharedDataFromGame = SharedData.GetSharedDataFromGame();
			Eventus.TacticalEventDef shieldBuffDisabledEventDef = sharedDataFromGame.SharedSoundEvents.ShieldBuffDisabled;
			TacticalActor.TacActorEventusComponent.RaiseEvent(shieldBuffDisabledEventDef);
		}

		private StatModification GetStatModification(StatusStat stat, StatModificationType type, float val)
		{
			// Only MultiplyMax gets a computed application value; other types use val as given.
			float appVal = type == StatModificationType.MultiplyMax ? GetMultipliedMaxApplicationValue(stat, val) : val;
			return new StatModification(type, stat.Name, val, this, appVal);
		}

		private float GetMultipliedMaxApplicationValue(StatusStat stat, float maxMultiplier)
		{
			// The increase is rounded with the stat's own rounding mode; multipliers below 1 log
			// an error and apply 0.
			if (Utl.GreaterThanOrEqualTo(maxMultiplier, 1f))
			{
				return BaseStat.RoundUsingMode((float)stat.Max * (maxMultiplier - 1f), stat.RoundingMode);
			}
			Debug.LogError($"{FrenzyStatusDef} attached to {TacticalActor} received an faulty Max multiplier ({maxMultiplier}) for stat {stat.Name}!");
			return 0f;
		}
	}

	[SerializeType(InheritCustomCreateFrom = typeof(TacStatusDef))]
	[CreateAssetMenu(fileName = "FrenzyStatusDef", menuName = "Defs/Statuses/FrenzyStatus")]
	[DontCreateDefaultDefInstance]
	public class FrenzyStatusDef : TacStatusDef
	{
		[Min(0.0f)]
		[Header("Increase Willpower by coefficient:")]
		public float WillpowerCoefficient;

		[Min(0.0f)]
		[Header("Increase Speed by coefficient:")]
		public float SpeedCoefficient;
	}
}
