using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Equipments;
using System;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

/// <summary>
/// Base implementation of a damage receiver for tactical actors
/// </summary>
public class DamageReceiverImplementation : IDamageReceiver
{
    public delegate void DamageReceiverStatusChanged(IDamageReceiver receiver, float prevValue, float unclampedValue);
    public IDamageReceiver EventSenderOverride;
    public TacticalActorBase _actorBase;
    public ItemSlot _itemSlot;
    public TacticalActorBase GetActor()
    {        
        return _actorBase;
    }

    /// <summary>
    /// Owner of health and armor values. 
    /// This can be same component or another (by reference)
    /// Should be used to initialize human readable name of the hit target in GetDisplayName()
    /// </summary>
    public IDamageReceiver Parent { get; set; }
    public IDamageReceiver GetParent()
    {
        return Parent;
    }
    private StatusStat _hitPoints = new StatusStat();
    public StatusStat GetHealth()
    {
        return _hitPoints;
    }
    private StatusStat _armor = new StatusStat();
    public StatusStat GetArmor()
    {
        return _armor;
    }


    /// <summary>
    /// No parent means a standalone object; any parent makes this an actor target. This type never
    /// reports BodyPart.
    /// </summary>
    public Effects.DamageApplicationType GetApplicationType()
    {
        if (GetParent() == null)
        {
            return Effects.DamageApplicationType.Object;
        }
        else
        {
            return Effects.DamageApplicationType.Actor;
        }
    }
    /// <summary>
    /// On which part of actor should projectiles aim at by default
    /// </summary>
    public Transform AimPoint { get; set; }
    public Transform GetAimPoint()
    {
        return AimPoint;
    }

    /// <summary>
    /// Name of the slot this hit target is mounted on
    /// </summary>
    public string GetSlotName()
    {
        return _itemSlot?.GetSlotName() ?? "";
    }
    /// <summary>
    /// For UI purposes
    /// </summary>
    public string GetDisplayName()
    {
        // Slot name wins over the parent's name; empty string when neither exists.
        return _itemSlot?.DisplayName ?? Parent?.GetDisplayName() ?? "";
    }

    /// <summary>
    /// Is still alive and shootable
    /// </summary>
    public bool Enabled
    {
        get
        {
            // Health at or below 1e-05 counts as dead, so tiny float leftovers after subtraction
            // do not keep a target shootable.
            return GetHealth() > 1e-05f;
        }
    }

    /// <summary>
    /// Call once: each call adds the health and armor handlers again, so events would fire twice.
    /// Min and max are both zeroed, so both stats start at zero until set elsewhere.
    /// </summary>
    public void Init()
    {
        GetHealth().StatChangeEvent += OnHealthChanged;
        GetArmor().StatChangeEvent += OnArmorChanged;

        _hitPoints.SetMin(0, true);
        _hitPoints.SetMax(0, true);
        _armor.SetMin(0, true);
        _armor.SetMax(0, true);
    }
    public void OnActorEnterPlay(TacticalActorBase actor, ItemSlot itemSlot)
    {
        _actorBase = actor;
        _itemSlot = itemSlot;

    }
    public void OnActorExitPlay()
    {
        _actorBase = null;
        _itemSlot = null;
    }
    public void ApplyDamage(DamageResult damageResult)
    {
        // Damage to a dead actor is dropped; a receiver with no actor (a plain object) still takes
        // damage.
        if (_actorBase != null && _actorBase.IsDead)
        {
            return;
        }

        // Armor is reduced before health, so armor notices fire before any health threshold
        // events.
        GetArmor().Subtract(damageResult.ArmorDamage);
        GetHealth().Subtract(damageResult.HealthDamage);
    }

    /// <summary>
    /// Event that allows to overwrite event sender
    /// </summary>
    public event DamageReceiverStatusChanged ReachingZeroHealth;
    /// <summary>
    /// Event that allows to overwrite event sender
    /// </summary>
    public event DamageReceiverStatusChanged ReachedZeroHealth;
    /// <summary>
    /// Event that allows to overwrite event sender
    /// </summary>
    public event DamageReceiverStatusChanged NoLongerAtZeroHealth;
    public void OnHealthChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
    {
        // Only Set changes can cross the zero-health threshold here; other change kinds are
        // ignored.
        if (change != StatChangeType.Value)
        {
            return;
        }

        // Uses the same 1e-05 threshold as Enabled, so "was alive" and "is alive" are judged
        // alike.
        bool wasEnabled = prevValue > 1e-05f;
        bool isEnabled = Enabled;

        // Fires only on the transition from alive to dead, never again while health stays at zero.
        // ReachingZeroHealth always fires before ReachedZeroHealth.
        if (!isEnabled && wasEnabled)
        {
            // Listeners receive EventSenderOverride when set, so a tracker can stand in as the
            // sender.
            ReachingZeroHealth?.Invoke(EventSenderOverride ?? this, prevValue, unclampedValue);
            ReachedZeroHealth?.Invoke(EventSenderOverride ?? this, prevValue, unclampedValue);
        }

        // Fires when health rises from zero above the threshold, e.g. 0 to 5 after healing.
        if (!wasEnabled && isEnabled)
        {
            NoLongerAtZeroHealth?.Invoke(EventSenderOverride ?? this, prevValue, unclampedValue);
        }
    }
    private void OnArmorChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
    {
        TacticalActorBase actor = GetActor();
        // Notices need an actor view; objects without an actor show nothing.
        if (actor == null)
        {
            return;
        }

        // Delta is signed: armor 20 to 15 shows -5.
        float delta = stat.Value - prevValue;
        if (change == StatChangeType.Value && !Utl.IsZero(delta, 0.00001f))
        {
            actor.TacticalActorViewBase.ShowNotification("Armor", delta, this);
        }
    }
    public float GetDamageMultiplierFor(Effects.DamageTypes.DamageTypeBaseEffectDef damageType, object source = null)
    {
        if (GetActor() != null)
        {
            return GetActor().GetDamageMultiplierFor(damageType, source);
        }
        else
        {
            // Without an actor, damage is neither scaled up nor down.
            return 1.0f;
        }
    }
}
