/*
 * Serialized description of one tactical character, turned into runtime instance data: starting
 * stats, statuses, items, abilities and level progression. GenerateInstanceComponentSetDef
 * overrides the body-state component's body parts. GenerateInstanceData builds a
 * TacActorInstanceData from the fields and prefers the detailed ItemData lists over the plain
 * ItemDef arrays when they are set. FromItemDefs expands plain item defs into item data with full
 * charges and, for items with compatible ammunition, a prefilled ammo list.
 */
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using Base.UI;
using Base.Utils;
using Newtonsoft.Json;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.ActorsInstance
{
    [Serializable]
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacCharacterData : TacActorData
    {
        public GeoTacUnitId Id;

        [Header("Starting stats value:")]
        [Tooltip("-1 sets the hp to max hp")]
        public int CurrentHealth = -1;

        [Tooltip("-1 sets the wp to max wp")]
        public int CurrentWP = -1;

        /// <summary>
        /// The list reference is readonly but its contents can change; GenerateInstanceData copies
        /// both lists with ToList.
        /// </summary>
        public readonly List<BaseStat> Stats = new List<BaseStat>();
        public readonly List<Status> Statuses = new List<Status>();

        [Header("Base stats:")] public int Strength;

        public int Will;
        public int Speed;
        public ItemDef[] BodypartItems = new ItemDef[0];
        public ItemDef[] EquipmentItems = new ItemDef[0];
        public ItemDef[] InventoryItems = new ItemDef[0];
        public TacticalAbilityDef[] Abilites = new TacticalAbilityDef[0];
        public List<ItemData> BodypartItemsData;
        public List<ItemData> EquipmentItemsData;
        public List<ItemData> InventoryItemsData;

        public LevelProgression LevelProgression;

        public override ComponentSetDef GenerateInstanceComponentSetDef()
        {
            var def = base.GenerateInstanceComponentSetDef();

            // BodypartItemsData wins whenever it is non-null, even if it is empty, in which case
            // the body parts become an empty array. The plain BodypartItems array is used only
            // when the data list is null and the array has entries.
            if (BodypartItemsData != null)
            {
                AddOrReplaceComponent(ref def.Components, typeof(CharacterBodyStateDef), null, delegate(ObjectDef bs)
                {
                    var characterBodyStateDef = (CharacterBodyStateDef)bs;
                    characterBodyStateDef.BodyPartsDefs = BodypartItemsData.Select(s => s.ItemDef).ToArray();
                });
            }
            else if (BodypartItems.Length > 0)
            {
                AddOrReplaceComponent(ref def.Components, typeof(CharacterBodyStateDef), null,
                    delegate(ObjectDef bs) { ((CharacterBodyStateDef)bs).BodyPartsDefs = BodypartItems; });
            }

            return def;
        }


        public override ActorInstanceData GenerateInstanceData()
        {
            var data = new TacActorInstanceData
            {
                AdditionalGameTags = GameTags.ToList(),
                Stats = Stats.Where(s => !s.Name.Equals(StatModificationTarget.CarryWeight.ToString(), StringComparison.CurrentCultureIgnoreCase)).ToList(),
                Statuses = Statuses.ToList(),
                InventoryItems = InventoryItemsData ?? FromItemDefs(InventoryItems),
                EquipmentItems = EquipmentItemsData ?? FromItemDefs(EquipmentItems),
                BodypartItems = BodypartItemsData ?? FromItemDefs(BodypartItems),
                AdditionalAbilities = Abilites.ToList(),
                BaseStrength = Strength,
                BaseWill = Will,
                BaseSpeed = Speed,
                LevelProgression = LevelProgression != null && LevelProgression.IsValid ? LevelProgression?.Clone() : null,
                OverrideViewElement = ViewElementDef,
                GeoUnitId = Id,
            };

            if (CurrentHealth >= 0)
            {
                data.Health = CurrentHealth;
            }

            if (CurrentWP >= 0)
            {
                data.WillPoints = CurrentWP;
            }

            // A null or empty Name leaves the instance's name unchanged.
            if (!string.IsNullOrEmpty(Name))
            {
                data.OverrideName = new LocalizedTextBind(Name, !LocalizeName);
            }


            return data;
        }

        /// <summary>
        /// Each def becomes an ItemData with its hit points and armor, plus full charges when it is
        /// a tactical item.
        /// </summary>
        private static List<ItemData> FromItemDefs(IList<ItemDef> itemDefs)
        {
            List<ItemData> itemsData = itemDefs.Select(def => new ItemData
            {
                ItemDef = def,
                Charges = def is TacticalItemDef itemDef ? itemDef.ChargesMax : 0,
                Health = def.HitPoints,
                Armor = def.Armor
            }).ToList();

            foreach (var itemData in itemsData)
            {
                // Items without charges get no ammo list.
                if (itemData.ItemDef.ChargesMax <= 0)
                {
                    continue;
                }

                // Only the first compatible ammunition type is used to fill the ammo list.
                if (itemData.ItemDef is TacticalItemDef defaultWeaponDef &&
                    defaultWeaponDef != null &&
                    defaultWeaponDef.CompatibleAmmunition.Any())
                {
                    itemData.Ammo = new List<ItemData>();

                    var ammoDef = defaultWeaponDef.CompatibleAmmunition[0];
                    if (ammoDef.ChargesMax <= 0)
                    {
                        // A zero-charge ammo def would make the division below divide by zero, so
                        // the item keeps an empty ammo list instead.
                        Debug.LogError($"Ammo with 0 charges {ammoDef}!");
                        continue;
                    }

                    // Integer division: a weapon with 30 max charges and a magazine of 8 gets 3
                    // full magazines, and the remaining 6 charges are not given a magazine.
                    var ammoCount = itemData.ItemDef.ChargesMax / ammoDef.ChargesMax;

                    for (var i = 0; i < ammoCount; i++)
                    {
                        var ammo = new ItemData
                        {
                            ItemDef = ammoDef,
                            Charges = ammoDef != null ? ammoDef.ChargesMax : 0,
                            Health = ammoDef.HitPoints,
                            Armor = ammoDef.Armor
                        };

                        itemData.Ammo.Add(ammo);
                    }
                }
            }

            return itemsData;
        }
    }
}
