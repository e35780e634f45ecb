using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities.Statuses;
using Base.Utils;
using Base.Utils.Maths;
using Base.Levels;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.DamageKeywords;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Effects.DamageTypes;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities;

public sealed class DamagePredictor
{
    public float ProjectileSpreadMultiplier;
    public Weapons.Weapon Weapon { get; private set; }
    public TacticalAbility Ability { get; private set; }
    public Vector3 ShooterPosition { get; private set; }

    /// <summary>
    /// The ability constructor leaves Weapon null, so in that case the shooter comes from the
    /// ability.
    /// </summary>
    public TacticalActor Shooter => Weapon != null ? Weapon.TacticalActor : Ability.TacticalActor;
    public TacticalAbilityTarget Target { get; private set; }
    public int Simulations { get; private set; }

    public readonly HashSet<ITargetDummyProvider> PredictedActors = new HashSet<ITargetDummyProvider>();

    /// <summary>
    /// Keyed by reference identity, so two receivers that compare equal still get separate
    /// trackers.
    /// </summary>
    public readonly Dictionary<IDamageReceiver, DamageTracker> PredictedObjects =
        new Dictionary<IDamageReceiver, DamageTracker>(ReferenceEqualityComparer.Instance);

    public bool IgnoreDamageToObjects { get; private set; }

    public DamagePredictor(Weapons.Weapon weapon, float projectilesSpreadMultiplier, Vector3 shooterPosition, TacticalAbilityTarget target, bool ignoreDamageToObjects)
    {
        this.Weapon = weapon;
        this.ShooterPosition = shooterPosition;
        this.Target = target;
        this.IgnoreDamageToObjects = ignoreDamageToObjects;
        ProjectileSpreadMultiplier = projectilesSpreadMultiplier;
    }
        
    public DamagePredictor(TacticalAbility ability, Vector3 shooterPosition, TacticalAbilityTarget target)
    {
        this.Ability = ability;
        this.ShooterPosition = shooterPosition;
        this.Target = target;
    }

    /// <summary>
    /// HashSet.Add returns false for a provider already registered, so a repeated call neither
    /// re-places the dummy nor resets its trackers. When activating, a dead actor or one with an
    /// executing ability has its dummy placed in its current pose. Any other actor's dummy is
    /// placed in idle at actor.Pos. A structure only gets its dummy colliders switched on.
    /// </summary>
    private void TryAddPredictedActor(ITargetDummyProvider dummyProvider, bool activateDummy)
    {
        if (PredictedActors.Add(dummyProvider))
        {
            if (activateDummy)
            {
                if (dummyProvider is TacticalActor actor && actor)
                {
                    CharacterTargetDummy dummy = actor.TargetDummy;
                    if (actor.IsDead || actor.HasExecutingAbility(null, false)) dummy.PlaceForCurrentPose(true);
                    else dummy.PlaceForIdle(actor.Pos, false, true);
                }

                if (dummyProvider is StructuralTargets.StructuralTarget structure && structure)
                {
                    structure.TargetDummy.ActivateColliders();
                }
            }

            dummyProvider.ITargetDummy.ResetDamageTrackers(true);
        }
    }

