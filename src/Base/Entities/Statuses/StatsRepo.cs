/*
 * A flat list of stats with lookup by name and an optional owner. Modifications are routed to the
 * first stat whose name matches, with no owner filter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Base.Entities.Statuses
{
    public class StatsRepo
    {
        public readonly List<BaseStat> Stats = new List<BaseStat>();

        public void AddStat(BaseStat stat)
        {
            Stats.Add(stat);
        }

        public void RemoveStat(BaseStat stat)
        {
            Stats.Remove(stat);
        }

        public bool AddStatModification(StatModification statMod)
        {
            BaseStat stat = GetStat(statMod.StatName);
            if (stat == null)
            {
                Debug.LogError("Cannot add modification, stat " + statMod.StatName);
                // A missing stat logs an error and returns false. StatusComponent then logs a
                // second error when it gets false.
                return false;
            }

            stat.AddStatModification(statMod);
            return true;
        }

        public bool RemoveStatModification(StatModification statMod)
        {
            BaseStat stat = GetStat(statMod.StatName);
            if (stat == null)
            {
                Debug.LogError("Cannot remove modification, stat " + statMod.StatName);
                return false;
            }

            stat.RemoveStatModification(statMod);
            return true;
        }

        public BaseStat GetStat(string name, StatHolder owner = null)
        {
            // A null owner matches any owner. When two stats share a name, the one added first
            // wins.
            return Stats.FirstOrDefault(s => s.Name == name && (owner == null || s.Owner == owner));
        }

        public void ClearStats()
        {
            Stats.Clear();
        }
    }
}
