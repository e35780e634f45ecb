/*
 * Tracks a character's class specializations, ability tracks, learned abilities, skill points and
 * the three base stats. The constructor seeds stats from a stat sheet plus optional generation
 * bonuses, and adds the primary class track and a personal track. It then hooks level-ups so each
 * one grants skill points. That hook lives only in memory, so Init is called again after the
 * object is read from a save. Events and a callback report added abilities, specializations and
 * stat changes to outside listeners.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using PhoenixPoint.Geoscape.Core;
using System.Linq;

namespace PhoenixPoint.Common.Entities.Characters
{
	[SerializeType]
	public class CharacterProgression
	{
		public delegate void AbilityAdded(TacticalAbilityDef ability);
		public delegate void StatModified(CharacterBaseAttribute stat, int prevValue, int newValue);

		[SerializeMember]
		public readonly SpecializationDef MainSpecDef;

		[SerializeMember]
		public int SkillPoints;

		[SerializeMember]
		private SpecializationDef _secondarySpecializationDef;

		[SerializeMember]
		private List<AbilityTrack> _abilityTracks = new List<AbilityTrack>();

		[SerializeMember]
		private List<TacticalAbilityDef> _abilities = new List<TacticalAbilityDef>();

		/// <summary>
		/// Indexed by the integer value of CharacterBaseAttribute, so the constructor's add order
		/// of Strength, Will, Speed must match those values.
		/// </summary>
		[SerializeMember]
		private List<int> _baseStats = new List<int>();

		[SerializeMember]
		public readonly LevelProgression LevelProgression;

		[SerializeMember]
		private BaseStatSheetDef BaseStatSheet;
		public SpecializationDef SecondarySpecDef => _secondarySpecializationDef;

		public IReadOnlyList<AbilityTrack> AbilityTracks => _abilityTracks;

		public IReadOnlyList<TacticalAbilityDef> Abilities => _abilities;

		public CharacterProgression.StatModified StatModifiedCallback { get; set; }

		public event AbilityAdded OnAbilityAdded;
		public event Action<SpecializationDef> OnNewSpecializationAdded;

		public int Strength
		{
			get
			{
				return GetBaseStat(CharacterBaseAttribute.Strength);
			}
			set
			{
				// The setters turn an absolute value into a delta, so assignment is clamped like
				// ModifyBaseStat. With a max of 20, Strength = 25 stores 20.
				ModifyBaseStat(CharacterBaseAttribute.Strength, value - Strength);
			}
		}

		public int Will
		{
			get
			{
				return GetBaseStat(CharacterBaseAttribute.Will);
			}
			set
			{
				ModifyBaseStat(CharacterBaseAttribute.Will, value - Will);
			}
		}

		public int Speed
		{
			get
			{
				return GetBaseStat(CharacterBaseAttribute.Speed);
			}
			set
			{
				ModifyBaseStat(CharacterBaseAttribute.Speed, value - Speed);
			}
		}

		public CharacterProgression(SpecializationDef specializationDef, LevelProgressionDef levelProgression, BaseStatSheetDef baseStatSheetDef, CharacterGenerationParams generationParams = null)
		{
			_baseStats.Clear();
			// Strength is raised by the endurance bonus.
			int enduranceBonus = (generationParams != null) ? generationParams.EnduranceBonus : 0;
			_baseStats.Add(baseStatSheetDef.Strength + enduranceBonus);
			int willBonus = (generationParams != null) ? generationParams.WillBonus : 0;
			_baseStats.Add(baseStatSheetDef.Will + willBonus);
			int speedBonus = (generationParams != null) ? generationParams.SpeedBonus : 0;
			_baseStats.Add(baseStatSheetDef.Speed + speedBonus);
			BaseStatSheet = baseStatSheetDef;
			SkillPoints = levelProgression.InitialSkillpoints;
			LevelProgression = new LevelProgression(levelProgression, 0);
			MainSpecDef = specializationDef;
			AbilityTrack track = new AbilityTrack(specializationDef.AbilityTrack, AbilityTrackSource.PrimaryClass);
			// The primary class track learns its level 1 ability at once; the personal track
			// learns nothing up front.
			AddNewAbilityTrack(track, learnFirstAbility: true);
			AbilityTrack personalAbilityTrack = AbilityTrack.CreatePersonalAbilityTrack(new GameTagDef[0], levelProgression.MaxLevel, baseStatSheetDef.PersonalAbilitiesCount);
			AddNewAbilityTrack(personalAbilityTrack, learnFirstAbility: false);
			Init();
		}

		private void Init()
		{
			// Each level up adds SkillpointsPerLevel through OnLevelUp.
			LevelProgression.LevelUpCallback = OnLevelUp;
		}

		private CharacterProgression()
		{
		}

		private void OnLevelUp(int newLevel)
		{
			SkillPoints += LevelProgression.Def.SkillpointsPerLevel;
		}

		public List<ClassTagDef> GetClassTags()
		{
			List<ClassTagDef> classTags = new List<ClassTagDef>();
			classTags.Add(MainSpecDef.ClassTag);
			if (SecondarySpecDef != null)
			{
				classTags.Add(SecondarySpecDef.ClassTag);
			}
			return classTags;
		}

		public void AddSecondaryClass(SpecializationDef specDef)
		{
			// Throws if a secondary class is already set or it equals the main class; otherwise it
			// adds the new track, learns its level 1 ability and raises OnNewSpecializationAdded.
			if ((bool)SecondarySpecDef)
			{
				throw new Exception("Secondary class already learned!");
			}
			if (MainSpecDef == specDef)
			{
				throw new Exception("Main class and secondary class cannot be same!");
			}
			_secondarySpecializationDef = specDef;
			AbilityTrack track = new AbilityTrack(specDef.AbilityTrack, AbilityTrackSource.SecondaryClass);
			AddNewAbilityTrack(track, learnFirstAbility: true);
			OnNewSpecializationAdded?.Invoke(_secondarySpecializationDef);
		}

		public void AddAbility(TacticalAbilityDef ability)
		{
			if (ability == null)
			{
				throw new ArgumentNullException("ability");
			}
			// There is no duplicate check, so callers test with CanLearnAbility first.
			_abilities.Add(ability);
			OnAbilityAdded?.Invoke(ability);
		}

		public void LearnAbility(AbilityTrackSlot abilitySlot)
		{
			_ = abilitySlot.AbilityTrack;
			// Adds the slot's ability without checking requirements and without spending skill
			// points.
			AddAbility(abilitySlot.Ability);
		}

		public bool CanLearnAbility(AbilityTrackSlot abilitySlot, int currentStrength, int currentWill, int currentSpeed)
		{
			AbilityTrack abilityTrack = abilitySlot.AbilityTrack;
			if (abilityTrack == null)
			{
				return false;
			}
			// Fails if the slot is not open at the current level, if its required slot's ability
			// is unlearned, or if this ability is already learned.
			if (!abilityTrack.IsAbilitySlotAvailable(abilitySlot, LevelProgression.Level))
			{
				return false;
			}
			AbilityTrackSlot requiredAbilitySlot = abilityTrack.GetRequiredAbilitySlot(abilitySlot);
			if (requiredAbilitySlot != null && !_abilities.Contains(requiredAbilitySlot.Ability))
			{
				return false;
			}
			TacticalAbilityDef item = abilitySlot.Ability;
			return !Abilities.Contains(item);
		}

		public int GetBaseStat(CharacterBaseAttribute stat)
		{
			return _baseStats[(int)stat];
		}

		public void ModifyBaseStat(CharacterBaseAttribute stat, int amount)
		{
			if (amount == 0)
			{
				return;
			}
			int maxAttribute = BaseStatSheet.GetMaxAttribute(stat);
			int prevValue = _baseStats[(int)stat];
			int newValue = prevValue;
			newValue += amount;
			// Clamped to the range 0 to the stat's max. For example, a value of 18 with max 20 and
			// amount +5 becomes 20. The callback still fires whenever amount is non-zero, even if
			// clamping leaves the value unchanged.
			newValue = Mathf.Clamp(newValue, 0, maxAttribute);
			_baseStats[(int)stat] = newValue;
			this.StatModifiedCallback?.Invoke(stat, prevValue, newValue);
		}

		public bool CanModifyBaseStat(CharacterBaseAttribute stat, int toValue)
		{
			int maxAttribute = BaseStatSheet.GetMaxAttribute(stat);
			if (toValue < 0 || toValue > maxAttribute)
			{
				return false;
			}
			return true;
		}

		public int GetMaxBaseStat(CharacterBaseAttribute stat)
		{
			return BaseStatSheet.GetMaxAttribute(stat);
		}

		public int GetBaseStatCost(CharacterBaseAttribute stat, int forValue)
		{
			int result;
			switch (stat)
			{
			case CharacterBaseAttribute.Strength:
			case CharacterBaseAttribute.Speed:
				// A positive forValue costs half of it, rounded down, so 7 costs 3. Zero or less
				// costs half the current value plus one, so a current value of 10 costs 6.
				result = (forValue > 0) ? (forValue / 2) : (GetBaseStat(stat) / 2 + 1);
				break;
			case CharacterBaseAttribute.Will:
				// Will costs forValue itself when it is 0 or more; a negative value costs the
				// current Will plus one.
				result = ((forValue > -1) ? forValue : (GetBaseStat(stat) + 1));
				break;
			default:
				throw new NotSupportedException();
			}
			return result;
		}

		public int GetAbilitySlotCost(AbilityTrackSlot slot)
		{
			return slot.Ability.CharacterProgressionData.SkillPointCost;
		}

		private void AddNewAbilityTrack(AbilityTrack track, bool learnFirstAbility)
		{
			_abilityTracks.Add(track);
			if (learnFirstAbility)
			{
				AbilityTrackSlot abilitySlotForLevel = track.GetAbilitySlotForLevel(1);
				// A track with no slot or no ability at level 1 adds nothing.
				if (abilitySlotForLevel?.Ability != null)
				{
					AddAbility(abilitySlotForLevel.Ability);
				}
			}
		}

		public IEnumerable<SpecializationDef> GetSpecializations()
		{
			List<SpecializationDef> specializations = new List<SpecializationDef>();
			// The main specialization always comes first, followed by the secondary one if it is
			// set.
			specializations.Add(MainSpecDef);
			if (SecondarySpecDef != null)
			{
				specializations.Add(SecondarySpecDef);
			}
			return specializations;
		}

		[SerializeCallback(Kind = SerializationCallback.PostRead)]
		private void OnDeserialized(SerializedObjectData serObj)
		{
			// Restores the level-up hook after the object is read from a save.
			Init();
		}
	}
}