    /// <summary>
    /// Used only when Weapon is set, because the payload comes from the weapon. Providers that are
    /// not dummy-ready are dropped. For sphere and cone payloads, an actor is kept if any of its
    /// aim points lies in the area. For example, with AoeRadius 3, an aim point 2.5 from the
    /// target's working position qualifies. Other delivery types keep every ready provider.
    /// </summary>
    private void TryAddPredictedActor(IEnumerable<ITargetDummyProvider> dummyProviders, bool activateDummy)
    {
        var actors = dummyProviders.Where(d => d.IsDummyReady);
        var payload = Weapon.GetDamagePayload();
        IEnumerable<ITargetDummyProvider> targetsInsideArea = null;

        if (payload.DamageDeliveryType == DamageDeliveryType.Sphere)
        {
            Vector3 sphereOrigin = Target.GetWorkingPosition();
            float sphereRadius = payload.AoeRadius;
            targetsInsideArea = actors.Where(d => ((TacticalActorBase)d).GetAimPoints().Any(p =>
                (p.transform.position - sphereOrigin).magnitude <= sphereRadius));
        }

        else if (payload.DamageDeliveryType == DamageDeliveryType.Cone)
        {
            // The cone tip comes from the weapon actor's current Pos, not from ShooterPosition.
            // Its axis runs toward the target, its length is the payload range and its radius is
            // the cone radius.
            var origin = Weapon.TacticalActor.TacticalPerception.GetShotOrigin(Weapon, Weapon.TacticalActor.Pos, Target, null, 0);
            var cone = new Cone
            {
                Tip = origin,
                Forward = (Target.GetWorkingPosition() - origin).normalized,
                Height = payload.Range,
                Radius = payload.ConeRadius
            };
            targetsInsideArea = actors.Where(d => ((TacticalActorBase)d).GetAimPoints().Any(p => cone.Contains(p.transform.position)));
        }

        // Materialised once, so the aim-point geometry is not re-evaluated while actors are being
        // registered.
        if (targetsInsideArea != null)
            actors = targetsInsideArea.ToArray();

        foreach (ITargetDummyProvider dummyProvider in actors)
        {
            TryAddPredictedActor(dummyProvider, activateDummy);
        }
    }

    /// <summary>
    /// Only objects or tactical actor bases get a tracker. The tracker is created on first request,
    /// with the receiver as its prototype and no parent, and is reused afterwards.
    /// </summary>
    private DamageTracker GetTrackerForObject(IDamageReceiver receiver)
    {
        if (!receiver.IsObjectOrTacActorBase()) return null;
        if (!this.PredictedObjects.TryGetValue(receiver, out DamageTracker tracker))
        {
            tracker = new DamageTracker();
            tracker.SetPrototype(receiver, null);
            this.PredictedObjects.Add(receiver, tracker);
        }

        return tracker;
    }

    /// <param name="receiver">The <see cref="IDamageReceiver"/> supposed to provide the tracker.</param>
    /// <returns>The receiver providing tracking, which can be the <paramref name="receiver"/> itself,
    /// or a different instance tracking damage to the same actor/object that will take this damage,
    /// e.g. a target dummy receiver or simulated object receiver.</returns>
    public IDamageReceiver GetPredictingReceiver(IDamageReceiver receiver)
    {
        if (receiver == null) return null;
        // A tracker is already a predicting receiver, so passing a result back in returns it
        // unchanged.
        if (receiver.IsTracker()) return receiver;
            
        // Actors return their dummy tracker.
        if (receiver.GetActor() is not ITargetDummyProvider actor) // other (non actor) objects return tracker
            return GetTrackerForObject(receiver);
        return actor.ITargetDummy.GetTracker(receiver);
    }

    public IEnumerable<ITargetDummy> GetPlacedTargetDummies()
    {
        foreach (var tactical in this.PredictedActors)
        {
            yield return tactical.ITargetDummy;
        }
    }

    public IEnumerable<TacticalActorBase> GetPredictedActorsAndStructures()
    {
        return PredictedActors.OfType<TacticalActorBase>();
    }

    /// <summary>
    /// Returns true when a cast hit should not count for prediction. That happens when nothing
    /// damageable was hit, when the hit resolves to a tracker, when it resolves to an actor that is
    /// not registered, whose dummy is inactive, or which is a structure, or when it resolves to an
    /// object with no tracker yet.
    /// </summary>
    public bool IgnorePredicted(CastResult result)
    {
        var damageable = UnityUtil.GetComponentInParent<IDamageable>(result.Collider, AddonPhysicsCrashHackFix.HierarchyCouldBeDisabled);
        if (damageable == null) return true;

        var hitPoint = result.Point;
        var damageDirection = result.Cast.Ray.direction;
        // An overlap cast has no surface hit point, so the collider's position is used instead,
        // with the direction measured from the cast origin.
        if (result.Cast.IsOverlap())
        {
            hitPoint = result.Collider.transform.position;
            damageDirection = hitPoint - result.Cast.Ray.origin;
        }

        var receiver = damageable.GetDamageReceiverForHit(hitPoint, damageDirection);
        if (receiver == null) return true;
        if (receiver.IsTracker()) return true;

        if (receiver.GetActor() is ITargetDummyProvider dummyActor)
        {
            return !PredictedActors.Contains(dummyActor) || !dummyActor.ITargetDummy.IsActive || dummyActor is StructuralTargets.StructuralTarget;
        }

        return !this.PredictedObjects.ContainsKey(receiver);
    }

