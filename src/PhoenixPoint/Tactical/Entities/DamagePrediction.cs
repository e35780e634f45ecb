/*
 * Holds running totals for one predicted target, or one body part, built up over one or more
 * simulation batches. The derived chances and averages divide those totals by the stored Shots or
 * Simulations counts.
 */
using System.Collections.Generic;

namespace PhoenixPoint.Tactical.Entities;

public sealed class DamagePrediction
{
    public IDamageReceiver Target;
    public TacticalActorBase TacticalActorBase;
    public IDamageDealer DamageDealer;
    public Weapons.Weapon ActorWeapon;
    public string BodyPartSlotName;
    public float AverageArmorDamage;
    public int Shots;
    public int Hits;
    public int BurstHits;
    public float HealthDamage;
    public float ArmourDamage;
    public int TimesAtMinHealth;
    public int Simulations;
    /// <summary>
    /// Per-part results keyed by the tracker that measured each part. Filled only when an actor's
    /// prediction is extracted with parts enabled.
    /// </summary>
    public Dictionary<DamageTracker, DamagePrediction> PartPredictions = new Dictionary<DamageTracker, DamagePrediction>();
    public float HitChancePerBullet => (float)Hits / (float)Shots;
    public float HitChancePerBurst => (float)BurstHits / (float)Simulations;
    public float AverageHealthDamage => HealthDamage / Simulations;
    public float KillChance => (float)TimesAtMinHealth / (float)Simulations;

    /// <summary>
    /// Min starts at float.MaxValue and max at float.MinValue, so the first value assigned sets
    /// both bounds.
    /// </summary>
    private float _healthDamageMin = float.MaxValue;
    private float _healthDamageMax = float.MinValue;

    /// <summary>
    /// The setter only keeps the smaller value. Assigning 12 and then 20 leaves the minimum at 12,
    /// so a plain assignment works as "record this candidate".
    /// </summary>
    public float HealthDamageMin
    {
        get => _healthDamageMin;
        set { if (value < _healthDamageMin) _healthDamageMin = value; }
    }

    /// <summary>
    /// The setter only keeps the larger value. Assigning 20 and then 12 leaves the maximum at 20.
    /// </summary>
    public float HealthDamageMax
    {
        get => _healthDamageMax;
        set { if (value > _healthDamageMax) _healthDamageMax = value; }
    }

    private float _armourDamageMin = float.MaxValue;
    private float _armourDamageMax = float.MinValue;

    public float ArmorDamageMin
    {
        get => _armourDamageMin;
        set { if (value < _armourDamageMin) _armourDamageMin = value; }
    }

    public float ArmorDamageMax
    {
        get => _armourDamageMax;
        set { if (value > _armourDamageMax) _armourDamageMax = value; }
    }
}
