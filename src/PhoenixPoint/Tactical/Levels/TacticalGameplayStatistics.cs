/*
 * Keeps a running total, per tactical item definition, of health plus armor damage dealt to it.
 * Totals live in a serialized dictionary that callers read back through the getter.
 */
using System.Collections.Generic;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels
{
  [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
  public class TacticalGameplayStatistics
  {
    [SerializeMember]
    private Dictionary<TacticalItemDef, TacticalGameplayStatistics.BodypartEvolutionStatisticsData> _bodypartDamageStatistics = new Dictionary<TacticalItemDef, TacticalGameplayStatistics.BodypartEvolutionStatisticsData>();

    public void RegisterBodypartDamage(TacticalItemDef itemDef, DamageResult damage)
    {
        if (_bodypartDamageStatistics.ContainsKey(itemDef))
        {
            // The struct is copied out, so the updated copy must be written back below or the
            // added damage is lost.
            BodypartEvolutionStatisticsData value = _bodypartDamageStatistics[itemDef];
            value.Damage += damage.HealthDamage + damage.ArmorDamage;
            _bodypartDamageStatistics[itemDef] = value;
        }
        else
        {
            // A first hit of 5 health and 3 armor stores 8; a later 4 plus 0 raises it to 12.
            _bodypartDamageStatistics[itemDef] = new BodypartEvolutionStatisticsData
            {
                Damage = damage.HealthDamage + damage.ArmorDamage
            };
        }
        if (DamageLogging.LogItemDamage)
        {
            Debug.Log($"Adding tac item damage statistics for {itemDef} with {damage}");
        }
    }
    
    /// <summary>
    /// Returns the stored dictionary itself, so callers' edits change later totals.
    /// </summary>
    public Dictionary<TacticalItemDef, BodypartEvolutionStatisticsData> GetBodypartDamageStatistics()
    {
        return _bodypartDamageStatistics;
    }

    [SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn)]
    public struct BodypartEvolutionStatisticsData
    {
      public float Damage;
    }
  }
}