    private void ResetDamageTrackersOnDummies(bool resetAllStats)
    {
        foreach (var tactical in GetPlacedTargetDummies())
        {
            tactical.ResetDamageTrackers(resetAllStats);
        }
    }

    private void DeactivateTargetDummies()
    {
        foreach (ITargetDummy tactical in GetPlacedTargetDummies())
        {
            tactical.Deactivate();
        }
    }

    /// <summary>
    /// Returns the prediction unchanged once it has reached the simulation limit. A tactical
    /// actor's armour damage is summed over its body-part trackers and divided by the number of
    /// health slots. Its health comes from the tracker for the actor itself. A structure uses one
    /// tracker for both values.
    /// </summary>
    public DamagePrediction ExtractActorPrediction(DamagePrediction lastPrediction, TacticalActorBase actor, int damageSimulationsLimit, bool parts = true)
    {
        if (lastPrediction.Simulations >= damageSimulationsLimit) return lastPrediction;

        bool isTac = actor is TacticalActor;
        int bodyPartCount = 1;
        float totalArmorDamage = 0f;
        DamageTracker tracker = null;

        ITargetDummy dummy;
        if (isTac)
        {
            TacticalActor tac = (TacticalActor)actor;
            bodyPartCount = tac.BodyState.GetHealthSlots().Count();
            dummy = tac.TargetDummy;
            // Compares the dummy's child trackers against the real health slots. A mismatch is
            // only logged, and extraction continues.
            if (dummy.GetAllTrackers().Count(tc => tc.Parent != null) != tac.BodyState.GetHealthSlots().Count())
            {
                UnityEngine.Debug.LogError($"Dummy {dummy.GetAllTrackers().Count(tc => tc.Parent != null)} " +
                                   $"and real {tac.BodyState.GetHealthSlots().Count()} body parts count do not match.", tac);
            }

            // Body-part trackers are summed for armour; the actor's own tracker is read
            // separately for health.
            totalArmorDamage = dummy.GetAllTrackers()
                .Where(tc => tc.Parent != null)
                .Sum(tc => tc.ArmorTracker.Delta);
            tracker = dummy.GetTracker(tac);
        }
        else
        {
            StructuralTargets.StructuralTarget structure = (StructuralTargets.StructuralTarget)actor;
            dummy = structure.TargetDummy;
            tracker = dummy.GetTracker(structure);
            totalArmorDamage = tracker.ArmorTracker.Delta;
        }

        // Cleared because the whole-actor prediction belongs to no single slot. Part predictions
        // set their own slot name.
        lastPrediction.BodyPartSlotName = "";
        this.UpdatePrediction(lastPrediction, tracker, totalArmorDamage, bodyPartCount);
        if (isTac & parts)
        {
            // Iterates every tracker the dummy returns, without filtering by parent. Each one gets
            // its own prediction, created the first time it is seen and updated in place after
            // that.
            foreach (DamageTracker partTracker in dummy.GetAllTrackers())
            {
                DamagePrediction partPrediction = null;
                lastPrediction.PartPredictions.TryGetValue(partTracker, out partPrediction);
                if (partPrediction == null)
                {
                    partPrediction = new DamagePrediction();
                    lastPrediction.PartPredictions.Add(partTracker, partPrediction);
                }

                lastPrediction.PartPredictions[partTracker] = this.ExtractPredictionFromPart(partPrediction, partTracker, damageSimulationsLimit);
            }
        }
        return lastPrediction;
    }   

