/*
 * Builds and maintains the viewer faction's encyclopedia of entries grouped into categories. Init
 * restores the inspected entry IDs and extra defs from saved data, subscribes to faction events,
 * then fills the categories from static def databases, completed research, manufacturable items
 * and the saved extra defs. Later research completions, storage additions, new characters,
 * aircraft and newly manufacturable items feed the same AddEntry path, which skips a source
 * already present in its category. Start must run before Init, because Init reads _level.
 * RecordInstanceData copies the inspected IDs and extra defs for saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTagsSharedData;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Core;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Research;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Levels
{
    [RequireComponent(typeof(GeoLevelController))]
    public class GeoPhoenixpedia : MonoBehaviour
    {
        // Properties

        public PhoenixpediaCategory[] Categories;
        /// <summary>
        /// Completed research with this tag is filed under Aliens instead of Research.
        /// </summary>
        public ResearchTagDef AlienResearchTagDef;
        /// <summary>
        /// Completed research with this tag produces no entry at all.
        /// </summary>
        public ResearchTagDef ReverseEngineeredTagDef;

        // Fields

        private List<string> _inspectedEntryIds = new List<string>();
        /// <summary>
        /// Defs that got an entry through AddEntryFromDef (storage items, vehicles). They are saved
        /// and replayed on load, because those entries are not rebuilt from research or
        /// manufacturing.
        /// </summary>
        private List<BaseDef> _additionalEntries = new List<BaseDef>();

        private GeoLevelController _level;
        private GeoFaction _faction;
        private SharedGameTagsDataDef _sharedTags;
        private DefRepository _defRepository;

        // Methods

        public void Start()
        {
            this._level = this.GetComponent<GeoLevelController>();
        }
        public void Init(InstanceData instanceData)
        {
            if (instanceData != null && instanceData.InspectedEntryIds != null)
            {
                // The IDs are restored before any entry is added so that AddEntry marks already
                // inspected entries as not new.
                _inspectedEntryIds.AddRange(instanceData.InspectedEntryIds);
            }

            _faction = _level.ViewerFaction;
            _faction.ResearchCompletedEventHandler += OnReserachCompleted;
            _faction.ItemStorage.ItemAdded += OnStorageItemAdded;
            _faction.CharacterAdded += OnCharacterAdded;
            _faction.VehicleAdded += OnAirVehicleAdded;
            _sharedTags = GameUtl.GameComponent<SharedData>().SharedGameTags;
            _defRepository = GameUtl.GameComponent<DefRepository>();

            AddStaticEntries();

            if (_faction.Research != null)
            {
                foreach (ResearchElement research in _faction.Research.Completed)
                {
                    this.AddResearchEntry(research);
                }
            }

            if (_faction.Manufacture != null)
            {
                // The handler is subscribed here and existing items are added in the loop that
                // follows; AddEntry drops any repeated source.
                _faction.Manufacture.OnNewManufacturableItemsAdded += OnNewManufacturableItemsAdded;
                foreach (IManufacturable item in _faction.Manufacture.ManufacturableItems)
                {
                    this.AddManufactureEntry(item);
                }
            }

            if (instanceData != null)
            {
                // With a null list, the ?. yields a null Count, the comparison is false and the
                // loop is skipped.
                if (instanceData.AdditionalEntries?.Count > 0)
                {
                    foreach (var entry in instanceData?.AdditionalEntries)
                    {
                        AddEntryFromDef(entry);
                    }
                }
            }
        }
        /// <summary>
        /// Keeps _inspectedEntryIds in step with the flag: marking an entry new removes its ID, and
        /// marking it seen adds the ID once. Nothing changes when the flag already matches.
        /// </summary>
        public void SetIsNewEntry(PhoenixpediaEntry entry, bool newEntry)
        {
            if (entry.IsNew == newEntry)
            {
                return;
            }

            entry.IsNew = newEntry;
            if (entry.IsNew)
            {
                _inspectedEntryIds.Remove(entry.Source.PhoenixpediaEntryID);
                return;
            }
            Global.AddNotContained(_inspectedEntryIds, entry.Source.PhoenixpediaEntryID);
        }
        private void AddStaticEntries()
        {
            foreach (GeoPhoenixpediaEntriesDbDef phoenixpediaEntries in GameUtl.GameComponent<DefRepository>().GetAllDefs<GeoPhoenixpediaEntriesDbDef>())
            {
                foreach (GeoPhoenixpediaEntriesDbDef.Entry entry in phoenixpediaEntries.GeneratedEntries)
                {
                    AddEntry(phoenixpediaEntries.Category, entry.PhoenixpediaEntry, entry);
                }
            }
        }
        /// <summary>
        /// Only ItemDef is handled. The def is recorded for saving only when AddItemEntry returns
        /// true, so ammo and non-item defs are neither stored nor replayed.
        /// </summary>
        private void AddEntryFromDef(BaseDef def)
        {
            // Ignore defs that have already been added.
            if (_additionalEntries.Contains(def))
            {
                return;
            }

            bool hasBeenAdded = false;

            if (def is ItemDef itemDef)
            {
                hasBeenAdded = AddItemEntry(itemDef);
            }

            if (hasBeenAdded)
            {
                _additionalEntries.Add(def);
            }
        }
        private void OnReserachCompleted(GeoFaction faction, ResearchElement research)
        {
            this.AddResearchEntry(research);
        }
        private void OnNewManufacturableItemsAdded(IManufacturable item)
        {
            this.AddManufactureEntry(item);
        }
        private void OnStorageItemAdded(GeoItem item)
        {
            this.AddEntryFromDef(item.ItemDef);
        }
        private void OnCharacterAdded(GeoFaction controller, GeoCharacter character, IGeoCharacterContainer container)
        {
            if (character.ClassDef.IsVehicle)
            {
                // A ground vehicle character is mapped back to its item def through its class def.
                // Classes with no matching item add nothing.
                GroundVehicleItemDef groundVehicleItemDef = _level.CharacterGenerator.GetVehicleItemDefFromClassDef(character.ClassDef);
                if (groundVehicleItemDef != null)
                {
                    AddEntryFromDef(groundVehicleItemDef);
                }
            }
        }
        private void OnAirVehicleAdded(GeoFaction controller, GeoVehicle vehicle)
        {
            ComponentSetDef componetnSetDef = vehicle.GetComponent<ComponentSet>().SetDef;
            // An aircraft's item def is the first VehicleItemDef whose ComponentSetDef is the same
            // as the vehicle's component set.
            VehicleItemDef vehicleId = _defRepository.GetAllDefs<VehicleItemDef>().FirstOrDefault(i => i.ComponentSetDef == componetnSetDef);
            if (vehicleId != null)
            {
                AddEntryFromDef(vehicleId);
            }
        }
        /// <summary>
        /// The reverse-engineered check runs first, so research carrying both tags still gets no
        /// entry.
        /// </summary>
        private void AddResearchEntry(ResearchElement research)
        {
            if (research.ResearchDef.Tags.Contains(ReverseEngineeredTagDef))
            {
                // Don't show that research has been completed for reverse engineered items
                return;
            }

            PhoenixpediaCategoryType category = PhoenixpediaCategoryType.Research;
            if (research.ResearchDef.Tags.Contains(AlienResearchTagDef))
            {
                // Add to alien category
                category = PhoenixpediaCategoryType.Aliens;
            }

            PhoenixpediaEntry entry = new PhoenixpediaEntry
            {
                Description = research.ResearchDef.ViewElementDef.CompleteText,
                Title = research.ResearchDef.ViewElementDef.DisplayName1,
                DetailsImage = research.ResearchDef.ViewElementDef.ResearchIconHACK.Asset
            };

            // The ResearchDef is the entry source, so completing the same research again adds
            // nothing.
            AddEntry(category, entry, research.ResearchDef);
        }
        private void AddManufactureEntry(IManufacturable item)
        {
            if (!(item is ItemDef itemDef))
            {
                return;
            }

            AddItemEntry(itemDef);
        }
        /// <summary>
        /// Returns false only for ammo. It returns true even when AddEntry then drops the entry as
        /// a duplicate or for a missing category. The source is RelatedItemDef, so two item defs
        /// that share a related def collapse into one entry.
        /// </summary>
        private bool AddItemEntry(ItemDef item)
        {
            if (item.Tags.Contains(_sharedTags.AmmoTag))
            {
                return false;
            }

            PhoenixpediaCategoryType category = PhoenixpediaCategoryType.Equipment;
            // Vehicle types are checked first. Otherwise the related tactical def decides: the
            // armor tag takes priority over being a WeaponDef, and anything else stays Equipment.
            // For example, an item whose related def is an untagged WeaponDef lands in Weapons.
            if (item is VehicleItemDef || item is GroundVehicleItemDef)
            {
                category = PhoenixpediaCategoryType.Vehicles;
            }
            else if (item.RelatedItemDef is TacticalItemDef tacticalItemDef)
            {
                if (tacticalItemDef.Tags.Contains(_sharedTags.ArmorTag))
                {
                    category = PhoenixpediaCategoryType.Armor;
                }
                else if (tacticalItemDef is WeaponDef)
                {
                    category = PhoenixpediaCategoryType.Weapons;
                }
            }

            PhoenixpediaEntry entry = new PhoenixpediaEntry
            {
                Description = item.RelatedItemDef.ViewElementDef.Description,
                Title = item.RelatedItemDef.GetDisplayName(),
                DetailsImage = item.GetDetailedImage(),
                ItemImage = item.GetSmallIcon()
            };

            AddEntry(category, entry, item.RelatedItemDef);
            return true;
        }

        // Public api

        public IReadOnlyList<PhoenixpediaEntry> GetEntriesForCategory(PhoenixpediaCategoryType type)
        {
            PhoenixpediaCategory category = GetCategoryByID(type);
            if (category == null)
            {
                // Reading from a missing category throws, while AddEntry only logs and returns.
                throw new Exception($"Tried to get phoenixpedia entries for non-existing category '{type}'");
            }

            return category.Entries;
        }
        public PhoenixpediaCategory GetCategoryByID(PhoenixpediaCategoryType category)
        {
            // Returns the first category with a matching Type, or null if none matches.
            return Categories.FirstOrDefault(c => c.Type == category);
        }
        /// <summary>
        /// Duplicates are detected by source reference within the target category only. The same
        /// source can sit in two categories if it is added under different types.
        /// </summary>
        public void AddEntry(PhoenixpediaCategoryType type, PhoenixpediaEntry entry, IPhoenixpediaEntrySource source)
        {
            PhoenixpediaCategory category = GetCategoryByID(type);
            if (category == null)
            {
                Debug.LogError($"Cannot ad phoenixpedia entry to non-existing category '{type}'");
                return;
            }

            // Duplicate check
            if (category.Entries.Any(s => s.Source == source))
            {
                return;
            }

            // Set if new
            bool isNew = !_inspectedEntryIds.Contains(source.PhoenixpediaEntryID);

            // Init entry
            entry.Source = source;
            // An entry is new unless its source ID was already inspected, so restored IDs decide
            // the flag.
            entry.IsNew = isNew;
            entry.Category = category;

            // Add
            category.Entries.Add(entry);
        }
        public InstanceData RecordInstanceData()
        {
            // ToList copies both lists, so later changes to the live lists do not alter the
            // returned snapshot.
            return new InstanceData
            {
                InspectedEntryIds = _inspectedEntryIds.ToList(),
                AdditionalEntries = _additionalEntries.ToList()
            };
        }

        // Types

        [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Version = 2)]
        public class InstanceData
        {
            public List<String> InspectedEntryIds;
            public List<BaseDef> AdditionalEntries;
        }
    }
}
