/*
 * Tracks damage on copies of a receiver's health and armour, so simulated hits never change the
 * real stats. StatChangeTracker listens to one stat's change event and counts changes, deltas and
 * min/max landings. A partial reset closes one run; a full reset starts over. DamageTracker owns
 * two copied stats and one tracker for each. ResetTracking re-copies the prototype's values with
 * listening switched off, so restoring them is not counted as damage.
 */
using Base.Core;
using Base.Entities.Statuses;
using Base.Utils.Maths;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public class StatChangeTracker
{
    public StatusStat Stat;
    /// <summary>
    /// Counts every value event, including those that leave the value unchanged. NonZeroChanges
    /// counts only real moves.
    /// </summary>
    public int Changes;
    public int NonZeroChanges;
    public int TimesAtMin;
    public int TimesAtMax;
    public int ChangesSinceReset;
    public int TimesWithAnyChangeBetweenResets;

    public float Delta;
    public float DeltaMin;
    public float DeltaMax;
    public float DeltaSinceReset;

    public StatChangeTracker(StatusStat stat)
    {
        this.Stat = stat;
        this.Reset(false);
        this.SetEnabled(true);
    }

    public void SetEnabled(bool enable)
    {
        if (enable)
        {
            this.Stat.StatChangeEvent += this.OnStatChange;
        }
        else
        {
            this.Stat.StatChangeEvent -= this.OnStatChange;
        }
    }

    /// <summary>
    /// Only value changes are counted. A change within 0.00001 of the previous value still counts
    /// in Changes and ChangesSinceReset but adds no delta. For example, health going from 50 to 38
    /// adds -12 to both deltas. A non-zero change that lands on the stat's minimum counts toward
    /// TimesAtMin, which the prediction uses as its kill count.
    /// </summary>
    private void OnStatChange(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
    {
        if (change != StatChangeType.Value)
        {
            return;
        }

        this.Changes++;
        this.ChangesSinceReset++;
        if (Utl.Equals(prevValue, (float)stat.Value, 0.00001f))
        {
            return;
        }

        this.NonZeroChanges++;
        float valueChange = (float)stat.Value - prevValue;
        Delta += valueChange;
        this.DeltaSinceReset += valueChange;

        if (Utl.Equals((float)stat.Value, (float)((StatusStat)stat).Min, 0.00001f))
        {
            this.TimesAtMin++;
        }

        if (Utl.Equals((float)stat.Value, (float)((StatusStat)stat).Max, 0.00001f))
        {
            this.TimesAtMax++;
        }
    }

    /// <summary>
    /// A partial reset ends one run. It widens DeltaMin and DeltaMax with that run's delta,
    /// including 0 for a run without a hit, and counts the run if anything changed. A full reset
    /// clears all totals and sets the bounds to opposite infinities, so the first partial reset
    /// sets both. Either way, the per-run counters start again at zero.
    /// </summary>
    public void Reset(bool deltaOnly)
    {
        if (deltaOnly)
        {
            DeltaMin = Mathf.Min(DeltaMin, DeltaSinceReset);
            DeltaMax = Mathf.Max(DeltaMax, DeltaSinceReset);
            if (this.ChangesSinceReset > 0)
            {
                this.TimesWithAnyChangeBetweenResets++;
            }
        }
        else
        {
            this.Changes = 0;
            this.NonZeroChanges = 0;
            this.TimesAtMin = 0;
            this.TimesAtMax = 0;
            this.TimesWithAnyChangeBetweenResets = 0;
            this.Delta = 0.0f;
            this.DeltaMin = float.PositiveInfinity;
            this.DeltaMax = float.NegativeInfinity;
        }

        this.DeltaSinceReset = 0.0f;
        this.ChangesSinceReset = 0;
    }
}

public class DamageTracker : IDamageReceiver
{
    public IDamageReceiver Target { get; private set; }
    public IDamageReceiver Prototype { get; private set; }
    public DamageTracker Parent { get; private set; }

    public StatusStat Health { get; private set; } = new StatusStat();
    public StatusStat Armor { get; private set; } = new StatusStat();

    public StatChangeTracker HealthTracker { get; private set; }
    public StatChangeTracker ArmorTracker { get; private set; }


    /// <summary>
    /// Builds new trackers on the copied stats and fully resets them from the prototype. It must be
    /// called before any method that reads Prototype. Parent links a body-part tracker to its
    /// actor's tracker.
    /// </summary>
    public void SetPrototype(IDamageReceiver prototype, DamageTracker parent = null)
    {
        this.Prototype = prototype;
        Parent = parent;
        this.HealthTracker = new StatChangeTracker(this.Health);
        this.ArmorTracker = new StatChangeTracker(this.Armor);
        this.ResetTracking(true);
    }

    public void OverrideTarget(IDamageReceiver targetReceiver)
    {
        this.Target = targetReceiver;
    }

    /// <summary>
    /// Listening is switched off while the prototype's value is copied, so the restore is not
    /// recorded as a change. A null source leaves the copied stat as it is. With resetAllStats
    /// false, only the per-run data is folded and cleared.
    /// </summary>
    private void ResetTracker(StatChangeTracker tracker, StatusStat sourceStat, bool resetAllStats)
    {
        tracker.SetEnabled(false);
        if (sourceStat != null)
        {
            tracker.Stat.CopyFrom(sourceStat, true);
        }

        tracker.Reset(!resetAllStats);
        tracker.SetEnabled(true);
    }

    public void ResetTracking(bool resetAllStats)
    {
        this.ResetTracker(this.HealthTracker, this.Prototype.GetHealth(), resetAllStats);
        this.ResetTracker(this.ArmorTracker, this.Prototype.GetArmor(), resetAllStats);
    }

    /// <summary>
    /// A part tracker reports the actor from its parent's prototype. The result is null if the
    /// prototype is not a TacticalActorBase.
    /// </summary>
    public TacticalActorBase GetActor()
    {
        return (Parent != null ? Parent.Prototype : Prototype) as TacticalActorBase;
    }

    public IDamageReceiver GetParent()
    {
        return Parent;
    }

    /// <summary>
    /// Armour is reduced before health, and only the tracker's own copied stats change.
    /// </summary>
    public void ApplyDamage(DamageResult damageResult)
    {
        this.Armor.Subtract(damageResult.ArmorDamage);
        this.Health.Subtract(damageResult.HealthDamage);
    }

    public StatusStat GetHealth()
    {
        return this.Health;
    }

    public StatusStat GetArmor()
    {
        return this.Armor;
    }

    /// <summary>
    /// An overriding target set through OverrideTarget takes precedence over the prototype's aim
    /// point.
    /// </summary>
    public Transform GetAimPoint()
    {
        if (this.Target != null)
        {
            return this.Target.GetAimPoint();
        }

        return this.Prototype.GetAimPoint();
    }

    public string GetSlotName()
    {
        return this.Prototype.GetSlotName();
    }

    public string GetDisplayName()
    {
        return this.Prototype.GetDisplayName();
    }

    public DamageApplicationType GetApplicationType()
    {
        return this.Prototype.GetApplicationType();
    }

    public float GetDamageMultiplierFor(DamageTypeBaseEffectDef damageType, object source = null)
    {
        return this.Prototype.GetDamageMultiplierFor(damageType, source);
    }
}
