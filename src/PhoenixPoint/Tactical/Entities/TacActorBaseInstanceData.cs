/*
 * Stores the saved state of a tactical actor: its def, name and view overrides, faction, mission
 * links, stats, statuses, inventory and pose. Stats are kept as a list of named BaseStat entries.
 * Health, WillPoints and the lookup and set methods all find entries by name; the enum overloads
 * use the enum value's ToString as that name. ItemData and TacStatData are plain embedded records
 * used by this data.
 */
using Base.Entities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Utils;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using Base.UI;

namespace PhoenixPoint.Tactical.Entities {
    [SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class ItemData
    {
        public ItemDef ItemDef;
        public int Charges;
        public float Health;
        public float Armor;
        public List<ItemData> Ammo;
        public List<GameTagDef> OwnTags;
    }

    [SerializeType(Embedded = true, SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacStatData
    {
        public string Name;

        public float Value { get; set; }

        public override string ToString()
        {
            var value = Value;
            // F1 gives one decimal place: Name Armor with Value 12.345 prints Armor : 12.3.
            return $"{Name} : {value:F1}";
        }
    }
    
    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public class TacActorBaseInstanceData : ActorInstanceData {
        public TacticalActorBaseDef TacticalActorBaseDef;
        
        public ViewElementDef OverrideViewElement;
        public LocalizedTextBind OverrideName;
        public List<GameTagDef> AdditionalGameTags;
        public TacticalFactionDef FactionDef;
        
        public TacMissionParticipant MissionParticipant;
        public GeoTacUnitId GeoUnitId;

        public float Health
        {
            get => GetBaseStatValue(StatModificationTarget.Health);
            set => SetBaseStat(StatModificationTarget.Health, value);
        }

        /// <summary>
        /// A missing Health stat reads as 0, so data with no Health entry counts as not alive.
        /// </summary>
        public bool IsAlive => Health>0;
        
        public float WillPoints
        {
            get => GetBaseStatValue(StatModificationTarget.WillPoints);
            set => SetBaseStat(StatModificationTarget.WillPoints, value);
        }

        /// <summary>
        /// Only StatusStat entries whose names end in _Health match, so Arm_Health matches while
        /// the plain Health stat does not.
        /// </summary>
        public IEnumerable<StatusStat> BodypartsHealth => Stats.OfType<StatusStat>().Where(s => s.Name.EndsWith("_Health"));

        /// <summary>
        /// Stats base values and additional statuses
        /// </summary>
        public List<BaseStat> Stats;
        public List<Status> Statuses;
        public List<ItemData> InventoryItems;
        public PoseTransform ModelPose;
        public int Contribution;
        public UnitHistory CurrentMissionHistory;



        /// <summary>
        /// Replaces each list with a new list holding the same elements. Adding or removing entries
        /// here then leaves other holders of the old list unchanged, but the elements themselves
        /// are still shared.
        /// </summary>
        protected override void UnshareMembers() {
            base.UnshareMembers();
            
            // Like the other lists, AdditionalGameTags is null-checked before copying.
            if (AdditionalGameTags!=null)
               AdditionalGameTags = new List<GameTagDef>(AdditionalGameTags);
            if (Stats!=null)
               Stats = new List<BaseStat>(Stats);
            if (Statuses!=null)
               Statuses = new List<Status>(Statuses);
            if (InventoryItems!=null)
                InventoryItems = new List<ItemData>(InventoryItems);
        }

        public StatusStat GetStatusStat(StatModificationTarget statName) {
            string statNameString = statName.ToString();
            // Matches on both type and name, so a plain BaseStat named Health makes this return
            // null; it also returns null when Stats is null.
            return Stats?.FirstOrDefault(st => st is StatusStat && st.Name == statNameString) as StatusStat;
        }

        public BaseStat GetBaseStat(StatModificationTarget statName) {
            string statNameString = statName.ToString();
            // Returns the first entry with the name, so later duplicates are never seen by any
            // lookup or by SetBaseStat.
            return Stats?.FirstOrDefault(st => st.Name == statNameString);
        }
        
        public BaseStat GetBaseStat(string statName) {
            return Stats?.FirstOrDefault(st => st.Name == statName);
        }

        public float GetBaseStatValue(StatModificationTarget statName) {
            var baseStat = GetBaseStat(statName);
            // Reads EndValue, and returns 0 when the stat or the list is missing, so a missing
            // stat cannot be told apart from a zero one here.
            return baseStat!=null?baseStat.Value.EndValue:0f;
        }
        
        public float GetBaseStatValue(string statName) {
            var baseStat = GetBaseStat(statName);
            return baseStat!=null?baseStat.Value.EndValue:0f;
        }

        public void SetBaseStat(StatModificationTarget statName, float value) {
            SetBaseStat(statName.ToString(), value);
        }
        
        public void SetBaseStat(string statName, float value) {
            var bs=GetBaseStat(statName);
            // Creates the list and the entry on first write, so setting Health on empty data adds
            // one stat named Health.
            if (bs==null) {
                bs=new BaseStat() { Name = statName };
                if (Stats==null)
                    Stats=new List<BaseStat>();
                Stats.Add(bs);
            }

            // Writes BaseValue, not the EndValue that the getters read.
            bs.Value.BaseValue = value;
        }
        
        public TStatus GetStatus<TStatus>() where TStatus : Status {
            // A null Statuses list gives null, the same result as finding no status of the type.
            if (Statuses == null)
                return default;

            // OfType also matches subclasses of TStatus, and the first match in list order wins.
            return Statuses.OfType<TStatus>().FirstOrDefault();
        }
    }
}