    /// <summary>
    /// Applies one tracker's health and armour to the prediction as a single body part, and records
    /// the part's slot name.
    /// </summary>
    public DamagePrediction ExtractPredictionFromPart(DamagePrediction lastPrediction, DamageTracker tracker, int simulationsLimit)
    {
        if (lastPrediction.Simulations >= simulationsLimit) return lastPrediction;

        lastPrediction.BodyPartSlotName = tracker.GetSlotName();
        this.UpdatePrediction(lastPrediction, tracker, tracker.ArmorTracker.Delta, 1);
        return lastPrediction;
    }

    /// <summary>
    /// The ability path always runs projectileSimulationsPerFrame times and also registers the
    /// shooter, so effects on itself are tracked. The weapon path, when simulations is negative,
    /// spreads the projectile budget over the projectiles one attack fires. For example, 100
    /// projectiles with 3 shots of 4 projectiles gives ceil(100 / 12) = 9 runs.
    /// </summary>
    public void Simulate(Action onResultsReady, bool simulation, int projectileSimulationsPerFrame, int millisecondsForSimulationsPerFrame, int simulations = -1)
    {
        bool isAbility = Ability != null;
        Vector3 shotOrigin = Vector3.zero;

        if (isAbility)
        {
            simulations = projectileSimulationsPerFrame;
            TryAddPredictedActor((ITargetDummyProvider)Shooter, simulation);
        }
        else
        {
            int projectilesPerFrame = projectileSimulationsPerFrame;
            if (simulations < 0)
            {
                simulations = Mathf.CeilToInt(projectilesPerFrame /
                    ((float)Weapon.GetNumberOfShots(Target.AttackType,1) * (float)Weapon.ProjectilesPerShot));
            }
            // Computed once from ShouldPosition's counterpart ShooterPosition, so every run fires
            // from the same origin.
            shotOrigin = Shooter.TacticalPerception.GetShotOrigin(Weapon, ShooterPosition, Target, null, 0);
        }

        Simulations = simulations;

        // A target actor that is not a dummy provider adds no predicted actor here.
        if (Target.GetTargetActor() is ITargetDummyProvider actor)
        {
            TryAddPredictedActor(actor, simulation);
        }
        else if (Target.GetTargetActor() == null)
        {
            // With no target actor (a ground target) every ready actor on the map is considered,
            // filtered by the payload area when a weapon is used.
            IEnumerable<ITargetDummyProvider> levelActors = Shooter.Map
                .GetActors<TacticalActorBase>(null)
                .OfType<ITargetDummyProvider>();
            if (Weapon != null) TryAddPredictedActor(levelActors, simulation);
            else foreach (var levelActor in levelActors.Where(d => d.IsDummyReady)) TryAddPredictedActor(levelActor, simulation);
        }

        var stopwatch = new Stopwatch();
        stopwatch.Start();

        // The time check runs after each run, so at least one run happens whenever simulations is
        // positive. On timeout, Simulations is set to the runs actually done so that the shot
        // totals in UpdatePrediction stay consistent.
        for (var i = 0; i < simulations; i++)
        {
            if (isAbility)
            {
                Ability.Simulate(Target, this);
            }
            else
            {
                Weapon.SimulateFire(shotOrigin, Target, this, simulation, ProjectileSpreadMultiplier);
            }
            
            // A partial reset after every run folds that run's change into the trackers' per-run
            // minimum and maximum and counts the runs that had any change.
            this.ResetDamageTrackersOnDummies(false);
            if (stopwatch.ElapsedMilliseconds >= millisecondsForSimulationsPerFrame)
            {
                Simulations = i + 1;
                break;
            }
        }

        stopwatch.Stop();

        // Called before the dummies are deactivated, so the callback can still read their
        // trackers.
        onResultsReady();

        this.DeactivateTargetDummies();
    }

