using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Entities;
using Base.Entities.Statuses;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Common.Entities
{
	/// <summary>
	/// A character's stats, registered in its owner's stats repository under the names of
	/// <see cref="StatModificationTarget"/>, so modifications find them by name. The base
	/// attributes (Endurance, Willpower, Speed) bound the point stats: health and carry weight
	/// grow with Endurance, will points with Willpower and action points with Speed.
	/// </summary>
	public class CharacterStats : StatHolder
	{
		public readonly StatusStat Endurance = new StatusStat();
		public readonly StatusStat Willpower = new StatusStat();
		public readonly StatusStat Speed = new StatusStat();
		public readonly StatusStat CarryWeight = new StatusStat();
		public readonly StatusStat WillPoints = new StatusStat();
		public readonly StatusStat ActionPoints = new StatusStat();
		public readonly BaseStat Perception = new BaseStat();
		public readonly BaseStat HearingRange = new BaseStat();
		public readonly BaseStat Stealth = new BaseStat();
		public readonly BaseStat Accuracy = new BaseStat();
		public readonly BaseStat BonusHealValue = new BaseStat();
		public readonly BaseStat BonusAttackDamage = new BaseStat();
		public readonly BaseStat BonusAttackRange = new BaseStat();
		public readonly BaseStat BonusProjectilesPerShot = new BaseStat();
		public readonly BaseStat BonusProficiencyAccuracy = new BaseStat();

		private readonly StatHolder _owner;
		private readonly StatsRepo _statsRepo;

		/// <summary>
		/// The owner's own health stat, registered by the owner.
		/// </summary>
		public StatusStat Health => _statsRepo.GetStat(StatModificationTarget.Health.ToString(), _owner) as StatusStat;

		public CharacterStats(StatHolder owner, StatsRepo statsRepo)
		{
			_owner = owner;
			_statsRepo = statsRepo;
			this.RegisterStats(statsRepo, null, owner);

			foreach (StatusStat pointStat in new[] { CarryWeight, WillPoints, ActionPoints })
			{
				pointStat.SetMin(0f, false);
			}
		}

		public BaseStat TryGetStat(StatModificationTarget target)
		{
			return _statsRepo.GetStat(target.ToString(), _owner);
		}

		public BaseStat TryGetStat(BonusStatTarget target)
		{
			return _statsRepo.GetStat(target.ToString(), _owner);
		}

		/// <summary>
		/// Tactical setup: the base attributes start at zero, with no maximum, and gain from the
		/// body parts as they attach. Perception starts at the perception range when that range is finite.
		/// </summary>
		public void InitStats(TacticalActorDef actorDef, PerceptionComponentDef perceptionDef)
		{
			SetBaseCharacterStatsBaseValues(0, 0, 0);
			float perceptionRange = perceptionDef != null ? perceptionDef.PerceptionRange : 0f;
			Perception.Value.BaseValue = float.IsInfinity(perceptionRange) ? 0f : perceptionRange;
			Perception.ReapplyModifications();
			SetCompositePointStatsBounds(actorDef);
			WillPoints.SetToMax();
			ActionPoints.SetToMax();
		}

		/// <summary>
		/// Geoscape setup: the stats are rebuilt from the bonus attributes of the character's
		/// progression (the base values), and the modifications of the body parts and the passive
		/// modifiers. The body parts' modifications are those that the tactical body parts add and
		/// take back when one is lost, so the deployed stats carry them.
		/// </summary>
		public void InitStats(ComponentSetDef template, List<BodyPartAspectDef> bodyParts, IEnumerable<PassiveModifierAbilityDef> passiveModifiers, BaseCharacterStats? bonusStats)
		{
			foreach (BaseStat stat in this.GetStats(_statsRepo))
			{
				stat.Modifications.Clear();
				stat.Value = default;
			}

			IEnumerable<StatModification> bodyPartModifications = bodyParts.SelectMany(b => b.GetNonZeroBaseModifications().Concat(b.StatModifications.Select(m => m.GetStatModification(b))));
			foreach (StatModification modification in bodyPartModifications.Concat(passiveModifiers.SelectMany(a => a.StatModifications.Select(m => m.GetStatModification(a)))))
			{
				_statsRepo.GetStat(modification.StatName, _owner)?.AddStatModification(modification);
			}

			BaseCharacterStats bonus = bonusStats ?? default;
			SetFullAttribute(Endurance, bonus.Endurance);
			SetFullAttribute(Willpower, bonus.Willpower);
			SetFullAttribute(Speed, bonus.Speed);

			SetCompositePointStatsBounds(template.GetComponentDef<TacticalActorDef>());
			WillPoints.SetToMax();
			ActionPoints.SetToMax();
		}

		/// <summary>
		/// Sets the attribute's base value; its modifications stay on top of it.
		/// </summary>
		private static void SetAttribute(StatusStat attribute, float baseValue)
		{
			attribute.Value.BaseValue = baseValue;
			attribute.ReapplyModifications();
		}

		/// <summary>
		/// Sets the base value and makes the modified value the attribute's maximum, which it
		/// starts at; lowering it later (e.g. by fatigue) leaves the maximum.
		/// </summary>
		private static void SetFullAttribute(StatusStat attribute, float baseValue)
		{
			attribute.SetMax(float.PositiveInfinity, false);
			SetAttribute(attribute, baseValue);
			attribute.SetMax(attribute.Value.EndValue, false);
			attribute.SetToMax();
		}

		/// <summary>
		/// Restores the base attributes, as saved.
		/// </summary>
		public void SetBaseCharacterStatsBaseValues(int endurance, int willpower, int speed)
		{
			SetAttribute(Endurance, endurance);
			SetAttribute(Willpower, willpower);
			SetAttribute(Speed, speed);
		}

		public void SetCompositePointStatsBounds(TacticalActorBaseDef actorDef)
		{
			var tacticalActorDef = actorDef as TacticalActorDef;
			float enduranceToCarryWeight = tacticalActorDef != null ? tacticalActorDef.EnduranceToCarryWeightMultiplier : 1f;
			float overchargeMultiplier = tacticalActorDef != null ? tacticalActorDef.WillPointsOverchargeCapacityMultiplier : 1f;
			SetCompositePointStatsBounds(actorDef.EnduranceToHealthMultiplier, actorDef.Toughness, enduranceToCarryWeight, (float)Willpower * overchargeMultiplier);
		}

		/// <summary>
		/// Health reaches toughness plus endurance times its multiplier, carry weight endurance
		/// times its multiplier, will points the willpower (overcharged up to the given capacity)
		/// and action points the speed. Example: toughness 10, endurance 12 and multiplier 10 give
		/// a health maximum of 130.
		/// </summary>
		public void SetCompositePointStatsBounds(float enduranceToHealthMultiplier, int toughness, float enduranceToCarryWeightMultiplier, float willpowerOverchargeCapacity)
		{
			float endurance = Endurance;
			Health?.SetMax(toughness + endurance * enduranceToHealthMultiplier);
			CarryWeight.SetMax(endurance * enduranceToCarryWeightMultiplier);
			WillPoints.SetMax(Willpower);
			WillPoints.SetOverchargeCapacity(willpowerOverchargeCapacity);
			ActionPoints.SetMax(Speed);
		}
	}
}
