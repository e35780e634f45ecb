/*
 * Reports end-of-mission statistics to the Amplitude client: per weapon, per skill, per player
 * soldier and per kind of enemy met, then a level-finished event. A first pass reads the
 * contribution history of each player actor. It files items into lists keyed by ability or weapon
 * def and adds damage dealt, damage received and healing into totals per actor. The later passes
 * only read those dictionaries, so the first pass must finish before them. All events carry the
 * same mission id string, and nothing is computed when the client is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Defs;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Missions;
using UnityEngine;

namespace PhoenixPoint.Tactical.Telemetry
{
    public static class TacticalTelemetry
    {
        public static void ProcessGameOverTelemetry(TacticalMap map, TacMission tacMission, TacticalFaction playerFaction, TacticalFaction winnerFaction)
        {
            AmplitudeWebClient instance = AmplitudeWebClient.Instance;
            // Returns before any history is read, so a disabled client costs nothing.
            if (!instance.Enabled)
            {
                return;
            }
            // This id tags every event sent below, so one mission's events can be grouped.
            string missionGuid = tacMission.TacMissionDef.MissionData.MissionId.ToString();
            // These four dictionaries group history items by the ability or weapon def on each
            // item, and the weapon and skill passes read them.
            Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>> abilityUsages = new Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>>();
            Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>> abilityApSpent = new Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>>();
            Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>> abilityWpSpent = new Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>>();
            Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>> weaponDamage = new Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>>();
            // Totals per actor, filled through TryIncActorValue and read in the per-soldier pass.
            Dictionary<TacticalActor, float> damageDealtByActor = new Dictionary<TacticalActor, float>();
            Dictionary<TacticalActor, float> damageReceivedByActor = new Dictionary<TacticalActor, float>();
            Dictionary<TacticalActor, float> healingByActor = new Dictionary<TacticalActor, float>();
            using (IEnumerator<TacticalActor> enumerator = playerFaction.TacticalActors.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    TacticalActor actor = enumerator.Current;
                    // Actors without a contribution add no history, but the per-soldier pass still
                    // reports them with a contribution of 0.
                    if (actor.Contribution != null)
                    {
                        // OfType drops history items of any other class.
                        foreach (TacticalMissionUnitHistoryItem tacticalMissionUnitHistoryItem in actor.Contribution.History.GetItemsList().OfType<TacticalMissionUnitHistoryItem>())
                        {
                            switch (tacticalMissionUnitHistoryItem.Type)
                            {
                                case UnitHistoryItemType.AbilityAPSpent:
                                    TacticalTelemetry.AddItem(abilityApSpent, tacticalMissionUnitHistoryItem.AbilityDef, tacticalMissionUnitHistoryItem);
                                    break;
                                case UnitHistoryItemType.AbilityUsage:
                                    TacticalTelemetry.AddItem(abilityUsages, tacticalMissionUnitHistoryItem.AbilityDef, tacticalMissionUnitHistoryItem);
                                    break;
                                case UnitHistoryItemType.AbilityWPSpent:
                                    TacticalTelemetry.AddItem(abilityWpSpent, tacticalMissionUnitHistoryItem.AbilityDef, tacticalMissionUnitHistoryItem);
                                    break;
                                case UnitHistoryItemType.DamageDealt:
                                    // Damage with no weapon def is left out of the per-weapon
                                    // stats, but still counts toward the actor's damage total
                                    // below.
                                    if (tacticalMissionUnitHistoryItem.WeaponDef)
                                    {
                                        TacticalTelemetry.AddItem(weaponDamage, tacticalMissionUnitHistoryItem.WeaponDef, tacticalMissionUnitHistoryItem);
                                    }
                                    TacticalTelemetry.TryIncActorValue(damageDealtByActor, actor, tacticalMissionUnitHistoryItem);
                                    break;
                                case UnitHistoryItemType.HealingDone:
                                    TacticalTelemetry.TryIncActorValue(healingByActor, actor, tacticalMissionUnitHistoryItem);
                                    break;
                                case UnitHistoryItemType.DamageReceived:
                                    TacticalTelemetry.TryIncActorValue(damageReceivedByActor, actor, tacticalMissionUnitHistoryItem);
                                    break;
                                // Any other history type is ignored.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            using (Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>>.Enumerator weaponEnumerator = weaponDamage.GetEnumerator())
            {
                while (weaponEnumerator.MoveNext())
                {
                    KeyValuePair<BaseDef, List<TacticalMissionUnitHistoryItem>> weaponGroup = weaponEnumerator.Current;
                    // The cast holds because items only reach weaponDamage keyed by their
                    // WeaponDef.
                    WeaponDef weaponDef = (WeaponDef)weaponGroup.Key;
                    // The distinct, non-null abilities found on this weapon's damage items.
                    // Abilities used with the weapon that never dealt damage are not in this set.
                    HashSet<TacticalAbilityDef> abilities = Global.ToHashSet<TacticalAbilityDef>(Enumerable.Where<TacticalAbilityDef>(Enumerable.Select<TacticalMissionUnitHistoryItem, TacticalAbilityDef>(weaponGroup.Value, (TacticalMissionUnitHistoryItem item) => item.AbilityDef), (TacticalAbilityDef ability) => ability != null));
                    float usages = 0f;
                    float apSpent = 0f;
                    using (HashSet<TacticalAbilityDef>.Enumerator abilityEnumerator = abilities.GetEnumerator())
                    {
                        while (abilityEnumerator.MoveNext())
                        {
                            TacticalAbilityDef ability = abilityEnumerator.Current;
                            // The predicate counts only the usage and AP items made with this
                            // weapon. For example, if Shoot was used twice with this weapon and
                            // once with another, only the two uses are counted here.
                            usages += TacticalTelemetry.TrySumItemPoints(abilityUsages, ability, (TacticalMissionUnitHistoryItem it) => it.WeaponDef == weaponDef);
                            apSpent += TacticalTelemetry.TrySumItemPoints(abilityApSpent, ability, (TacticalMissionUnitHistoryItem it) => it.WeaponDef == weaponDef);
                        }
                    }
                    float totalDamage = weaponGroup.Value.Sum((TacticalMissionUnitHistoryItem item) => item.Points);
                    // Usage points are summed as floats and cut to an int for the event.
                    instance.OnMissionEndPerWeaponStats(weaponDef.name, totalDamage, apSpent, (int)usages, missionGuid);
                }
            }
            using (Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>>.Enumerator skillEnumerator = abilityUsages.GetEnumerator())
            {
                while (skillEnumerator.MoveNext())
                {
                    KeyValuePair<BaseDef, List<TacticalMissionUnitHistoryItem>> skillGroup = skillEnumerator.Current;
                    // Shoot, bash and the shared stand-by ability are left out of the per-skill
                    // stats.
                    if (!(skillGroup.Key is ShootAbilityDef) && !(skillGroup.Key is BashAbilityDef) && skillGroup.Key != CommonHelpers.GetSharedGameTags().StandByAbility)
                    {
                        float skillUsages = skillGroup.Value.Sum((TacticalMissionUnitHistoryItem item) => item.Points);
                        // With no predicate, AP and WP are summed over every weapon the skill was
                        // used with.
                        float skillApSpent = TacticalTelemetry.TrySumItemPoints(abilityApSpent, skillGroup.Key, null);
                        float skillWpSpent = TacticalTelemetry.TrySumItemPoints(abilityWpSpent, skillGroup.Key, null);
                        instance.OnMissionEndPerSkillStats(skillGroup.Key.name, skillApSpent, skillWpSpent, (int)skillUsages, missionGuid);
                    }
                }
            }
            foreach (TacticalActor tacticalActor in playerFaction.TacticalActors)
            {
                // The key sorts the class names, so actors with the same classes get the same key
                // whatever the order of their tags.
                string unitClassGuid = TacticalTelemetry.ExtractClassTagsHash(tacticalActor.GameTags);
                int contributionValue = (tacticalActor.Contribution != null) ? tacticalActor.Contribution.Contribution : 0;
                int soldierLevel = (tacticalActor.LevelProgression != null) ? tacticalActor.LevelProgression.Level : 0;
                // Actors with no entry get 0 from TryGetValue.
                damageDealtByActor.TryGetValue(tacticalActor, out var totalDamageDealt);
                damageReceivedByActor.TryGetValue(tacticalActor, out var totalDamageReceived);
                healingByActor.TryGetValue(tacticalActor, out var totalHealing);
                instance.OnMissionEndPerSoldierStats(unitClassGuid, contributionValue, soldierLevel, totalDamageDealt, totalDamageReceived, totalHealing, tacticalActor.IsDead, missionGuid);
            }
            // Each enemy class key maps to [enemy count, total deployment cost].
            Dictionary<string, int[]> enemyStats = new Dictionary<string, int[]>();
            // Enemies are taken relative to the player faction.
            foreach (TacticalActor enemyActor in map.GetTacActors<TacticalActor>(playerFaction, FactionRelation.Enemy))
            {
                string classesHash = TacticalTelemetry.ExtractClassTagsHash(enemyActor.GameTags);
                int[] counters;
                if (!enemyStats.TryGetValue(classesHash, out counters))
                {
                    counters = new int[]
                    {
                        0,
                        0
                    };
                    enemyStats.Add(classesHash, counters);
                }
                counters[0]++;
                counters[1] += enemyActor.DeploymentCost;
            }
            foreach (KeyValuePair<string, int[]> keyValuePair in enemyStats)
            {
                int count = keyValuePair.Value[0];
                // The count is at least 1, since an entry is only created just before it is
                // incremented. For example, two enemies costing 10 and 20 give an average of 15.
                float avgCost = (float)keyValuePair.Value[1] / (float)count;
                instance.OnMissionEndPerEncounteredEnemy(keyValuePair.Key, count, avgCost, missionGuid);
            }
            // Sent last, after all the per-item events.
            instance.OnTacticalLevelFinished(winnerFaction, missionGuid);
        }

        /// <summary>
        /// Adds an item to the list for its def, creating the list on first use. An item with a
        /// null def is logged as an error and dropped.
        /// </summary>
        private static void AddItem(Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>> dict, BaseDef keyDef, TacticalMissionUnitHistoryItem item)
        {
            if (keyDef == null)
            {
                Debug.LogError(string.Format("Trying to inc telemetry value for null def with item {0}.", item));
                return;
            }
            List<TacticalMissionUnitHistoryItem> keyItems;
            if (!dict.TryGetValue(keyDef, out keyItems))
            {
                keyItems = new List<TacticalMissionUnitHistoryItem>();
                dict.Add(keyDef, keyItems);
            }
            keyItems.Add(item);
        }

        /// <summary>
        /// Adds the item's points to the actor's running total. An actor with no entry yet starts
        /// from 0.
        /// </summary>
        private static void TryIncActorValue(Dictionary<TacticalActor, float> dict, TacticalActor actor, TacticalMissionUnitHistoryItem item)
        {
            float currentValue;
            dict.TryGetValue(actor, out currentValue);
            dict[actor] = currentValue + item.Points;
        }

        /// <summary>
        /// Returns 0 when the def has no list. A null predicate counts every item; otherwise only
        /// items that match it are summed.
        /// </summary>
        private static float TrySumItemPoints(Dictionary<BaseDef, List<TacticalMissionUnitHistoryItem>> dict, BaseDef keyDef, Func<TacticalMissionUnitHistoryItem, bool> predicate = null)
        {
            float sum = 0f;
            List<TacticalMissionUnitHistoryItem> keyItems;
            if (dict.TryGetValue(keyDef, out keyItems))
            {
                foreach (TacticalMissionUnitHistoryItem historyItem in keyItems)
                {
                    if (predicate == null || predicate(historyItem))
                    {
                        sum += historyItem.Points;
                    }
                }
            }
            return sum;
        }

        /// <summary>
        /// Builds the class key: class names sorted and joined with "-". For example, classes
        /// Sniper and Assault give "Assault-Sniper".
        /// </summary>
        private static string ExtractClassTagsHash(GameTagsList tags)
        {
            IOrderedEnumerable<string> source = from name in Enumerable.Select<ClassTagDef, string>(tags.FindTagsOfType<ClassTagDef>(), (ClassTagDef t) => t.className)
                                                orderby name
                                                select name;
            return string.Join("-", source);
        }
    }
}
