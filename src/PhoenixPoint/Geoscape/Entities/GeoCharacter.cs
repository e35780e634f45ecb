/*
 * Models one soldier or alien unit on the strategic map: its equipped items, tags, health,
 * fatigue, progression, and the stats derived from them, plus the conversion to and from
 * tactical-battle data. A unit is built either by a CreateCharacter factory or by the
 * deserializer, and both paths end in Init. Init rebuilds the unsaved state (body parts, the stat
 * repository, CharacterStats, event subscriptions) and then calls UpdateStats. Whenever items,
 * faction, fatigue, progression or passive modifiers change, UpdateStats recomputes the stats and
 * rescales Health so its fill ratio is kept. CreateDeployData exports the unit to battle, and
 * ApplyTacInstanceData reads the battle result back in.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using PhoenixPoint.Common.Entities.Characters;
using UnityEngine;
using Base.Core;
using Base.Defs;
using Base.Entities.Abilities;
using Base.Entities.Statuses;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;
using Base;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.Entities.GameTags;
using Base.Serialization.General;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Entities.ActorsInstance;
using PhoenixPoint.Common.UI;

namespace PhoenixPoint.Geoscape.Entities
{
    [SerializeType]
    public partial class GeoCharacter : GeoTacUnit, ICommonActor, StatHolder
    {
        /// <summary>
        /// Not marked for serialization; CreateDeployData appends it with AddRange, so unlike
        /// AdditionalDeploymentTags its entries can duplicate tags already present.
        /// </summary>
        public List<PhoenixPoint.Common.Entities.GameTagsTypes.ActorDeploymentTagDef> _debugAdditonalDeploymentTags;

        [SerializeMember]
        private CharacterIdentity _identity;
        [SerializeMember]
        public readonly List<BaseStat> OtherStats;
        [SerializeMember]
        private readonly List<GeoItem> _armourItems;
        [SerializeMember]
        private readonly List<GeoItem> _equipmentItems;
        [SerializeMember]
        private readonly List<GeoItem> _inventoryItems;
        [SerializeMember]
        public readonly List<ActorDeploymentTagDef> AdditionalDeploymentTags;
        [SerializeMember]
        private CharacterProgression _progression;
        [SerializeMember]
        private StatusStat _health;
        [SerializeMember]
        private CharacterFatigue _fatigue;

        /// <summary>
        /// Body part aspects taken from the class's skeleton chassis only. Init rebuilds it after
        /// load because it is not serialized.
        /// </summary>
        private List<BodyPartAspectDef> _bodyParts;
        /// <summary>
        /// Chassis aspects plus those of the current armour items. This is the set that
        /// CharacterStats.InitStats actually reads; it is refreshed only when UpdateStats is called
        /// with true.
        /// </summary>
        private List<BodyPartAspectDef> _statsBodyparts;
        /// <summary>
        /// Holds Health (registered in Init) and backs CharacterStats. CreateDeployData exports its
        /// stats to the battle unit.
        /// </summary>
        private StatsRepo _statsRepo;

        /// <summary>
        /// A new character of the class for the faction, with empty item lists; CreateCharacter
        /// fills them and runs the setup.
        /// </summary>
        public GeoCharacter(GeoTacUnitId id, TacUnitClassDef classDef, GeoFaction faction)
            : base(id, classDef, faction)
        {
            OtherStats = new List<BaseStat>();
            _armourItems = new List<GeoItem>();
            _equipmentItems = new List<GeoItem>();
            _inventoryItems = new List<GeoItem>();
            AdditionalDeploymentTags = new List<ActorDeploymentTagDef>();
            _health = new StatusStat { Name = StatModificationTarget.Health.ToString() };
            _bodyParts = new List<BodyPartAspectDef>();
            _statsBodyparts = new List<BodyPartAspectDef>();
            _statsRepo = new StatsRepo();
            GameTags = new GameTagsList();
        }

        /// <summary>
        /// The deserializer's character: the saved members are read in afterwards.
        /// </summary>
        private GeoCharacter(GeoTacUnitId id)
            : base(id)
        {
            OtherStats = new List<BaseStat>();
            _armourItems = new List<GeoItem>();
            _equipmentItems = new List<GeoItem>();
            _inventoryItems = new List<GeoItem>();
            AdditionalDeploymentTags = new List<ActorDeploymentTagDef>();
            _health = new StatusStat { Name = StatModificationTarget.Health.ToString() };
            _bodyParts = new List<BodyPartAspectDef>();
            _statsBodyparts = new List<BodyPartAspectDef>();
            _statsRepo = new StatsRepo();
            GameTags = new GameTagsList();
        }

        /// <summary>
        /// Read-only views; callers change the lists only through SetItems, which also keeps
        /// CarryWeight and stats in step.
        /// </summary>
        public IReadOnlyList<GeoItem> ArmourItems => _armourItems;

        public IReadOnlyList<GeoItem> EquipmentItems => _equipmentItems;

        public IReadOnlyList<GeoItem> InventoryItems => _inventoryItems;

        public int OccupingSpace => ClassDef.Volume;

        /// <summary>
        /// Dead means health exactly 0 or below; Init sets the minimum to 0, so 0 is the floor.
        /// </summary>
        public bool IsAlive => (float)Health > 0.0;

        public bool IsInjured => (float)Health.Value < (float)Health.Max;

        /// <summary>
        /// Half health counts as heavily injured; for example 20 of 40 gives ratio 0.5, which is
        /// true.
        /// </summary>
        public bool IsHeavyInjured => Health.Ratio <= 0.5f;

        public CharacterIdentity Identity => _identity;

        public CharacterProgression Progression => _progression;

        public StatusStat Health => _health;

        public CharacterFatigue Fatigue => _fatigue;

        public StatusStat CarryWeight => CharacterStats.CarryWeight;

        /// <summary>
        /// Strength maps to the Endurance stat; UpdateStats lowers it by the fatigue StrengthMod.
        /// </summary>
        public StatusStat Strength => CharacterStats.Endurance;

        public StatusStat Willpower => CharacterStats.Willpower;

        public StatusStat Speed => CharacterStats.Speed;

        public event Action<GeoCharacter> OnCharacterRemoved;

        public ICollection<ViewElementDef> ClassViewElementDefs => GetClassViewElementDefs();

        public GameTagsList GameTags { get; }

        public LevelProgression LevelProgression => Progression?.LevelProgression;

        public string DisplayName => GetName();

        public CharacterStats CharacterStats { get; private set; }

        public List<PassiveModifierAbilityDef> PassiveModifiers { get; private set; } = new List<PassiveModifierAbilityDef>();

        /// <summary>
        /// Looks only at armour items, and at every addon inside each one, for an
        /// ApplyStatusAbilityDef whose StatusDef is the given one. It returns on the first match
        /// and is false when no armour is worn.
        /// </summary>
        public bool HasStatus(StatusDef statusDef)
        {
            foreach (GeoItem armourItem in ArmourItems)
            {
                // Enumerating an ItemDef yields its addons, so nested parts of a composite armour
                // piece are checked too.
                foreach (AddonDef addon in armourItem.ItemDef)
                {
                    ItemDef itemDef = addon as ItemDef;
                    if (itemDef != null)
                    {
                        foreach (AbilityDef ability in itemDef.Abilities)
                        {
                            ApplyStatusAbilityDef applyStatusAbility = ability as ApplyStatusAbilityDef;
                            if (applyStatusAbility != null && applyStatusAbility.StatusDef == statusDef)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True as soon as any armour item is one that CommonCharacterUtils says costs a hand when
        /// equipped.
        /// </summary>
        public bool HasLostHandStatus()
        {
            foreach (GeoItem armourItem in ArmourItems)
            {
                if (CommonCharacterUtils.LoseHandOnEquip(armourItem.ItemDef))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds an alien from a mutation class. It uses the shared alien race tag, the mutation's
        /// name and deployment cost, and gives each mutation body part as one armour item.
        /// </summary>
        public static GeoCharacter CreateCharacter(GeoTacUnitId id, GeoAlienMutationClass mutation, GeoFaction faction, bool useDifficultySettings = false)
        {
            RaceTagDef raceTagDef = GameUtl.GameComponent<DefRepository>().GetComponent<SharedData>().SharedGameTags.HumanCustomization.AlienRaceTag;
            GeoCharacter geoCharacter = new GeoCharacter(id, mutation.ClassDef, faction)
            {
                _identity = 
                new CharacterIdentity()
                {
                     RaceTag = raceTagDef, 
                     Name = mutation.GetName()
                },
                DeploymentCost = mutation.DeploymentCost
            };

            geoCharacter._armourItems.AddRange(mutation.BodyParts.Select((TacticalItemDef p) => new GeoItem(p, 1)));
            // Runs after the items are added so that they are reloaded and their body part aspects
            // feed the first stat calculation.
            geoCharacter.InitNewCharacter();

            return geoCharacter;
        }

        /// <summary>
        /// Builds a unit from a class def. With no generation params everything in the class
        /// loadout is given; each params flag can strip armour, weapons, consumables or inventory.
        /// </summary>
        public static GeoCharacter CreateCharacter(GeoTacUnitId id, CharacterClassDef classDef, CharacterIdentity identity, GeoFaction faction, CharacterGenerationParams generationParams = null)
        {
            GeoCharacter geoCharacter = new GeoCharacter(id, classDef, faction)
            {
                _identity = identity
            };
            _ = GameUtl.GameComponent<SharedData>().SharedGameTags;
            if (generationParams == null || generationParams.HasArmor)
            {
                geoCharacter._armourItems.AddRange(classDef.InitialArmourItems.Select((ItemDef p) => new GeoItem(p, 1)));
            }

            // Copied so removals never touch the class def's own list.
            List<ItemDef> readyItems = new List<ItemDef>(classDef.InitialReadyItems);
            if (generationParams != null)
            {
                if (!generationParams.HasWeapons)
                {
                    // Removes every weapon of the class's ready items; for example a rifle, a
                    // pistol and a medkit leave only the medkit.
                    readyItems.RemoveRange(classDef.InitialReadyItems.OfType<WeaponDef>());
                }

                if (!generationParams.HasConsumableItems)
                {
                    // Only consumable tactical items are dropped; non-consumable ready items stay.
                    readyItems.RemoveRange(classDef.InitialReadyItems.OfType<TacticalItemDef>().Where((TacticalItemDef t) => t.IsConsumable));
                }
            }

            geoCharacter._equipmentItems.AddRange(readyItems.Select((ItemDef p) => new GeoItem(p, 1)));
            if (generationParams == null || generationParams.HasInventoryItems)
            {
                geoCharacter._inventoryItems.AddRange(classDef.InitialInventoryItems.Select((ItemDef p) => new GeoItem(p, 1)));
            }

            geoCharacter.InitNewCharacter();

            return geoCharacter;
        }

        /// <summary>
        /// Raises OnCharacterRemoved with this unit; nothing is raised when there are no
        /// subscribers.
        /// </summary>
        public void CharacterRemoved()
        {
            this.OnCharacterRemoved?.Invoke(this);
        }

        /// <summary>
        /// Order matters: items are reloaded first, then Init builds stats and computes Max, and
        /// only then is Health filled, so it fills to the computed Max.
        /// </summary>
        private void InitNewCharacter()
        {
            _armourItems.ForEach(delegate (GeoItem p)
            {
                p.ReloadForFree();
            });
            _equipmentItems.ForEach(delegate (GeoItem p)
            {
                p.ReloadForFree();
            });
            _inventoryItems.ForEach(delegate (GeoItem p)
            {
                p.ReloadForFree();
            });
            Init();
            Health.SetToMax();
        }

        /// <summary>
        /// Shared by new units and by PostRead after loading; it rebuilds everything that is not
        /// serialized and subscribes to progression and fatigue events. Calling it twice would add
        /// the handlers twice.
        /// </summary>
        private void Init()
        {
            // Class tags are added without duplicates; faction tags then use the exclusive replace
            // mode, so they may displace tags of the same exclusive kind.
            GameTags.AddNotContained(ClassDef.TacticalActorBaseDef.GameTags);
            if (FactionDef != null)
            {
                GameTags.MergeRange(FactionDef.UnitsAdditionalTags, GameTagAddMode.ReplaceExistingExclusive);
            }

            Identity?.ApplyGameTags(GameTags);
            if (Progression != null)
            {
                GameTags.AddNotContained(Progression.GetClassTags());
            }

            Health.Owner = this;
            // Health has no negative range: its ratio, which UpdateStats keeps, is Value over Max.
            Health.SetMin(0f, false);
            // Health lives in the same repository as the other stats, so CreateDeployData exports
            // it with them.
            _statsRepo.AddStat(Health);

            // The chassis gives the innate body parts; items without a BodyPartAspectDef are
            // skipped.
            AddonDef skeletonChassisAddonDef = ClassDef?.GetAddonsMangerDef()?.SkeletonChassisAddonDef;
            if (skeletonChassisAddonDef != null)
            {
                _bodyParts.AddRange(from item in skeletonChassisAddonDef.OfType<TacticalItemDef>()
                                    select item.BodyPartAspectDef into bp
                                    where bp != null
                                    select bp);
            }

            if (_progression != null)
            {
                _progression.StatModifiedCallback += new CharacterProgression.StatModified(OnStatsModified);
                _progression.OnAbilityAdded += new CharacterProgression.AbilityAdded(OnAbilityAdded);
                _progression.OnNewSpecializationAdded += OnNewSpecializationAdded;

                // Only needed on load or at setup; abilities learned later add their tags through
                // OnAbilityAdded.
                foreach (PassiveModifierAbilityDef passiveModifierAbilityDef in _progression.Abilities.OfType<PassiveModifierAbilityDef>())
                {
                    AddTagsFromAbility(passiveModifierAbilityDef);
                }
            }

            if (_fatigue != null)
            {
                _fatigue.OnHungerDaysChanged += new Action<CharacterFatigue>(OnHungerDaysChanged);
                _fatigue.Stamina.Owner = this;
            }

            // Must exist before UpdateStats, which calls InitStats on it and reads Strength,
            // Willpower and Speed through it.
            CharacterStats = new CharacterStats(this, _statsRepo);
            // True so _statsBodyparts is filled from the chassis and armour before the first
            // calculation.
            UpdateStats(true);
        }

        /// <summary>
        /// Reapplies only identity tags; class, faction and ability tags are left as they are.
        /// </summary>
        public void RefreshTags()
        {
            Identity?.ApplyGameTags(GameTags);
        }

        /// <summary>
        /// Attaches fatigue once; a second call logs an error and keeps the first. Subscribing here
        /// means hunger changes trigger a stat update.
        /// </summary>
        public void AddFaitgue(CharacterFatigue fatigue)
        {
            if (_fatigue != null)
            {
                Debug.LogError(string.Format("Character {0} already has fatigue components added", this));
                return;
            }
            _fatigue = fatigue;
            _fatigue.Stamina.Owner = this;
            _fatigue.OnHungerDaysChanged += new Action<CharacterFatigue>(OnHungerDaysChanged);
            UpdateStats(false);
        }

        /// <summary>
        /// Attaches progression once; a second call logs an error. It wires the same three handlers
        /// as Init and adds the main specialization's class tag.
        /// </summary>
        public void AddProgression(CharacterProgression progression)
        {
            if (_progression != null)
            {
                Debug.LogError(string.Format("Character {0} already has progression added", this));
                return;
            }

            _progression = progression;
            _progression.StatModifiedCallback += new CharacterProgression.StatModified(OnStatsModified);
            _progression.OnAbilityAdded += new CharacterProgression.AbilityAdded(OnAbilityAdded);
            _progression.OnNewSpecializationAdded += OnNewSpecializationAdded;
            GameTags.AddNotContained(_progression.MainSpecDef.ClassTag);
            UpdateStats(false);
        }

        /// <summary>
        /// Each new specialization adds its class tag, then reports to the level's achievement
        /// tracker, so a current level with GeoLevelController is required.
        /// </summary>
        private void OnNewSpecializationAdded(SpecializationDef spec)
        {
            GameTags.Add(spec.ClassTag);
            GameUtl.CurrentLevel().GetComponent<GeoLevelController>().AchievmentTracker.AllDualClassComboProgress(this);
        }

        /// <summary>
        /// Swaps the old faction's unit tags and passive modifiers for the new faction's, then
        /// recalculates stats without rebuilding body parts.
        /// </summary>
        protected override void FactionChanged(GeoFactionDef oldFactionDef, GeoFactionDef newFactionDef)
        {
            GeoLevelController levelController = GameUtl.CurrentLevel().GetComponent<GeoLevelController>();

            // Cleared first, so a faction without passive character modifiers leaves the unit with
            // none.
            PassiveModifiers.Clear();
            if (oldFactionDef != null)
            {
                GameTags.RemoveRange(oldFactionDef.UnitsAdditionalTags);
                levelController.GetFaction(oldFactionDef);
            }
            if (newFactionDef != null)
            {
                GameTags.MergeRange(newFactionDef.UnitsAdditionalTags, GameTagAddMode.ReplaceExistingExclusive);
                GeoFaction faction = levelController.GetFaction(newFactionDef);
                // When the new faction has no modifiers, the list simply stays empty after the
                // Clear above.
                if (faction.FactionStatModifiers?.PassiveCharacterModifiers != null)
                {
                    SetPassiveModifiers(faction.FactionStatModifiers.PassiveCharacterModifiers);
                }
            }

            UpdateStats(false);
        }

        /// <summary>
        /// Each add recalculates stats at once; adding the same def twice keeps both entries in the
        /// list.
        /// </summary>
        public void AddPassiveModifier(PassiveModifierAbilityDef mod)
        {
            PassiveModifiers.Add(mod);
            UpdateStats();
        }

        /// <summary>
        /// Replaces the whole list with a copy of the given sequence.
        /// </summary>
        public void SetPassiveModifiers(IEnumerable<PassiveModifierAbilityDef> mods)
        {
            PassiveModifiers = new List<PassiveModifierAbilityDef>(mods);
            UpdateStats();
        }

        /// <summary>
        /// Only passive modifier abilities change stats, so other abilities just go through the tag
        /// step, which ignores them too.
        /// </summary>
        private void OnAbilityAdded(TacticalAbilityDef ability)
        {
            AddTagsFromAbility(ability);
            if (ability is PassiveModifierAbilityDef)
            {
                UpdateStats();
            }
        }

        private void AddTagsFromAbility(TacticalAbilityDef ability)
        {
            if (ability is PassiveModifierAbilityDef mod)
            {
                // Each distinct item tag that the modifier affects becomes a unit tag.
                IEnumerable<GameTagDef> gameTagDefs = mod.ItemTagStatModifications.Select((EquipmentItemTagStatModification s) => s.ItemTag).Distinct<GameTagDef>();
                GameTags.AddNotContained(gameTagDefs);
            }
        }

        /// <summary>
        /// The changed attribute and its values are not used; any change triggers a full
        /// recalculation and an achievement check.
        /// </summary>
        private void OnStatsModified(CharacterBaseAttribute stat, int prevValue, int newValue)
        {
            UpdateStats();
            GameUtl.CurrentLevel().GetComponent<GeoLevelController>().AchievmentTracker.MaxSoldierStatsProgress(this);
        }

        private void OnHungerDaysChanged(CharacterFatigue fatigue)
        {
            UpdateStats();
        }

        /// <summary>
        /// With progression, one view element per specialization; without it, the unit's own single
        /// view element.
        /// </summary>
        public ICollection<ViewElementDef> GetClassViewElementDefs()
        {
            if (_progression != null)
            {
                return _progression.GetSpecializations().Select((SpecializationDef p) => p.ViewElementDef).ToArray();
            }

            return new ViewElementDef[] { ViewElementDef };
        }

        /// <summary>
        /// Chassis items that have a body part aspect; returns null, not an empty list, when the
        /// class has no skeleton chassis.
        /// </summary>
        public List<TacticalItemDef> GetBodyParts()
        {
            AddonDef skeletonChassisAddonDef = ClassDef?.GetAddonsMangerDef()?.SkeletonChassisAddonDef;
            if (skeletonChassisAddonDef != null)
            {
                List<TacticalItemDef> tacticalItemDefs = new List<TacticalItemDef>();
                tacticalItemDefs.AddRange(skeletonChassisAddonDef.OfType<TacticalItemDef>().Where((TacticalItemDef item) => item.BodyPartAspectDef != null));
                return tacticalItemDefs;
            }

            return null;
        }

        /// <summary>
        /// Passive modifiers come first, then learned abilities; duplicates are not removed.
        /// </summary>
        public List<TacticalAbilityDef> GetTacticalAbilities()
        {
            List<TacticalAbilityDef> tacticalAbilities = new List<TacticalAbilityDef>();
            tacticalAbilities.AddRange(PassiveModifiers);
            if (Progression != null)
            {
                tacticalAbilities.AddRange(Progression.Abilities);
            }

            return tacticalAbilities;
        }

        /// <summary>
        /// An empty equipment list returns true; the first item the unit's tags are not proficient
        /// with returns false.
        /// </summary>
        public bool IsProficientWithAllWeapons(GameTagDef allClassesDef)
        {
            foreach (GeoItem equipmentItem in EquipmentItems)
            {
                if (!CommonCharacterUtils.IsActorProficientWithItem(GameTags, equipmentItem.ItemDef, allClassesDef))
                {
                    return false;
                }
            }

            return true;
        }

        public override string GetName()
        {
            return Identity.Name;
        }

        public void Rename(string newName)
        {
            Identity.Name = newName;
        }

        /// <summary>
        /// A null argument leaves that list unchanged. Only an armour change rebuilds body part
        /// stats; equipment and inventory just refresh CarryWeight. With freeReload, only the lists
        /// actually replaced are reloaded.
        /// </summary>
        public void SetItems(IEnumerable<GeoItem> armour = null, IEnumerable<GeoItem> equipment = null, IEnumerable<GeoItem> inventory = null, bool freeReload = false)
        {
            bool recalc = false;
            if (armour != null)
            {
                _armourItems.Clear();
                _armourItems.AddRange(armour);
                if (freeReload)
                {
                    _armourItems.ForEach(delegate (GeoItem item)
                    {
                        item.ReloadForFree();
                    });
                }

                recalc = true;
            }

            if (equipment != null)
            {
                _equipmentItems.Clear();
                _equipmentItems.AddRange(equipment);
                if (freeReload)
                {
                    _equipmentItems.ForEach(delegate (GeoItem item)
                    {
                        item.ReloadForFree();
                    });
                }
            }

            if (inventory != null)
            {
                _inventoryItems.Clear();
                _inventoryItems.AddRange(inventory);
                if (freeReload)
                {
                    _inventoryItems.ForEach(delegate (GeoItem item)
                    {
                        item.ReloadForFree();
                    });
                }
            }

            // Weight is always recomputed from all three lists, including any left unchanged; for
            // example armour 5 and 3, equipment 2, and no inventory give 10.
            float weight = _armourItems.Sum((GeoItem i) => i.CommonItemData.Weight);
            weight += _equipmentItems.Sum((GeoItem i) => i.CommonItemData.Weight);
            weight += _inventoryItems.Sum((GeoItem i) => i.CommonItemData.Weight);

            CarryWeight.Set(weight, true);
            // Runs after the weight is set, and keeps the health ratio while armour body parts
            // change Max.
            if (recalc)
            {
                UpdateStats(true);
            }
        }

        /// <summary>
        /// Brings the battle outcome back onto this unit: health, experience, items and, for mind
        /// control, death.
        /// </summary>
        public virtual void ApplyTacInstanceData(TacActorUnitResult result)
        {
            // Set before SetItems; the later stat update keeps this value's ratio against Max
            // rather than the raw value.
            Health.Set(result.Health.Value, true);
            OtherStats.Clear();
            if (_progression != null)
            {
                // Progression receives only the difference; for example 100 saved and 160 from
                // battle adds 60, so level-up handling runs for the gain.
                int experienceGain = result.LevelProgression.Experience - _progression.LevelProgression.Experience;
                _progression.LevelProgression.AddExperience(experienceGain);
            }

            // Mounted items become body part items unless one with the same ItemDef is already
            // there. This changes result.BodypartItems itself.
            if (result.MountedEquipmentItems != null)
            {
                foreach (ItemData item in result.MountedEquipmentItems)
                {
                    if (result.BodypartItems.All((ItemData bp) => bp.ItemDef != item.ItemDef))
                    {
                        result.BodypartItems.Add(item);
                    }
                }
            }

            // All three lists are non-null here, so all are replaced and the armour branch
            // rebuilds stats.
            SetItems(result.BodypartItems.Select((ItemData itemData) => new GeoItem(itemData)), result.EquipmentItems.Select((ItemData equipmentData) => new GeoItem(equipmentData)), result.InventoryItems.Select((ItemData inventoryData) => new GeoItem(inventoryData)));

            // Done last so the recalculation in SetItems cannot overwrite the zero.
            if (result.HasStatus<MindControlStatusDef>())
            {
                Health.Set(0.0f, true);
            }
        }

        /// <summary>
        /// Packs tags, stats, items, identity, fatigue and progression into battle data, and marks
        /// the deployment as unique, guaranteed to spawn and prioritised.
        /// </summary>
        public override ActorDeployData CreateDeployData()
        {
            _ = GameUtl.GameComponent<DefRepository>().GetComponent<SharedData>().SharedGameTags;

            List<GameTagDef> gameTags = GameTags.ToList();
            List<Status> statuses = new List<Status>();

            TacCharacterData tacticalData = new TacCharacterData();
            tacticalData.ComponentSetTemplate = ClassDef.TemplateComponentSetDef;

            // Extra stats from OtherStats come first, followed by the repository stats including
            // Health.
            List<BaseStat> stats = OtherStats.ToList();
            stats.AddRange(_statsRepo.Stats);

            tacticalData.GameTags = gameTags.ToArray();
            tacticalData.Stats.AddRange(stats);
            tacticalData.Statuses.AddRange(statuses);
            tacticalData.InventoryItemsData = InventoryItems.Select((GeoItem p) => p.ToItemData()).ToList();
            tacticalData.EquipmentItemsData = EquipmentItems.Select((GeoItem p) => p.ToItemData()).ToList();
            tacticalData.BodypartItemsData = ArmourItems.Select((GeoItem p) => p.ToItemData()).ToList();
            tacticalData.ViewElementDef = ViewElementDef;
            tacticalData.Name = Identity.Name;
            tacticalData.Id = Id;
            // Must follow the stats copy above, since it removes the will points stat from that
            // list.
            StartWithMaxWillPoints(tacticalData);
            if (Fatigue != null)
            {
                Fatigue.ApplyToTacticalInstance(tacticalData);
            }

            if (_progression != null)
            {
                tacticalData.Abilites = _progression.Abilities.ToArray();
                tacticalData.LevelProgression = _progression.LevelProgression;
                tacticalData.Strength = _progression.Strength;
                tacticalData.Will = _progression.Will;
                tacticalData.Speed = _progression.Speed;
            }

            ActorDeployData actorDeployData = new ActorDeployData(tacticalData)
            {
                ActorTags = ClassDef.DeploymentTags.ToList(),
                CanBeInitialDeployment = true,
                Unique = true,
                DeployCost = DeploymentCost,
                ChanceWeight = 1f,
                CanFailToSpawn = false,
                DeployWithPriority = true
            };
            // Class deployment tags come first; additional tags are added only when not already
            // present.
            actorDeployData.ActorTags.AddNotContained(AdditionalDeploymentTags);
            if (_debugAdditonalDeploymentTags != null)
            {
                actorDeployData.ActorTags.AddRange(_debugAdditonalDeploymentTags);
            }

            return actorDeployData;
        }

        private static readonly string _wpStatName = StatModificationTarget.WillPoints.ToString();

        /// <summary>
        /// Removes the first stat named after WillPoints, if any, so the saved value is not passed
        /// to battle, and sets CurrentWP to -1.
        /// </summary>
        private static void StartWithMaxWillPoints(TacCharacterData instanceData)
        {
            BaseStat baseStat = instanceData.Stats.FirstOrDefault((BaseStat s) => s.Name == _wpStatName);
            if (baseStat != null)
            {
                instanceData.Stats.Remove(baseStat);
            }
            instanceData.CurrentWP = -1;
        }

        /// <summary>
        /// Does nothing for dead or full-health units; otherwise adds the amount, capped at Max.
        /// </summary>
        public void Heal(float amount)
        {
            if (!IsAlive)
            {
                return;
            }

            if (!IsInjured)
            {
                return;
            }
            Health.AddRestrictedToMax(amount);
        }

        /// <summary>
        /// Sums the chassis body parts, not armour, and adds the progression bonuses when
        /// progression exists; for example chassis Endurance 10 plus Strength 4 gives 14.
        /// </summary>
        public BaseCharacterStats GetProgressionBaseStats()
        {
            BaseCharacterStats result = default;
            foreach (BodyPartAspectDef bodyPartAspectDef in _bodyParts)
            {
                result.Endurance += bodyPartAspectDef.Endurance;
                result.Speed += bodyPartAspectDef.Speed;
                result.Willpower += bodyPartAspectDef.WillPower;
            }

            if (Progression != null)
            {
                result.Endurance += Progression.Strength;
                result.Speed += Progression.Speed;
                result.Willpower += Progression.Will;
            }
            return result;
        }

        /// <summary>
        /// Rebuilds every derived stat from the template, body parts and passive modifiers, then
        /// restores Health to its previous fill ratio.
        /// </summary>
        private void UpdateStats(bool recalculateBodparts = false)
        {
            // Armour aspects of type CombinationHolder are excluded; only the chassis and the real
            // armour parts count.
            if (recalculateBodparts)
            {
                _statsBodyparts.Clear();
                _statsBodyparts.AddRange(_bodyParts);
                foreach (ItemDef itemDef in ArmourItems.Select((GeoItem i) => i.ItemDef))
                {
                    _statsBodyparts.AddRange(from p in itemDef.OfType<TacticalItemDef>()
                                             select p.BodyPartAspectDef into i
                                             where i != null && !(i.Type == BodyPartType.CombinationHolder)
                                             select i);
                }
            }

            // Taken before InitStats can change Max. A Max of 0 (not yet computed) counts as full,
            // so the first calculation fills health.
            float ratio = ((float)Health.Max > 0.0f) ? Health.Ratio : 1f;
            if (_progression != null)
            {
                // Learned passive modifiers are combined with the faction or externally given
                // ones.
                IEnumerable<PassiveModifierAbilityDef> mods = _progression?.Abilities.OfType<PassiveModifierAbilityDef>();
                mods = mods.Concat(PassiveModifiers);
                BaseCharacterStats bonusStats = new BaseCharacterStats(_progression.Strength, _progression.Will, _progression.Speed);
                CharacterStats.InitStats(ClassDef.TemplateComponentSetDef, _statsBodyparts, mods, bonusStats);

                // Fatigue lowers each attribute from its maximum; for example Strength IntMax 14
                // with StrengthMod 3 becomes 11. Without fatigue nothing is taken off.
                Strength.Set(Strength.IntMax - (_fatigue?.StrengthMod ?? 0), true);
                Willpower.Set(Willpower.IntMax - (_fatigue?.WillMod ?? 0), true);
                Speed.Set(Speed.IntMax - (_fatigue?.SpeedMod ?? 0), true);
                // Bounds of the point stats derived from these attributes are reset, and carry
                // weight modifiers reapplied on the new values.
                CharacterStats.SetCompositePointStatsBounds(ClassDef.TacticalActorBaseDef);
                CarryWeight.ReapplyModifications();
            }
            else
            {
                // Without progression there are no bonus stats and no fatigue reductions.
                CharacterStats.InitStats(ClassDef.TemplateComponentSetDef, _statsBodyparts, PassiveModifiers, null);
            }

            // Example: 30 of 40 is ratio 0.75; if Max becomes 60 the unit gets 45. Rounding can
            // shift the value by one point.
            Health.Set(Mathf.RoundToInt(ratio * (float)Health.Max), true);
        }

        public override string ToString()
        {
            return Identity.Name;
        }

        /// <summary>
        /// Used by the deserializer; the private constructor gives empty containers that the saved
        /// members then fill.
        /// </summary>
        [SerializeCustomCreate]
        private static GeoCharacter CustomCreateCharacter(SerializedObjectData serObj, GeoTacUnitId Id)
        {
            return new GeoCharacter(Id);
        }

        /// <summary>
        /// After the saved members are read, Init rebuilds the non-serialized state and stats, just
        /// as for a new unit but without reloading items or refilling health.
        /// </summary>
        [SerializeCallback(Kind = SerializationCallback.PostRead)]
        private void InitAfterDeserialiaztion(SerializedObjectData serObj)
        {
            Init();
        }
    }
}
