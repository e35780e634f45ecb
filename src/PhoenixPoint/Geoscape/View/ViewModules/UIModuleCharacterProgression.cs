/*
 * Runs the character progression screen. It shows a soldier's name, class, experience, point
 * totals and three base stats, lets the player raise or lower those stats before committing, and
 * lays out the primary, secondary and personal ability tracks. Stat changes stay pending in the
 * _current fields, are bounded by the _starting snapshots, and reach the character only when
 * CommitStatChanges runs, which BuyAbility and ChoseSecondSpecialization both call. Costs come
 * first from the soldier's points and then from the faction pool, and refunds refill the faction
 * pool up to its starting amount before going back to the soldier. Slot clicks only record a
 * choice and raise a callback, and each change redraws the stat panel and the tracks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base.Entities.Statuses;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.View.ViewControllers;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
	/// <summary>
	/// _character is null until SetCharacterProgression runs, so every refresh and click handler
	/// assumes that call has already happened.
	/// </summary>
	public class UIModuleCharacterProgression : UIModuleBehavior
	{
		/// <summary>
		/// Level progression definition of the current character; it supplies the
		/// second-specialization level and its skill-point cost.
		/// </summary>
		private LevelProgressionDef ProgressionDef
		{
			get
			{
				return this._character.LevelProgression.Def;
			}
		}

		/// <summary>
		/// Wires the six stat buttons and the close button, then gathers the skill entry elements
		/// already placed under each track container. Those lists are later indexed by level minus
		/// one, so each container's child order must follow level order.
		/// </summary>
		private void Awake()
		{
			this._primaryClassSkillElements = new List<AbilityTrackSkillEntryElement>();
			this._secondaryClassSkillElements = new List<AbilityTrackSkillEntryElement>();
			this._personalTraitSkillElements = new List<AbilityTrackSkillEntryElement>();
			this.DecreaseStrengthStatButton.BaseButton.onClick.AddListener(delegate()
			{
				this.ChangeStrengthStat(false);
			});
			this.IncreaseStrengthStatButton.BaseButton.onClick.AddListener(delegate()
			{
				this.ChangeStrengthStat(true);
			});
			this.DecreaseWillStatButton.BaseButton.onClick.AddListener(delegate()
			{
				this.ChangeWillStat(false);
			});
			this.IncreaseWillStatButton.BaseButton.onClick.AddListener(delegate()
			{
				this.ChangeWillStat(true);
			});
			this.DecreaseSpeedStatButton.BaseButton.onClick.AddListener(delegate()
			{
				this.ChangeSpeedStat(false);
			});
			this.IncreaseSpeedStatButton.BaseButton.onClick.AddListener(delegate()
			{
				this.ChangeSpeedStat(true);
			});
			this.CloseButton.PointerClicked += this.OnCloseButtonClicked;
			this.AddSkillElement(this.PrimaryClassContainer, this._primaryClassSkillElements);
			this.AddSkillElement(this.SecondaryClassContainer, this._secondaryClassSkillElements);
			this.AddSkillElement(this.PersonalTrackContainer, this._personalTraitSkillElements);
		}

		/// <summary>
		/// Every child of the container is treated as a skill entry and is expected to carry an
		/// AbilityTrackSkillEntryElement; its click, enter and exit events are routed to this
		/// module before it is appended in child order.
		/// </summary>
		private void AddSkillElement(GameObject abilityTrackContainer, List<AbilityTrackSkillEntryElement> entryCollection)
		{
			IEnumerator enumerator = abilityTrackContainer.transform.GetEnumerator();
			{
				while (enumerator.MoveNext())
				{
					AbilityTrackSkillEntryElement skillEntry = ((Transform)enumerator.Current).gameObject.GetComponent<AbilityTrackSkillEntryElement>();
					skillEntry.TrackSlotPointerClick += this.OnTrackSlotPointerClicked;
					skillEntry.TrackSlotPointerEnter += this.OnTrackSlotPointerEnter;
					skillEntry.TrackSlotPointerExit += this.OnTrackSlotPointerExit;
					entryCollection.Add(skillEntry);
				}
			}
		}

		/// <summary>
		/// Destroys every child of the given object. Object.Destroy takes effect at the end of the
		/// frame, so enumerating the children while destroying them visits each one.
		/// </summary>
		private void CleanAbilityTrack(GameObject abilityTrack)
		{
			IEnumerator enumerator = abilityTrack.transform.GetEnumerator();
			{
				while (enumerator.MoveNext())
				{
					UnityEngine.Object.Destroy(((Transform)enumerator.Current).gameObject);
				}
			}
		}

		/// <summary>
		/// Instantiates the entry prefab under the given track and returns its
		/// AbilityTrackSkillEntryElement, or null when the prefab has no such component.
		/// </summary>
		private AbilityTrackSkillEntryElement AddSkillElementToTrack(GameObject abilityTrack)
		{
			AbilityTrackSkillEntryElement skillEntry = UnityEngine.Object.Instantiate<GameObject>(this.AbilityTrackEntryPrefab, abilityTrack.transform).GetComponent<AbilityTrackSkillEntryElement>();
			if (skillEntry != null)
			{
				return skillEntry;
			}
			return null;
		}

		/// <summary>
		/// Only the three stats are compared with their snapshots; point totals are not.
		/// </summary>
		public bool IsCharacterChanged()
		{
			return this._startingStrengthStat != this._currentStrengthStat || this._startingSpeedStat != this._currentSpeedStat || this._startingWillStat != this._currentWillStat;
		}

		/// <summary>
		/// Each stat is applied as a delta from its snapshot, then the snapshot is moved up to
		/// match. For example, a strength snapshot of 4 and a pending 6 adds 2, and a second call
		/// adds 0. Point totals are written as absolute values, and the faction pool only when a
		/// Phoenix faction was supplied.
		/// </summary>
		public void CommitStatChanges()
		{
			this._character.Progression.ModifyBaseStat(CharacterBaseAttribute.Strength, this._currentStrengthStat - this._startingStrengthStat);
			this._startingStrengthStat = this._currentStrengthStat;
			this._character.Progression.ModifyBaseStat(CharacterBaseAttribute.Speed, this._currentSpeedStat - this._startingSpeedStat);
			this._startingSpeedStat = this._currentSpeedStat;
			this._character.Progression.ModifyBaseStat(CharacterBaseAttribute.Will, this._currentWillStat - this._startingWillStat);
			this._startingWillStat = this._currentWillStat;
			this._character.Progression.SkillPoints = this._currentSkillPoints;
			if (this._phoenixFaction != null)
			{
				this._phoenixFaction.Skillpoints = this._currentFactionPoints;
			}
			this._startingSkillPoints = this._currentSkillPoints;
			this._startingFactionPoints = this._currentFactionPoints;
		}

		/// <summary>
		/// Does nothing unless a slot click has recorded _boughtAbility. The cost is consumed
		/// before CommitStatChanges so that the point totals it writes already include the
		/// purchase, and any pending stat changes are committed along with it.
		/// </summary>
		public void BuyAbility()
		{
			if (this._boughtAbility != null)
			{
				this.ConsumeAbilityCost(this._character.Progression.GetAbilitySlotCost(this._boughtAbility));
				this.CommitStatChanges();
				this._character.Progression.LearnAbility(this._boughtAbility);
				this.ClearBoughtAbility();
				this.RefreshStatPanel();
				this.SetAbilityTracks();
			}
		}

		/// <summary>
		/// Drops the recorded slot and redraws the tracks so every slot state follows the current
		/// pending points and stats.
		/// </summary>
		public void ClearBoughtAbility()
		{
			this._boughtAbility = null;
			this.RefreshAbilityTracks();
		}

		/// <summary>
		/// Redraws the tracks from the current state without changing points or stats.
		/// </summary>
		public void CancelDualSpecSelection()
		{
			this.RefreshAbilityTracks();
		}

		/// <summary>
		/// Loads a character into the screen. The point snapshots are taken before RefreshStats,
		/// which copies them into the pending values. Faction points start at 0 and are read from
		/// the faction only when it is a GeoPhoenixFaction. SetMainStatPanel then sets the slider
		/// ranges and SetAbilityTracks lays out the tracks.
		/// </summary>
		public void SetCharacterProgression(GeoFaction faction, GeoCharacter character)
		{
			this.DualClassPopupWindow.SetActive(false);
			this._character = character;
			this._startingSkillPoints = this._character.Progression.SkillPoints;
			this._startingFactionPoints = 0;
			GeoPhoenixFaction phoenixFaction = faction as GeoPhoenixFaction;
			if (phoenixFaction != null)
			{
				this._phoenixFaction = phoenixFaction;
				this._startingFactionPoints = this._phoenixFaction.Skillpoints;
			}
			this.RefreshStats();
			this.SetMainStatPanel();
			this.SetAbilityTracks();
			this.SkillNavigationHolder.RefreshInteractableList();
		}

		/// <summary>
		/// Reloads the stat snapshots from the character's progression base stats and resets every
		/// pending value to its snapshot, which discards any uncommitted change. Strength is taken
		/// from the Endurance value.
		/// </summary>
		public void RefreshStats()
		{
			BaseCharacterStats progressionBaseStats = this._character.GetProgressionBaseStats();
			this._startingStrengthStat = (int)progressionBaseStats.Endurance;
			this._startingWillStat = (int)progressionBaseStats.Willpower;
			this._startingSpeedStat = (int)progressionBaseStats.Speed;
			this._currentSkillPoints = this._startingSkillPoints;
			this._currentFactionPoints = this._startingFactionPoints;
			this._currentStrengthStat = this._startingStrengthStat;
			this._currentSpeedStat = this._startingSpeedStat;
			this._currentWillStat = this._startingWillStat;
		}

		/// <summary>
		/// Slider ranges run from 0 to each stat's maximum. They are set once per character here,
		/// while RefreshStatPanel only moves the values.
		/// </summary>
		private void SetMainStatPanel()
		{
			this.CharacterNameText.text = this._character.GetName();
			this.SetCharacterClass();
			this.StrengthSlider.minValue = 0f;
			this.StrengthSlider.maxValue = (float)this._character.Progression.GetMaxBaseStat(CharacterBaseAttribute.Strength);
			this.SpeedSlider.minValue = 0f;
			this.SpeedSlider.maxValue = (float)this._character.Progression.GetMaxBaseStat(CharacterBaseAttribute.Speed);
			this.WillSlider.minValue = 0f;
			this.WillSlider.maxValue = (float)this._character.Progression.GetMaxBaseStat(CharacterBaseAttribute.Will);
			this.RefreshStatPanel();
		}

		/// <summary>
		/// When both a main and a secondary specialization are set, the text is "Main / Secondary";
		/// otherwise only the main specialization's name is shown.
		/// </summary>
		private void SetCharacterClass()
		{
			string classText = string.Empty;
			if (this._character.Progression.MainSpecDef && this._character.Progression.SecondarySpecDef)
			{
				classText = string.Format("{0} / {1}", this._character.Progression.MainSpecDef.ViewElementDef.DisplayName1.Localize(null), this._character.Progression.SecondarySpecDef.ViewElementDef.DisplayName1.Localize(null));
			}
			else
			{
				classText = this._character.Progression.MainSpecDef.ViewElementDef.DisplayName1.Localize(null);
			}
			this.CharacterClassText.text = classText;
			this.CharacterClassIcon.SetClassIcons(this._character.GetClassViewElementDefs());
		}

		/// <summary>
		/// Redraws everything that depends on the pending values: stat texts, experience, both
		/// point pools, slider positions, price labels and stat button states.
		/// </summary>
		public void RefreshStatPanel()
		{
			this.SetCharacterClass();
			this.StrengthStatText.text = this.GetStarBarValuesDisplayString(this._currentStrengthStat, CharacterBaseAttribute.Strength);
			this.WillpowerStatText.text = this.GetStarBarValuesDisplayString(this._currentWillStat, CharacterBaseAttribute.Will);
			this.SpeedStatText.text = this.GetStarBarValuesDisplayString(this._currentSpeedStat, CharacterBaseAttribute.Speed);
			// At max level the text is the XP total for that level; below it, the text is progress
			// toward the next level, such as "120 / 300".
			if (this._character.Progression.LevelProgression.IsMaxLevel)
			{
				this.AvailableExperiencePointsText.text = this._character.Progression.LevelProgression.Def.GetXpForLevel(this._character.Progression.LevelProgression.Level).ToString();
			}
			else
			{
				this.AvailableExperiencePointsText.text = string.Format("{0} / {1}", this._character.Progression.LevelProgression.CurrentLevelExperience, this._character.Progression.LevelProgression.ExperienceNeededForNextLevel);
			}
			this.AvailableSoldierSkillPointsText.text = this._currentSkillPoints.ToString();
			this.AvailableFactionSkillPointsText.text = this._currentFactionPoints.ToString();
			this.StrengthSlider.value = (float)this._currentStrengthStat;
			this.SpeedSlider.value = (float)this._currentSpeedStat;
			this.WillSlider.value = (float)this._currentWillStat;
			// Increase labels show the cost of the next point and decrease labels the cost of the
			// current one, matching what ChangeCharacterStat charges and refunds. With strength at
			// 5, the increase label shows the cost of reaching 6 and the decrease label the cost
			// of 5.
			this.SetBaseStatPriceLabel(CharacterBaseAttribute.Strength, this._currentStrengthStat + 1, this.IncreaseStrengthPriceText);
			this.SetBaseStatPriceLabel(CharacterBaseAttribute.Strength, this._currentStrengthStat, this.DecreaseStrengthPriceText);
			this.SetBaseStatPriceLabel(CharacterBaseAttribute.Speed, this._currentSpeedStat + 1, this.IncreaseSpeedPriceText);
			this.SetBaseStatPriceLabel(CharacterBaseAttribute.Speed, this._currentSpeedStat, this.DecreaseSpeedPriceText);
			this.SetBaseStatPriceLabel(CharacterBaseAttribute.Will, this._currentWillStat + 1, this.IncreaseWillPriceText);
			this.SetBaseStatPriceLabel(CharacterBaseAttribute.Will, this._currentWillStat, this.DecreaseWillPriceText);
			this.SetStatButtonInteractabilty(this.IncreaseStrengthStatButton, CharacterBaseAttribute.Strength, true);
			this.SetStatButtonInteractabilty(this.DecreaseStrengthStatButton, CharacterBaseAttribute.Strength, false);
			this.SetStatButtonInteractabilty(this.IncreaseSpeedStatButton, CharacterBaseAttribute.Speed, true);
			this.SetStatButtonInteractabilty(this.DecreaseSpeedStatButton, CharacterBaseAttribute.Speed, false);
			this.SetStatButtonInteractabilty(this.IncreaseWillStatButton, CharacterBaseAttribute.Will, true);
			this.SetStatButtonInteractabilty(this.DecreaseWillStatButton, CharacterBaseAttribute.Will, false);
			// At a stat's maximum, the max label overwrites the increase price set above.
			if (this._character.Progression.GetMaxBaseStat(CharacterBaseAttribute.Strength) == this._currentStrengthStat)
			{
				this.IncreaseStrengthPriceText.text = this.MaxStatTextKey.Localize(null);
			}
			if (this._character.Progression.GetMaxBaseStat(CharacterBaseAttribute.Speed) == this._currentSpeedStat)
			{
				this.IncreaseSpeedPriceText.text = this.MaxStatTextKey.Localize(null);
			}
			if (this._character.Progression.GetMaxBaseStat(CharacterBaseAttribute.Will) == this._currentWillStat)
			{
				this.IncreaseWillPriceText.text = this.MaxStatTextKey.Localize(null);
			}
		}

		/// <summary>
		/// Hides the popup, adds the secondary class and spends SecondSpecializationSpCost in the
		/// same soldier-then-faction order as an ability. It then commits pending stats and redraws
		/// the panel and the tracks.
		/// </summary>
		public void ChoseSecondSpecialization(SpecializationDef specialization)
		{
			this.DualClassPopupWindow.SetActive(false);
			if (this._character.Progression.SecondarySpecDef != null)
			{
				Debug.LogError("Actor already has a second specialization");
			}
			this._character.Progression.AddSecondaryClass(specialization);
			this.ConsumeAbilityCost(this.ProgressionDef.SecondSpecializationSpCost);
			this.CommitStatChanges();
			this.RefreshStatPanel();
			this.SetAbilityTracks();
			this.RefreshAbilityTracks();
		}

		/// <summary>
		/// All three containers are hidden first; RefreshAbilityTracks shows again only those for
		/// which the character has a track of that source.
		/// </summary>
		private void SetAbilityTracks()
		{
			this.PrimaryClassContainer.gameObject.SetActive(false);
			this.SecondaryClassContainer.gameObject.SetActive(false);
			this.PersonalTrackContainer.gameObject.SetActive(false);
			this.RefreshAbilityTracks();
			// Level markers are reset to hidden before the ones up to the current level are shown.
			IEnumerator enumerator = this.CharacterLevelRoot.transform.GetEnumerator();
			{
				while (enumerator.MoveNext())
				{
					((Transform)enumerator.Current).gameObject.SetActive(false);
				}
			}
			// Shows the first Level markers; at level 3, children 0, 1 and 2 are turned on.
			// CharacterLevelRoot needs at least as many children as the highest level.
			for (byte levelIndex = 0; levelIndex < this._character.Progression.LevelProgression.Level; levelIndex += 1)
			{
				this.CharacterLevelRoot.transform.GetChild((int)levelIndex).gameObject.SetActive(true);
			}
			// The tooltip panel defaults to the first primary-class ability at cost 0, the same
			// view OnTrackSlotPointerExit returns to.
			this.SetAbilityTooltip(this._primaryClassSkillElements[0].TrackSlot, this._primaryClassSkillElements[0].TrackSlot.Ability.ViewElementDef, 0);
		}

		/// <summary>
		/// Fills each track's elements from the character's tracks, then overrides the
		/// primary-class element at SecondSpecializationLevel - 1 as the dual-class entry. The
		/// override must come after the fill, which would otherwise draw that element as a regular
		/// slot.
		/// </summary>
		private void RefreshAbilityTracks()
		{
			foreach (AbilityTrack abilityTrack in this._character.Progression.AbilityTracks)
			{
				if (abilityTrack.Source == AbilityTrackSource.PrimaryClass)
				{
					this.PrimaryClassContainer.gameObject.SetActive(true);
					this.SetAbilityTrack(abilityTrack, abilityTrack.Source, this._primaryClassSkillElements);
				}
				else if (abilityTrack.Source == AbilityTrackSource.SecondaryClass)
				{
					this.SecondaryClassContainer.gameObject.SetActive(true);
					this.SetAbilityTrack(abilityTrack, abilityTrack.Source, this._secondaryClassSkillElements);
				}
				else if (abilityTrack.Source == AbilityTrackSource.Personal)
				{
					this.PersonalTrackContainer.gameObject.SetActive(true);
					this.SetAbilityTrack(abilityTrack, abilityTrack.Source, this._personalTraitSkillElements);
				}
			}
			// With SecondSpecializationLevel 4, the dual-class entry is primary element index 3.
			int secondSpecLevel = this.ProgressionDef.SecondSpecializationLevel;
			if (this._character.Progression.SecondarySpecDef == null)
			{
				bool levelTooLow = this._character.Progression.LevelProgression.Level < secondSpecLevel;
				bool levelReached = this._character.Progression.LevelProgression.Level >= secondSpecLevel;
				// Affordability counts soldier and faction points together against
				// SecondSpecializationSpCost.
				bool skill = this._currentSkillPoints + this._currentFactionPoints >= this.ProgressionDef.SecondSpecializationSpCost;
				this._primaryClassSkillElements[secondSpecLevel - 1].SetDualClassEntry(this.DualClassAbilityVisuals.SmallIcon, levelTooLow, levelReached, skill);
				if (levelReached)
				{
					if (skill)
					{
						this._primaryClassSkillElements[secondSpecLevel - 1].SetTooltip(null);
						return;
					}
					this._primaryClassSkillElements[secondSpecLevel - 1].SetTooltip(this.NotEnoughSPTextKey);
					return;
				}
				else
				{
					this._primaryClassSkillElements[secondSpecLevel - 1].SetTooltip(this.NotEnoughLevelTextKey);
				}
			}
			else
			{
				// Once a secondary class exists, the entry is drawn with every flag false and no
				// tooltip.
				this._primaryClassSkillElements[secondSpecLevel - 1].SetDualClassEntry(this.DualClassAbilityVisuals.SmallIcon, false, false, false);
				this._primaryClassSkillElements[secondSpecLevel - 1].SetTooltip(null);
			}
		}

		/// <summary>
		/// Slots are numbered by level from 1, while elements are indexed from 0, so element 0
		/// shows the level 1 slot. The element list must hold at least AbilitiesByLevel.Length
		/// entries.
		/// </summary>
		private void SetAbilityTrack(AbilityTrack track, AbilityTrackSource abilitySource, List<AbilityTrackSkillEntryElement> trackElements)
		{
			for (byte levelIndex = 0; levelIndex < track.AbilitiesByLevel.Length; levelIndex += 1)
			{
				AbilityTrackSlot abilitySlotForLevel = track.GetAbilitySlotForLevel((int)(levelIndex + 1));
				AbilityTrackSkillEntryElement element = trackElements[(int)levelIndex];
				this.SetAbilitySlot(track, abilitySource, abilitySlotForLevel, element);
			}
		}

		/// <summary>
		/// Chooses one state per slot: empty; already learned; reachable and affordable; reachable
		/// but short of points or stats; or above the character's level. Each state except empty
		/// and learned gets its own tooltip key.
		/// </summary>
		private void SetAbilitySlot(AbilityTrack track, AbilityTrackSource abilitySource, AbilityTrackSlot slot, AbilityTrackSkillEntryElement element)
		{
			if (slot.Ability == null)
			{
				element.SetEmpty();
				element.SetTooltip(null);
				return;
			}
			if (this._character.Progression.Abilities.Contains(slot.Ability))
			{
				element.SetSkill(abilitySource, slot, slot.Ability.ViewElementDef.SmallIcon, false, false, false);
				element.SetTooltip(null);
				return;
			}
			// The level gate comes first. CanLearnAbility is then checked against the pending
			// stats, so raising a stat on the panel can open a slot before anything is committed.
			if (this._character.Progression.LevelProgression.Level >= slot.AbilityTrack.GetAbilityLevel(slot))
			{
				if (this._character.Progression.CanLearnAbility(slot, this._currentStrengthStat, this._currentWillStat, this._currentSpeedStat))
				{
					// Soldier and faction points are pooled for this check.
					if (this._currentSkillPoints + this._currentFactionPoints >= this._character.Progression.GetAbilitySlotCost(slot))
					{
						element.SetSkill(abilitySource, slot, slot.Ability.ViewElementDef.SmallIcon, false, true, true);
						element.SetTooltip(null);
						return;
					}
					element.SetSkill(abilitySource, slot, slot.Ability.ViewElementDef.SmallIcon, false, true, false);
					element.SetTooltip(this.NotEnoughSPTextKey);
					return;
				}
				else
				{
					element.SetSkill(abilitySource, slot, slot.Ability.ViewElementDef.SmallIcon, false, true, false);
					element.SetTooltip(this.NotEnoughStatsTextKey);
				}
			}
			else
			{
				element.SetSkill(abilitySource, slot, slot.Ability.ViewElementDef.SmallIcon, true, false, false);
				element.SetTooltip(this.NotEnoughLevelTextKey);
			}
		}

		/// <summary>
		/// The returned step of +1, -1 or 0 is added to the pending stat. The tracks are redrawn as
		/// well, because pending points and stats both decide which slots can be learned.
		/// </summary>
		private void ChangeStrengthStat(bool statIncrease)
		{
			this._currentStrengthStat += this.ChangeCharacterStat(CharacterBaseAttribute.Strength, this._currentStrengthStat, this._startingStrengthStat, statIncrease);
			this.RefreshStatPanel();
			this.RefreshAbilityTracks();
		}

		private void ChangeWillStat(bool statIncrease)
		{
			this._currentWillStat += this.ChangeCharacterStat(CharacterBaseAttribute.Will, this._currentWillStat, this._startingWillStat, statIncrease);
			this.RefreshStatPanel();
			this.RefreshAbilityTracks();
		}

		private void ChangeSpeedStat(bool statIncrease)
		{
			this._currentSpeedStat += this.ChangeCharacterStat(CharacterBaseAttribute.Speed, this._currentSpeedStat, this._startingSpeedStat, statIncrease);
			this.RefreshStatPanel();
			this.RefreshAbilityTracks();
		}

		/// <summary>
		/// Soldier points are spent first and any shortfall comes out of the faction pool: a cost
		/// of 5 with 3 soldier and 10 faction points leaves 0 and 8. The combined-points test is
		/// made when the slot is clicked, not here.
		/// </summary>
		private void ConsumeAbilityCost(int cost)
		{
			this._currentSkillPoints -= cost;
			if (this._currentSkillPoints < 0)
			{
				cost = -this._currentSkillPoints;
				this._currentSkillPoints = 0;
				this._currentFactionPoints -= cost;
			}
		}

		/// <summary>
		/// Returns the step to apply to the pending stat and adjusts the pending point pools as a
		/// side effect.
		/// </summary>
		private int ChangeCharacterStat(CharacterBaseAttribute baseStat, int currentStatValue, int startingStatValue, bool increase)
		{
			if (increase)
			{
				// An increase needs CanModifyBaseStat for the next value and enough combined
				// points. Soldier points pay when they cover the whole cost; otherwise they are
				// emptied and the faction pool pays the rest. A cost of 5 with 2 soldier and 10
				// faction points leaves 0 and 7.
				if (this._character.Progression.CanModifyBaseStat(baseStat, currentStatValue + 1))
				{
					int baseStatCost = this._character.Progression.GetBaseStatCost(baseStat, currentStatValue + 1);
					if (this._currentSkillPoints - baseStatCost >= 0)
					{
						this._currentSkillPoints -= baseStatCost;
						return 1;
					}
					if (this._currentSkillPoints + this._currentFactionPoints - baseStatCost >= 0)
					{
						int shortfall = this._currentSkillPoints - baseStatCost;
						this._currentSkillPoints = 0;
						this._currentFactionPoints += shortfall;
						return 1;
					}
				}
			}
			else if (currentStatValue - 1 >= startingStatValue)
			{
				// A decrease is allowed only down to the snapshot and refunds the cost of the
				// current value. The refund first refills the faction pool to its starting amount,
				// and any excess goes to soldier points: faction 8 of a starting 10 with a refund
				// of 5 ends at faction 10 and 3 more soldier points.
				int refundCost = this._character.Progression.GetBaseStatCost(baseStat, currentStatValue);
				if (this._currentFactionPoints + refundCost <= this._startingFactionPoints)
				{
					this._currentFactionPoints += refundCost;
					return -1;
				}
				// A faction pool already at its starting amount sends the whole refund to soldier
				// points.
				if (this._currentFactionPoints == this._startingFactionPoints)
				{
					this._currentSkillPoints += refundCost;
					return -1;
				}
				if (this._currentFactionPoints + refundCost > this._startingFactionPoints)
				{
					int excess = this._currentFactionPoints + refundCost - this._startingFactionPoints;
					this._currentFactionPoints = this._startingFactionPoints;
					this._currentSkillPoints += excess;
					return -1;
				}
			}
			// Zero means no change, for example at the stat cap, when points run short, or when
			// the stat is already at its snapshot.
			return 0;
		}

		/// <summary>
		/// The localized price text is used as a format string; when it has no "{0}" placeholder,
		/// one is put in front, so "SP" becomes "{0} SP" and shows as "3 SP".
		/// </summary>
		private void SetBaseStatPriceLabel(CharacterBaseAttribute stat, int overrideValue, Text label)
		{
			string priceFormat = this.SPParamTextKey.Localize(null);
			if (!priceFormat.Contains("{0}"))
			{
				priceFormat = "{0} " + priceFormat;
			}
			int baseStatCost = this._character.Progression.GetBaseStatCost(stat, overrideValue);
			label.text = string.Format(priceFormat, baseStatCost);
		}

		/// <summary>
		/// Increase buttons test only whether combined points cover the cost of the next value.
		/// Decrease buttons are enabled only while the pending stat is above its snapshot.
		/// </summary>
		private void SetStatButtonInteractabilty(PhoenixGeneralButton statButton, CharacterBaseAttribute stat, bool incrementButton)
		{
			bool interactable = false;
			if (incrementButton)
			{
				int currentValue = 0;
				switch (stat)
				{
				case CharacterBaseAttribute.Strength:
					currentValue = this._currentStrengthStat;
					break;
				case CharacterBaseAttribute.Speed:
					currentValue = this._currentSpeedStat;
					break;
				case CharacterBaseAttribute.Will:
					currentValue = this._currentWillStat;
					break;
				}
				int baseStatCost = this._character.Progression.GetBaseStatCost(stat, currentValue + 1);
				interactable = (this._currentSkillPoints + this._currentFactionPoints >= baseStatCost);
			}
			else
			{
				switch (stat)
				{
				case CharacterBaseAttribute.Strength:
					interactable = (this._currentStrengthStat > this._startingStrengthStat);
					break;
				case CharacterBaseAttribute.Speed:
					interactable = (this._currentSpeedStat > this._startingSpeedStat);
					break;
				case CharacterBaseAttribute.Will:
					interactable = (this._currentWillStat > this._startingWillStat);
					break;
				}
			}
			statButton.SetInteractable(interactable);
		}

		/// <summary>
		/// Fills the tooltip panel with the view's name, icon and description, interpolated with
		/// the slot's ability when a slot is given, and shows the given cost. For passive modifier
		/// abilities, each stat modification is also formatted through ParseStatText.
		/// </summary>
		private void SetAbilityTooltip(AbilityTrackSlot slot, ViewElementDef view, int cost)
		{
			this.AbilityTitleText.text = view.DisplayName1.Localize(null);
			this.AbilityDescription.text = view.GetInterpolatedDescription((slot != null) ? slot.Ability : null);
			this.AbilitySkillCostText.text = cost.ToString();
			this.AbilityIcon.sprite = view.SmallIcon;
			if (slot != null)
			{
				PassiveModifierAbilityDef passiveModifierAbilityDef = slot.Ability as PassiveModifierAbilityDef;
				if (passiveModifierAbilityDef != null)
				{
					List<string> statTexts = new List<string>();
					foreach (ItemStatModification modification in passiveModifierAbilityDef.StatModifications)
					{
						string statText = this.ParseStatText(modification);
						statTexts.Add(statText);
					}
				}
			}
		}

		/// <summary>
		/// Builds the stat name in upper case, a sign for the modification kind, then the value. An
		/// Add of 2 on a stat named Armor gives "ARMOR +2", a Multiply gives "ARMOR *2", and any
		/// other kind puts the value straight after the name.
		/// </summary>
		private string ParseStatText(ItemStatModification modification)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(modification.TargetStat.ToString().ToUpper());
			switch (modification.Modification)
			{
			case StatModificationType.Add:
			case StatModificationType.AddMax:
			case StatModificationType.AddMin:
				stringBuilder.Append(" +");
				break;
			case StatModificationType.Multiply:
			case StatModificationType.MultiplyMax:
			case StatModificationType.MultiplyMin:
				stringBuilder.Append(" *");
				break;
			}
			stringBuilder.Append(modification.Value);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Current value over the stat's maximum, such as "3 / 10".
		/// </summary>
		private string GetStarBarValuesDisplayString(int currentAttributeValue, CharacterBaseAttribute attribute)
		{
			return string.Format("{0} / {1}", currentAttributeValue, this._character.Progression.GetMaxBaseStat(attribute));
		}

		/// <summary>
		/// A null slot updates the tooltip only for the dual-class entry, with
		/// SecondSpecializationSpCost as the cost. An empty slot falls back to the first primary
		/// ability at cost 0, and any other slot shows its own ability and cost.
		/// </summary>
		private void OnTrackSlotPointerEnter(AbilityTrackSlot slot, bool isDualClassSlot)
		{
			if (slot == null)
			{
				if (isDualClassSlot)
				{
					this.SetAbilityTooltip(null, this.DualClassAbilityVisuals, this.ProgressionDef.SecondSpecializationSpCost);
					return;
				}
			}
			else if (slot.Ability == null)
			{
				this.SetAbilityTooltip(slot, this._primaryClassSkillElements[0].TrackSlot.Ability.ViewElementDef, 0);
				return;
			}
			else
			{
				this.SetAbilityTooltip(slot, slot.Ability.ViewElementDef, this._character.Progression.GetAbilitySlotCost(slot));
			}
		}

		/// <summary>
		/// Leaving any slot restores the default tooltip of the first primary-class ability.
		/// </summary>
		private void OnTrackSlotPointerExit()
		{
			this.SetAbilityTooltip(this._primaryClassSkillElements[0].TrackSlot, this._primaryClassSkillElements[0].TrackSlot.Ability.ViewElementDef, 0);
		}

		/// <summary>
		/// Clicks only record a choice and raise a callback. Points are spent later, in BuyAbility
		/// or ChoseSecondSpecialization.
		/// </summary>
		private void OnTrackSlotPointerClicked(AbilityTrackSkillEntryElement button, AbilityTrackSource source, AbilityTrackSlot slot, bool isDualClassSlot)
		{
			if (slot == null)
			{
				if (isDualClassSlot)
				{
					// Uses the same conditions RefreshAbilityTracks uses to draw the dual-class
					// entry as available: no secondary class yet, a high enough level, and enough
					// combined points.
					if (this._character.Progression.SecondarySpecDef == null && this._character.Progression.LevelProgression.Level >= this._character.Progression.LevelProgression.Def.SecondSpecializationLevel && this._currentSkillPoints + this._currentFactionPoints >= this.ProgressionDef.SecondSpecializationSpCost)
					{
						Action dualClassSelectionHandler = this.DualClassSelectionHandler;
						if (dualClassSelectionHandler != null)
						{
							dualClassSelectionHandler();
						}
						button.SetPressed();
					}
					return;
				}
			}
			else if (!this._character.Progression.Abilities.Contains(slot.Ability))
			{
				// The last track whose source matches the clicked element's source supplies the
				// level the slot requires.
				AbilityTrack abilityTrack = null;
				foreach (AbilityTrack track in this._character.Progression.AbilityTracks)
				{
					if (track.Source == source)
					{
						abilityTrack = track;
					}
				}
				// Level, combined points and the pending stats, checked the same way as in
				// SetAbilitySlot, must all allow the slot.
				if (this._character.Progression.LevelProgression.Level >= abilityTrack.GetAbilityLevel(slot) && this._currentSkillPoints + this._currentFactionPoints >= this._character.Progression.GetAbilitySlotCost(slot) && this._character.Progression.CanLearnAbility(slot, this._currentStrengthStat, this._currentWillStat, this._currentSpeedStat))
				{
					this._boughtAbility = slot;
					Action<AbilityTrackSlot> abilityBoughtConfirmation = this.AbilityBoughtConfirmation;
					if (abilityBoughtConfirmation != null)
					{
						abilityBoughtConfirmation(this._boughtAbility);
					}
					button.SetPressed();
				}
			}
		}

		/// <summary>
		/// Raises CloseProgression; with no handler assigned, the click does nothing.
		/// </summary>
		private void OnCloseButtonClicked()
		{
			Action closeProgression = this.CloseProgression;
			if (closeProgression == null)
			{
				return;
			}
			closeProgression();
		}

		/// <summary>
		/// Unity calls this in the editor when the component's serialized values change; it runs
		/// ValidateObject.
		/// </summary>
		public void OnValidate()
		{
			this.ValidateObject();
		}

		[Header("Main stats panel")]
		[LinkableUIAsset]
		public PhoenixGeneralButton CloseButton;

		[LinkableUIAsset]
		public UINavigationalElementsHolder SkillNavigationHolder;

		[Header("Linkable objects")]
		[LinkableUIAsset]
		public Text CharacterNameText;

		[LinkableUIAsset]
		public Text CharacterClassText;

		[LinkableUIAsset]
		public ActorClassIconElement CharacterClassIcon;

		[LinkableUIAsset]
		public Text StrengthStatText;

		[LinkableUIAsset]
		public Text WillpowerStatText;

		[LinkableUIAsset]
		public Text SpeedStatText;

		[LinkableUIAsset]
		public Text AvailableExperiencePointsText;

		[LinkableUIAsset]
		public Text AvailableSoldierSkillPointsText;

		[LinkableUIAsset]
		public Text AvailableFactionSkillPointsText;

		[LinkableUIAsset]
		public Slider StrengthSlider;

		[LinkableUIAsset]
		public Slider SpeedSlider;

		[LinkableUIAsset]
		public Slider WillSlider;

		[LinkableUIAsset]
		public PhoenixGeneralButton DecreaseStrengthStatButton;

		[LinkableUIAsset]
		public Text DecreaseStrengthPriceText;

		[LinkableUIAsset]
		public PhoenixGeneralButton IncreaseStrengthStatButton;

		[LinkableUIAsset]
		public Text IncreaseStrengthPriceText;

		[LinkableUIAsset]
		public PhoenixGeneralButton DecreaseWillStatButton;

		[LinkableUIAsset]
		public Text DecreaseWillPriceText;

		[LinkableUIAsset]
		public PhoenixGeneralButton IncreaseWillStatButton;

		[LinkableUIAsset]
		public Text IncreaseWillPriceText;

		[LinkableUIAsset]
		public PhoenixGeneralButton DecreaseSpeedStatButton;

		[LinkableUIAsset]
		public Text DecreaseSpeedPriceText;

		[LinkableUIAsset]
		public PhoenixGeneralButton IncreaseSpeedStatButton;

		[LinkableUIAsset]
		public Text IncreaseSpeedPriceText;

		[Header("Ability tracks panel")]
		[LinkableUIAsset]
		public GameObject PrimaryClassContainer;

		[LinkableUIAsset]
		public GameObject SecondaryClassContainer;

		[LinkableUIAsset]
		public GameObject PersonalTrackContainer;

		/// <summary>
		/// Prefab that AddSkillElementToTrack instantiates under a track.
		/// </summary>
		[LinkableUIAsset]
		public GameObject AbilityTrackEntryPrefab;

		/// <summary>
		/// Holds one marker child per level; SetAbilityTracks shows as many as the character's
		/// level.
		/// </summary>
		[LinkableUIAsset]
		public GameObject CharacterLevelRoot;

		[Header("Ability tooltip panel")]
		[LinkableUIAsset]
		public Text AbilityTitleText;

		[LinkableUIAsset]
		public Text AbilityDescription;

		[LinkableUIAsset]
		public Image AbilityIcon;

		[LinkableUIAsset]
		public Text AbilitySkillCostText;

		[LinkableUIAsset]
		public GameObject StatRequirementsTextGroup;

		[LinkableUIAsset]
		public Text StrengthRequirementText;

		[LinkableUIAsset]
		public Text WillpowerRequirementText;

		[LinkableUIAsset]
		public Text SpeedRequirementText;

		[Header("Character dual classing visuals")]
		[LinkableUIAsset]
		public GameObject DualClassPopupWindow;

		[LinkableUIAsset]
		public GameObject DualClassButtonsContainer;

		[LinkableUIAsset]
		public GameObject DualClassButtonsPrefab;

		/// <summary>
		/// Supplies the dual-class entry's icon and the name, description and icon shown when
		/// hovering it.
		/// </summary>
		[LinkableUIAsset]
		public ViewElementDef DualClassAbilityVisuals;

		[Header("Translation keys")]
		public LocalizedTextBind StrengthStatTextKey;

		public LocalizedTextBind WillpowerStatTextKey;

		public LocalizedTextBind SpeedStatTextKey;

		public LocalizedTextBind NotEnoughLevelTextKey;

		public LocalizedTextBind NotEnoughStatsTextKey;

		public LocalizedTextBind NotEnoughSPTextKey;

		/// <summary>
		/// Price format for stat buttons; SetBaseStatPriceLabel adds a "{0}" placeholder in front
		/// when the localized text has none.
		/// </summary>
		public LocalizedTextBind SPParamTextKey;

		public LocalizedTextBind MaxStatTextKey;

		public string StatRequirementMetPattern;

		public string StatRequirementMissingPattern;

		/// <summary>
		/// Raised with the slot after a valid click on an unlearned ability; BuyAbility spends for
		/// that slot and ClearBoughtAbility drops it.
		/// </summary>
		public Action<AbilityTrackSlot> AbilityBoughtConfirmation;

		/// <summary>
		/// Raised after a valid click on the dual-class entry; ChoseSecondSpecialization applies
		/// the chosen class.
		/// </summary>
		public Action DualClassSelectionHandler;

		public Action CloseProgression;

		private GeoCharacter _character;

		/// <summary>
		/// Filled in Awake in child order, one element per level, so index 0 is the level 1 slot.
		/// </summary>
		private List<AbilityTrackSkillEntryElement> _primaryClassSkillElements;

		private List<AbilityTrackSkillEntryElement> _secondaryClassSkillElements;

		private List<AbilityTrackSkillEntryElement> _personalTraitSkillElements;

		/// <summary>
		/// The snapshots are taken when a character is loaded and moved up on each commit.
		/// Decreases stop at them, and refunds refill the faction pool only up to
		/// _startingFactionPoints.
		/// </summary>
		private int _startingSkillPoints;

		private int _startingFactionPoints;

		private int _startingStrengthStat;

		private int _startingWillStat;

		private int _startingSpeedStat;

		/// <summary>
		/// Pending values shown on the panel and used by every affordability and CanLearnAbility
		/// check until CommitStatChanges writes them.
		/// </summary>
		private int _currentSkillPoints;

		private int _currentFactionPoints;

		private int _currentStrengthStat;

		private int _currentWillStat;

		private int _currentSpeedStat;

		/// <summary>
		/// Slot recorded by the last valid ability click and waiting for BuyAbility; null when
		/// nothing is chosen.
		/// </summary>
		private AbilityTrackSlot _boughtAbility;

		/// <summary>
		/// Set only when the loaded faction is a GeoPhoenixFaction; while it is null,
		/// CommitStatChanges skips writing the faction pool.
		/// </summary>
		private GeoPhoenixFaction _phoenixFaction;
	}
}