    /// <summary>
    /// Returns lastPrediction without simulating once the limit is reached. Otherwise the result is
    /// assigned inside the callback, which Simulate invokes before it returns.
    /// </summary>
    public DamagePrediction Simulate(TacticalActorBase actorBase, DamagePrediction lastPrediction, bool simulation, int damageSimulationsLimit, int projectilesSimulationsPerFrame, int milliSecondsForSimulationsPerFrame, int simulations = -1)
    {
        if (lastPrediction.Simulations >= damageSimulationsLimit) return lastPrediction;

        DamagePrediction prediction = null;
        this.Simulate(() =>
        {
            prediction = this.ExtractActorPrediction(lastPrediction, actorBase, damageSimulationsLimit);
            return;
        }, simulation, projectilesSimulationsPerFrame, milliSecondsForSimulationsPerFrame);
        return prediction;
    }

    /// <summary>
    /// Rebuilds actorPredictions with one entry per predicted actor or structure. Each entry
    /// continues the earlier prediction for the same actor instance, or starts a new one, and body
    /// parts are skipped.
    /// </summary>
    public void Simulate(List<DamagePrediction> actorPredictions, List<DamagePrediction> lastPredictions, bool simulation, int damageSimulationsLimit, int projectilesSimulationsPerFrame, int milliSecondsForSimulationsPerFrame, int simulations = -1)
    {
        actorPredictions.Clear();
        this.Simulate(() => {
            actorPredictions.AddRange(this.GetPredictedActorsAndStructures()
                                            .Select(actor => {
                                                var lastPrediction = lastPredictions.FirstOrDefault(prediction => prediction.TacticalActorBase == actor) ?? new DamagePrediction();
                                                return this.ExtractActorPrediction(lastPrediction, actor, damageSimulationsLimit, false);
                                            }));
            return;
        }, simulation, projectilesSimulationsPerFrame, milliSecondsForSimulationsPerFrame, simulations);
    }

    /// <summary>
    /// Shots are the runs in this batch times the projectiles per attack, and an ability counts as
    /// 1 per run. Tracker deltas are negative when a stat falls, so they are negated into damage.
    /// The largest fall becomes the maximum damage: per-run health deltas of -10 and -25 give a
    /// minimum of 10 and a maximum of 25. All counts are added to the earlier totals.
    /// </summary>
    private void UpdatePrediction(DamagePrediction prediction, DamageTracker tracker, float armourDamage, int bodyPartCount)
    {
        var attacksPerSim = Weapon == null ? 1 :
            Weapon.GetNumberOfShots(Target.AttackType, 1) * Weapon.ProjectilesPerShot;
        var shots = Simulations * attacksPerSim;
        var hits = tracker.HealthTracker.Changes;
        prediction.ActorWeapon = Weapon;
        prediction.DamageDealer = Weapon;
        prediction.Target = tracker.Prototype;
        prediction.TacticalActorBase = tracker.GetActor();
        prediction.Shots += shots;
        prediction.Hits += hits;
        prediction.BurstHits += tracker.HealthTracker.TimesWithAnyChangeBetweenResets;
        prediction.HealthDamage -= tracker.HealthTracker.Delta;
        prediction.TimesAtMinHealth += tracker.HealthTracker.TimesAtMin;
        prediction.HealthDamageMin = -tracker.HealthTracker.DeltaMax;
        prediction.HealthDamageMax = -tracker.HealthTracker.DeltaMin;
        prediction.ArmorDamageMin = -tracker.ArmorTracker.DeltaMax;
        prediction.ArmorDamageMax = -tracker.ArmorTracker.DeltaMin;
        prediction.Simulations += Simulations;
        prediction.ArmourDamage -= armourDamage;
        // Average armour damage per part per run, over all batches. For example, 60 armour damage
        // across 3 parts and 10 runs gives 2.
        prediction.AverageArmorDamage = prediction.ArmourDamage / (bodyPartCount * prediction.Simulations);
    }
}
