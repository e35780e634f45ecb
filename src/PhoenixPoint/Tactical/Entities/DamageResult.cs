/*
 * Carries the outcome of one hit as a value type: damage split into health and armor parts, the
 * armor-mitigated amount, stun, impact data and origin, and lazily created lists of statuses and
 * stat modifications to apply. A damage receiver takes ArmorDamage and then HealthDamage from its
 * armor and health stats.
 */
using Base.Entities.Statuses;
using Base.Levels;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public struct DamageResult
{
    public DamageTypeBaseEffectDef DamageTypeDef;
    public List<StatusApplication> ApplyStatuses; // status application with custom source
    public List<StatModification> StatModifications;
    public float HealthDamage;
    public float ArmorDamage;
    public float ArmorMitigatedDamage;
    public float StunValue;
    public Vector3 ImpactForce;
    public CastHit ImpactHit;
    public Vector3 DamageOrigin;
    public object Source;

    public override string ToString()
    {
        return $"Health damage {HealthDamage}, Armor damage {ArmorDamage}, Armor mitigate damage {ArmorMitigatedDamage}";
    }

    /// <summary>
    /// Creates the list on first use, so ApplyStatuses stays null while no status has been added; a
    /// status given no customSource falls back to this result's Source.
    /// </summary>
    public void AddStatusApplication(StatusDef statusDef, float value, object customSource = null, object target = null)
    {
        if (ApplyStatuses == null)
        {
            ApplyStatuses = new List<StatusApplication>();
        }
        ApplyStatuses.Add(new StatusApplication()
        {
            StatusDef = statusDef,
            StatusSource = customSource ?? Source,
            StatusTarget = target,
            Value = value
        });
    }

    /// <summary>
    /// Uses the same lazy creation as statuses, so StatModifications is null until the first call.
    /// </summary>
    public void AddStatModification(StatModification statMod, object customSource = null)
    {
        if (StatModifications == null)
        {
            StatModifications = new List<StatModification>();
        }
        StatModifications.Add(statMod);
    }
}
