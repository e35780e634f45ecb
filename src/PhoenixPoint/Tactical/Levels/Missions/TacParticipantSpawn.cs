/*
 * Spawns one mission participant's actors onto the tactical map, turn by turn. The constructor
 * builds this object's own list of actor deployment entries and per-tag spawn limits, and drops
 * entries that can never deploy. Initialize then picks the participant's deployment rules, which
 * DeployForTurn reads throughout, so it must run before the first deployment. Each DeployForTurn
 * call works out the allowed spawn positions per zone once. It then keeps drawing a weighted
 * random affordable actor and places it through the squad, line-of-sight, inside-building and
 * ally-clearance steps, charging its cost to DeploymentPointsUsed. Points used, the remaining
 * entries, the limit counts and a drawn-but-unaffordable actor are serialized fields, so
 * deployment can resume on later turns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities;
using Base.Entities.Effects;
using Base.Serialization.General;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Common.Levels.Missions;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PhoenixPoint.Tactical.Levels.Missions {
    /// <summary>
    /// Only the fields marked SerializeMember are tagged for serialization; Rules, _initialSquads,
    /// the position cache and _finishedDeploymentValidated are not, and Rules is filled only by
    /// Initialize.
    /// </summary>
    [SerializeType]
    public class TacParticipantSpawn
    {
        /// <summary>
        /// Read through from the mission faction data; Initialize matches rules on it and the
        /// constructor uses it to fetch the mission type's participant data.
        /// </summary>
        public TacMissionParticipant ParticipantKind
        {
            get
            {
                return this.MissionFactionData.ParticipantKind;
            }
        }

        /// <summary>
        /// Whole-mission budget: the initial pool plus the full reinforcement pool, e.g. 10 + 6 =
        /// 16, however many turns have passed.
        /// </summary>
        public float DeploymentPointsTotal
        {
            get
            {
                return this.MissionFactionData.InitialDeploymentPoints + this.MissionFactionData.ReinforcementDeploymentPoints;
            }
        }

        /// <summary>
        /// Mission-wide remainder, e.g. 16 total with 11 used leaves 5. GetEligibleActorDeployments
        /// filters on this, so an actor can pass here yet still cost more than the current turn
        /// allows, which DeployForTurn checks separately through GetDeploymentPointsForTurn.
        /// </summary>
        public float DeploymentPointsLeft
        {
            get
            {
                return this.DeploymentPointsTotal - this.DeploymentPointsUsed;
            }
        }

        /// <summary>
        /// Its Random drives every random choice in this class: actor draws, zone shuffles and
        /// position picks.
        /// </summary>
        public SharedData SharedData
        {
            get
            {
                return this.TacMission.SharedData;
            }
        }

        /// <summary>
        /// Looked up from the level by faction def on every access instead of being stored, so each
        /// caller sees whatever faction the level holds for that def at the time.
        /// </summary>
        public TacticalFaction TacticalFaction
        {
            get
            {
                return this.TacMission.TacticalLevel.GetTacticalFaction(this.MissionFactionData.FactionDef);
            }
        }

        /// <summary>
        /// Stays null until Initialize runs; the setter is private, so Initialize is the only place
        /// that fills it.
        /// </summary>
        public TacDeploymentRulesDef.ParticipantDeploymentRule Rules
        {
            get;
            private set;
        }

        /// <summary>
        /// Runs only the field initializers; every SerializeMember field and Rules are left unset
        /// by this constructor.
        /// </summary>
        private TacParticipantSpawn()
        {
        }

        /// <summary>
        /// Builds the working state from the faction data and mission. Rules is not set here, so
        /// Initialize still has to be called before DeployForTurn.
        /// </summary>
        public TacParticipantSpawn(TacMissionFactionData factionData, TacMission mission)
        {
            this.TacMission = mission;
            this.MissionFactionData = factionData;
            this.DeploymentPointsUsed = 0f;
            this._actorDeployLimit = new List<ActorDeployLimit>();
            // May be null when the mission type has no data for this participant kind; the limit
            // list then stays empty and ApplyDeploymentLimitsFilter returns at once.
            TacMissionTypeParticipantData participantData = this.TacMission.TacMissionDef.MissionData.MissionType.GetParticipantData(factionData.ParticipantKind);
            if (participantData != null)
            {
                foreach (ActorDeployLimit c in participantData.ActorDpeloyLimit)
                {
                    // Every limit is cloned and its SpawnedCount reset to 0, and ActorSpawned
                    // counts on these entries of _actorDeployLimit.
                    ActorDeployLimit actorDeployLimit = c.Clone();
                    actorDeployLimit.SpawnedCount = 0;
                    this._actorDeployLimit.Add(actorDeployLimit);
                }
            }
            // A separate list, so pruning below and removals of unique actors after spawning
            // change this list and not the one held by MissionFactionData.
            this._actorDeployData = new List<ActorDeployData>(this.MissionFactionData.ActorDeployData);
            foreach (ActorDeployData ataDef in this._actorDeployData)
            {
                // Runs for every entry before any pruning, so InstanceData is prepared before
                // DoSpawnActor passes it on.
                ataDef.InitializeInstanceData();
            }
            // Checked at turn 0 with future turns included, so an entry is kept if any mission
            // zone accepts it on turn 0 or any later turn.
            this.RemoveActorDeploymentsWithoutSpawnZones(0);
            // Must follow the limit copying above, because it looks each priority entry up in
            // _actorDeployLimit.
            this.RemoveInvalidPriorityActors();
        }

        public void Initialize()
        {
            // Takes the first rule whose Participant matches; any later rule for the same
            // participant is ignored.
            this.Rules = Enumerable.FirstOrDefault<TacDeploymentRulesDef.ParticipantDeploymentRule>(this.TacMission.DeploymentRules.Rules, (TacDeploymentRulesDef.ParticipantDeploymentRule r) => {
                return r.Participant == ParticipantKind;
            });
            // Falls back to generated empty rules, so later code reads Rules fields without null
            // checks.
            this.Rules = (this.Rules ?? TacDeploymentRulesDef.GenerateEmptyRules(this.ParticipantKind));
        }

        /// <summary>
        /// Drops every entry that no mission zone accepts on or after turnNumber; the constructor
        /// calls it with turn 0. It walks the list backwards so RemoveAt never shifts an entry
        /// still to be visited.
        /// </summary>
        private void RemoveActorDeploymentsWithoutSpawnZones(int turnNumber)
        {
            List<TacticalDeployZone> missionSpawnZones = this.GetMissionSpawnZones();
            for (int i = this._actorDeployData.Count - 1; i >= 0; i--)
            {
                if (!Enumerable.Any<TacticalDeployZone>(this.GetEligibleDeployZones(missionSpawnZones, this._actorDeployData[i], turnNumber, true)))
                {
                    // The entry is removed in every case; a problem is reported only when the
                    // entry may not fail to spawn and its initial or reinforcement flags allow it
                    // to deploy at all. Entries allowed to fail, or with neither flag, vanish
                    // silently.
                    if (!this._actorDeployData[i].CanFailToSpawn && this.ActorCouldDeployOnTurn(this._actorDeployData[i], turnNumber, true))
                    {
                        TacMission.ReportProblem(string.Format("Tactical mission for faction {0} cannot find any deploy zone on the map that contains actor {1} on or after turn {2}", this.MissionFactionData.FactionDef, this._actorDeployData[i].ComponentSetDef, turnNumber), this.TacMission.TacMissionDef);
                    }
                    this._actorDeployData.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Removes priority entries that are neither unique nor matched by any deploy limit,
        /// reporting each. A unique priority entry stays even with no limit, since ActorSpawned
        /// removes unique entries after their first spawn.
        /// </summary>
        private void RemoveInvalidPriorityActors()
        {
            for (int i = this._actorDeployData.Count - 1; i >= 0; i--)
            {
                ActorDeployData deployData = this._actorDeployData[i];
                ActorDeployLimit actorDeployLimit = Enumerable.FirstOrDefault<ActorDeployLimit>(this._actorDeployLimit, (ActorDeployLimit l) => {
                    return l.IsApplicableToActor(deployData);
                });
                // Example: a priority entry with Unique false and no limit whose
                // IsApplicableToActor accepts it is reported and removed; with Unique true it
                // would be kept.
                if (!deployData.Unique && deployData.DeployWithPriority && actorDeployLimit == null)
                {
                    TacMission.ReportProblem(string.Format("Tactical mission for faction {0} has actor {1} with priority flag that is not unique and has no maximum limit. Will be removed.", this.MissionFactionData.FactionDef, deployData.ComponentSetDef), this.TacMission.TacMissionDef);
                    this._actorDeployData.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Only the faction's zones flagged as mission zones are used for deployment anywhere in
        /// this class; its other zones are never considered.
        /// </summary>
        private List<TacticalDeployZone> GetMissionSpawnZones()
        {
            return Enumerable.ToList<TacticalDeployZone>(Enumerable.Where<TacticalDeployZone>(this.TacticalFaction.DeployZones, (TacticalDeployZone z) => {
                return z.IsMissionZone;
            }));
        }

        /// <summary>
        /// Decides whether a zone's MissionDeployCondition entries let an actor with these tags
        /// spawn. With includeFutureTurns false only turnNumber itself counts; with it true any
        /// turn from turnNumber onwards counts.
        /// </summary>
        private static bool ZoneIncludesActorAtTurn(TacticalDeployZone zone, List<ActorDeploymentTagDef> actorTags, int turnNumber, bool includeFutureTurns)
        {
            // Exact-turn mode: at least one inclusion active this turn and no exclusion active
            // this turn. An active exclusion always wins, and a zone without inclusions always
            // returns false.
            if (!includeFutureTurns)
            {
                return Enumerable.Any<MissionDeployCondition>(zone.GetDeployConditions<MissionDeployCondition>(), (MissionDeployCondition m) => {
                    return m.IncludesActor(actorTags) && m.IsActiveOnTurn(turnNumber);
                }) && !Enumerable.Any<MissionDeployCondition>(zone.GetDeployConditions<MissionDeployCondition>(), (MissionDeployCondition m) => {
                    return m.ExcludesActor(actorTags) && m.IsActiveOnTurn(turnNumber);
                });
            }
            // Future mode: inclusions still active at or after turnNumber are added as turn ranges
            // and exclusions are subtracted from them; conditions whose DeactivateAfterTurn is
            // before turnNumber are skipped.
            IntervalSet intervalSet = new IntervalSet();
            using (IEnumerator<MissionDeployCondition> enumerator = (from m in zone.GetDeployConditions<MissionDeployCondition>()
                                                                     where m.IncludesActor(actorTags) && m.DeactivateAfterTurn >= turnNumber
                                                                     select m).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Each range starts at the later of its activation turn and turnNumber and is
                    // widened by 0.6 on both sides. Example at turn 2: an inclusion active on
                    // turns 1 to 5 becomes 1.4 to 5.6, and a single-turn inclusion still spans
                    // 1.2.
                    Interval inclusion = new Interval(Mathf.Max(enumerator.Current.ActivateOnTurn, turnNumber) - 0.6f, enumerator.Current.DeactivateAfterTurn + 0.6f);
                    intervalSet.Add(inclusion);
                }
            }
            using (IEnumerator<MissionDeployCondition> enumerator = (from m in zone.GetDeployConditions<MissionDeployCondition>()
                                                                     where m.ExcludesActor(actorTags) && m.DeactivateAfterTurn >= turnNumber
                                                                     select m).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Exclusions are widened the same way, and since 0.6 exceeds half a turn,
                    // exclusions of neighbouring turns overlap and leave no gap. Example:
                    // subtracting turns 3 to 4 (2.4 to 4.6) from 1.4 to 5.6 leaves 1.4 to 2.4 and
                    // 4.6 to 5.6, so turns 2 and 5 remain; subtracting turns 2 to 5 would leave
                    // nothing.
                    Interval exclusion = new Interval(Mathf.Max(enumerator.Current.ActivateOnTurn, turnNumber) - 0.6f, enumerator.Current.DeactivateAfterTurn + 0.6f);
                    intervalSet.Subtract(exclusion);
                }
            }
            // Any remaining range means at least one turn on which this zone still accepts the
            // actor.
            return !intervalSet.IsEmpty;
        }

        private bool ActorCouldDeployOnTurn(ActorDeployData deployData, int turnNumber, bool includeFutureTurns)
        {
            // With includeFutureTurns false, turn 0 needs CanBeInitialDeployment and a positive
            // turn needs CanBeReinforcement. With it true, turn 0 accepts either flag, since the
            // actor may still come later as a reinforcement, while a positive turn still needs
            // CanBeReinforcement. A negative turn passes in both modes.
            return (includeFutureTurns || ((turnNumber != 0 || deployData.CanBeInitialDeployment) && (turnNumber <= 0 || deployData.CanBeReinforcement))) && (!includeFutureTurns || ((turnNumber != 0 || deployData.CanBeInitialDeployment || deployData.CanBeReinforcement) && (turnNumber <= 0 || deployData.CanBeReinforcement)));
        }

        /// <summary>
        /// Lazy: zones are tested only as the result is enumerated, and again on every enumeration,
        /// which is why callers use Any or ToList. The turn-flag check runs first, so an actor
        /// whose flags rule out the turn yields no zones at all.
        /// </summary>
        private IEnumerable<TacticalDeployZone> GetEligibleDeployZones(IEnumerable<TacticalDeployZone> zones, ActorDeployData deployData, int turnNumber, bool includeFutureTurns)
        {
            if (ActorCouldDeployOnTurn(deployData, turnNumber, includeFutureTurns))
            {
                foreach (TacticalDeployZone tacticalDeployZone in zones)
                {
                    // The actor's deployment tags are copied into a new list for each zone tested.
                    if (TacParticipantSpawn.ZoneIncludesActorAtTurn(tacticalDeployZone, Enumerable.ToList<ActorDeploymentTagDef>(deployData.DeploymentTags), turnNumber, includeFutureTurns))
                    {
                        yield return tacticalDeployZone;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Budget for the turn: the initial pool plus the reinforcement pool released so far, minus
        /// points used. Example with initial 10, reinforcement 6, 2 per turn: turn 2 gives 10 +
        /// min(6, 4) = 14; turn 5 caps at 16; with 12 used, turn 2 leaves 2.
        /// </summary>
        private float GetDeploymentPointsForTurn(int turnNumber)
        {
            return this.MissionFactionData.InitialDeploymentPoints + Mathf.Min(this.MissionFactionData.ReinforcementDeploymentPoints, turnNumber * this.MissionFactionData.ReinforcementDeltaPerTurn) - this.DeploymentPointsUsed;
        }

        /// <summary>
        /// Lazy list of entries affordable against the whole-mission remainder, not the per-turn
        /// budget. Example: with 5 points left, an entry costing 5 passes and one costing 6 does
        /// not.
        /// </summary>
        private IEnumerable<ActorDeployData> GetEligibleActorDeployments()
        {
            foreach (ActorDeployData deployData in this._actorDeployData)
            {
                if (deployData.DeployCost <= this.DeploymentPointsLeft)
                {
                    // Entries with a positive cost pass. A cost within 0.00001 of zero passes only
                    // for a unique entry, which ActorSpawned removes after its first spawn; a free
                    // non-unique entry would never use up points or leave the list, so it is
                    // excluded. Negative costs never pass.
                    if (deployData.DeployCost > 0f || (Utl.Equals(deployData.DeployCost, 0f, 1E-05f) && deployData.Unique))
                    {
                        yield return deployData;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Narrows the candidates by the per-tag limits in place; with no limits every candidate
        /// stays.
        /// </summary>
        private void ApplyDeploymentLimitsFilter(List<ActorDeployData> eligibleActors, bool isReinforcement)
        {
            if (this._actorDeployLimit.Count == 0)
            {
                return;
            }
            // Lazy: the limits whose minimum is not yet reached are evaluated each time this
            // sequence is used.
            IEnumerable<ActorDeployLimit> minDeploymentLimits = Enumerable.Where<ActorDeployLimit>(this._actorDeployLimit, (ActorDeployLimit limit) => {
                return !limit.HasMinSpawnReached;
            });
            // Initial deployment while some minimum is unmet: keep only actors matched by an
            // unmet-minimum limit that still allows spawning, so minimums are filled first.
            // Example: a limit with Min 2 and 1 spawned leaves only its matching actors as
            // candidates.
            if (!isReinforcement && Enumerable.Any<ActorDeployLimit>(minDeploymentLimits))
            {
                Global.Filter<ActorDeployData>(eligibleActors, (ActorDeployData actor) => {
                    return Enumerable.Any<ActorDeployLimit>(minDeploymentLimits, (ActorDeployLimit limit) => {
                        return limit.AllowsSpawning && limit.IsApplicableToActor(actor);
                    });
                });
                return;
            }
            // Otherwise, including every reinforcement turn, an actor stays unless some limit that
            // applies to it no longer allows spawning.
            Global.Filter<ActorDeployData>(eligibleActors, (ActorDeployData actor) => {
                return Enumerable.All<ActorDeployLimit>(this._actorDeployLimit, (ActorDeployLimit limit) => {
                    return limit.AllowsSpawning || !limit.IsApplicableToActor(actor);
                });
            });
        }

        /// <summary>
        /// Like the filter, an actor is allowed unless an applicable limit forbids spawning, so
        /// actors matched by no limit are allowed.
        /// </summary>
        private bool IsAllowedByDeploymentLimits(ActorDeployData actor)
        {
            // Used by HasFinishedDeploying, which applies only this general rule and not the
            // initial-deployment preference for unmet minimums.
            return Enumerable.All<ActorDeployLimit>(this._actorDeployLimit, (ActorDeployLimit limit) => {
                return limit.AllowsSpawning || !limit.IsApplicableToActor(actor);
            });
        }

        /// <summary>
        /// Removes candidates that would push the faction over an active-actor cap. A faction def
        /// with no caps skips the filter.
        /// </summary>
        private void ApplyDeploymentCapFilter(List<ActorDeployData> eligibleActors)
        {
            TacticalFactionDef.ActiveActorsCap[] actorsCap = this.TacticalFaction.TacticalFactionDef.ActorsCap;
            if (actorsCap.Length == 0)
            {
                return;
            }
            // Lazy; the faction's actors are walked again for every count below.
            IEnumerable<TacticalActorBase> tacActors = this.TacMission.TacticalLevel.Map.GetTacActors<TacticalActorBase>(this.TacticalFaction);
            for (int i = 0; i < eligibleActors.Count; i++)
            {
                ActorDeployData eligibleActor = eligibleActors[i];
                // Only caps whose ActorTags share a deployment tag with the candidate are checked.
                foreach (TacticalFactionDef.ActiveActorsCap cap in Enumerable.Where<TacticalFactionDef.ActiveActorsCap>(actorsCap, (TacticalFactionDef.ActiveActorsCap c) => {
                    return Enumerable.Any<ActorDeploymentTagDef>(Enumerable.Intersect<ActorDeploymentTagDef>(eligibleActor.DeploymentTags, c.ActorTags));
                }))
                {
                    // Counts the faction's active actors on the map whose tags overlap the cap; the
                    // map keeps the dead, and they do not count toward it.
                    int matchingActors = Enumerable.Count<TacticalActorBase>(tacActors, (TacticalActorBase a) => {
                        return a.IsActive && Enumerable.Any<GameTagDef>(Enumerable.Intersect<GameTagDef>(a.GameTags, cap.ActorTags));
                    });
                    // Example: a cap of 4 with 4 active matching actors removes the candidate;
                    // with 3 it stays.
                    if (matchingActors >= cap.Cap)
                    {
                        eligibleActors.RemoveAt(i);
                        // Stepping i back revisits the entry that slid into the removed slot, and
                        // the break stops checking further caps for a candidate already removed.
                        i--;
                        Debug.LogError(string.Format("Active actors deployment cap hit, will not spawn actor: {0}. Matched count: {1}; Faction: {2}", eligibleActor, matchingActors, this.TacticalFaction));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the next actor to place, or null when nothing is left. Candidates are affordable
        /// against the mission-wide points, not in ignoreActors and not capped.
        /// </summary>
        private ActorDeployData GenerateNextActorToDeploy(List<ActorDeployData> ignoreActors, bool isReinforcement)
        {
            List<ActorDeployData> candidates = Enumerable.ToList<ActorDeployData>(this.GetEligibleActorDeployments());
            if (ignoreActors != null)
            {
                Global.Filter<ActorDeployData>(candidates, (ActorDeployData a) => {
                    return !ignoreActors.Contains(a);
                });
            }
            // Caps are applied before the priority check, so a capped priority actor does not shut
            // out every other candidate.
            this.ApplyDeploymentCapFilter(candidates);
            // When any priority candidate is left, only priority candidates remain and the deploy
            // limit filter is skipped for this draw.
            if (Enumerable.Any<ActorDeployData>(candidates, (ActorDeployData a) => {
                return a.DeployWithPriority;
            }))
            {
                Global.Filter<ActorDeployData>(candidates, (ActorDeployData a) => {
                    return a.DeployWithPriority;
                });
            }
            else
            {
                this.ApplyDeploymentLimitsFilter(candidates, isReinforcement);
            }
            // A null return ends the DeployForTurn loop and triggers the minimum-limit validation
            // there.
            if (candidates.Count == 0)
            {
                return null;
            }
            // Chooses one candidate with ChanceWeight as its weight, using the shared Random.
            return Global.WeightedRandomElement<ActorDeployData>(candidates, (ActorDeployData a) => {
                return a.ChanceWeight;
            }, this.SharedData.Random);
        }

        /// <summary>
        /// Reports every limit whose minimum was not reached once the draws run out; DeployForTurn
        /// calls it at most once per object through _finishedDeploymentValidated.
        /// </summary>
        private void ValidateFinishedDeployment()
        {
            using (List<ActorDeployLimit>.Enumerator enumerator = this._actorDeployLimit.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ActorDeployLimit actorDeployLimit = enumerator.Current;
                    if (!actorDeployLimit.HasMinSpawnReached)
                    {
                        TacMission.ReportProblem(string.Format("Min deploy limit for faction '{0}' actor tag '{1}' was not reached ({2} out of {3} spawned)!", new object[]
                        {
                            this.MissionFactionData.FactionDef,
                            actorDeployLimit.ActorTag,
                            actorDeployLimit.SpawnedCount,
                            actorDeployLimit.ActorLimit.Min
                        }), null);
                    }
                }
            }
        }

        private Dictionary<TacticalDeployZone, List<Vector3>> TryGetAllowedZonePositionsByRules(List<TacticalDeployZone> zones, int turnNumber, bool reinforcements, bool logErrors = true)
        {
            // Initial deployment and reinforcements each have their own enemy clearance range from
            // Rules.
            float enemyClearanceRange = reinforcements ? this.Rules.ReinforcementsEnemyClearanceRange : this.Rules.InitialEnemyClearanceRange;
            Dictionary<TacticalDeployZone, List<Vector3>> zonePositions = this.GetAllowedZonePositions(zones, enemyClearanceRange, reinforcements);
            // For reinforcements, if every zone is left with fewer than 3 positions the positions
            // are rebuilt with no enemy clearance at all. This also happens when the dictionary is
            // empty, since All on an empty sequence is true.
            if (reinforcements && Enumerable.All<KeyValuePair<TacticalDeployZone, List<Vector3>>>(zonePositions, (KeyValuePair<TacticalDeployZone, List<Vector3>> p) => {
                return p.Value.Count < 3;
            }))
            {
                zonePositions = this.GetAllowedZonePositions(zones, 0f, reinforcements);
                // The fallback warning is logged only when logErrors is set and the zone list
                // holds at least one reinforcement zone.
                if (logErrors && Enumerable.Any<TacticalDeployZone>(zones, (TacticalDeployZone z) => {
                    return z.IsReinforcementZone;
                }))
                {
                    Debug.LogWarning(string.Format("{0} reinforcement zones {1} had too little available positions away from clearance range {2} on turn {3}. Spawning anywhere I can.", new object[]
                    {
                        this.TacticalFaction,
                        Enumerable.Count<TacticalDeployZone>(zones, (TacticalDeployZone z) => {
                            return z.IsReinforcementZone;
                        }),
                        enemyClearanceRange,
                        turnNumber
                    }));
                }
            }
            // Logs an error when zones of the requested kind exist yet none has a position left;
            // DebugDrawDeployPositions passes logErrors false to stay quiet.
            if (logErrors && Enumerable.Any<TacticalDeployZone>(zones, (TacticalDeployZone z) => {
                return z.IsReinforcementZone == reinforcements;
            }) && Enumerable.Count<KeyValuePair<TacticalDeployZone, List<Vector3>>>(zonePositions, (KeyValuePair<TacticalDeployZone, List<Vector3>> p) => {
                return Enumerable.Any<Vector3>(p.Value);
            }) == 0)
            {
                Debug.LogError(string.Format("{0} had no possible spawning positions. Check your clearance range {1} on turn {2}. Nothing will be spawn!", this.TacticalFaction, enemyClearanceRange, turnNumber));
            }
            return zonePositions;
        }

        /// <summary>
        /// Maps each zone of the requested kind to its ordered spawn positions, minus those within
        /// clearanceRange of an active enemy; zones of the other kind are left out of the map
        /// entirely.
        /// </summary>
        private Dictionary<TacticalDeployZone, List<Vector3>> GetAllowedZonePositions(List<TacticalDeployZone> zones, float clearanceRange, bool reinforecementsZone)
        {
            Dictionary<TacticalDeployZone, List<Vector3>> zonePositions = new Dictionary<TacticalDeployZone, List<Vector3>>();
            // Enemies here are active tactical actors plus active structural targets whose Source
            // is a deploy zone; other structural targets do not block positions.
            List<TacticalActorBase> enemies = Enumerable.ToList<TacticalActorBase>(Enumerable.Where<TacticalActorBase>(Enumerable.Where<TacticalActorBase>(this.TacMission.TacticalLevel.Map.GetTacActors<TacticalActorBase>(this.TacticalFaction, FactionRelation.Enemy), delegate (TacticalActorBase e)
            {
                TacticalActor tacticalActor = e as TacticalActor;
                if (tacticalActor == null)
                {
                    StructuralTarget structuralTarget = e as StructuralTarget;
                    return structuralTarget != null && structuralTarget.Source is TacticalDeployZone;
                }
                return true;
            }), (TacticalActorBase e) => {
                return e.IsActive;
            }));
            // Squared so it can be compared with sqrMagnitude without square roots.
            clearanceRange *= clearanceRange;
            foreach (TacticalDeployZone zone in zones)
            {
                // Because only matching zones become keys, DeployForTurn only ever uses
                // non-reinforcement zones on turn 0 and reinforcement zones on later turns.
                if (zone.IsReinforcementZone == reinforecementsZone)
                {
                    List<Vector3> orderedSpawnPositions = zone.GetOrderedSpawnPositions(false);
                    // A range within 0.00001 of zero skips the enemy filter and keeps every
                    // position.
                    if (!Utl.Equals(clearanceRange, 0f, 1E-05f))
                    {
                        orderedSpawnPositions.RemoveAll(delegate (Vector3 p)
                        {
                            using (List<TacticalActorBase>.Enumerator enumerator2 = enemies.GetEnumerator())
                            {
                                while (enumerator2.MoveNext())
                                {
                                    // Example: a range of 10 becomes 100; an enemy 8 units away
                                    // gives 64, below 100, so the position is dropped, while one
                                    // 11 away (121) keeps it.
                                    if ((enumerator2.Current.Pos - p).sqrMagnitude < clearanceRange)
                                    {
                                        return true;
                                    }
                                }
                            }
                            return false;
                        });
                    }
                    zonePositions.Add(zone, orderedSpawnPositions);
                }
            }
            return zonePositions;
        }

        /// <summary>
        /// Spawns actors for one turn until no draw is left or the next drawn actor is too
        /// expensive for this turn. Each actor goes through the squad leader, line-of-sight,
        /// inside-building and plain fallback steps in that order.
        /// </summary>
        public void DeployForTurn(int turnNumber)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();
            // Turn 0 is the initial deployment; any other turn number is treated as reinforcement.
            bool isReinforcement = turnNumber != 0;
            List<TacticalDeployZone> missionSpawnZones = this.GetMissionSpawnZones();
            TacticalDeployZone prevSpawnZone = null;
            // Actors with no zone or no position this call; they are skipped for the rest of this
            // call only and may be drawn again on a later turn.
            List<ActorDeployData> failedActors = new List<ActorDeployData>();
            // Positions are computed once per call and not refreshed as actors spawn during the
            // loop.
            Dictionary<TacticalDeployZone, List<Vector3>> zonePositions = this.TryGetAllowedZonePositionsByRules(missionSpawnZones, turnNumber, isReinforcement, true);
            TacticalActorBase squadLeader = null;
            // Squad state is local, so a squad never spans two calls; leader and member lists are
            // kept in _initialSquads for drawing.
            int squadMembersLeft = 0;
            // Squads form only on the initial deployment, when SquadMembersCount.Max is positive
            // and at least one squad tag is set.
            bool formSquads = !isReinforcement && this.Rules.SquadMembersCount.Max > 0 && Enumerable.Any<ActorDeploymentTagDef>(this.Rules.SquadTags);
            while (true)
            {
                // A pending draw left over from an earlier call is used before any new draw.
                if (this._nextDeployment == null)
                {
                    this._nextDeployment = this.GenerateNextActorToDeploy(failedActors, isReinforcement);
                }
                if (this._nextDeployment == null)
                {
                    // Validation happens once per object; the flag is not serialized.
                    if (!this._finishedDeploymentValidated)
                    {
                        this.ValidateFinishedDeployment();
                        this._finishedDeploymentValidated = true;
                    }
                    break;
                }
                // Zones come from the position map's keys, so they are all of this turn's kind,
                // and the check is for this exact turn.
                List<TacticalDeployZone> eligibleZones = Enumerable.ToList<TacticalDeployZone>(this.GetEligibleDeployZones(zonePositions.Keys, this._nextDeployment, turnNumber, false));
                if (eligibleZones.Count == 0)
                {
                    failedActors.Add(this._nextDeployment);
                    this._nextDeployment = null;
                }
                else
                {
                    // The loop stops but leaves the draw pending, so the same actor is tried first
                    // next turn. Example: budget 2, cost 3 stops here; next turn with budget 4 it
                    // spawns without a new draw.
                    if (this._nextDeployment.DeployCost > this.GetDeploymentPointsForTurn(turnNumber))
                    {
                        break;
                    }
                    // First throws if the component set has no such def, so every deployable set
                    // must hold both an actor def and a perception def.
                    TacticalActorBaseDef actorDef = Enumerable.First(this._nextDeployment.ComponentSetDef.Components.OfType<TacticalActorBaseDef>());
                    TacticalPerceptionBaseDef perceptionDef = Enumerable.First(this._nextDeployment.ComponentSetDef.Components.OfType<TacticalPerceptionBaseDef>());
                    // An actor is a squad member only when squads are forming and it shares a tag
                    // with Rules.SquadTags.
                    bool squadMember = formSquads && Enumerable.Any<ActorDeploymentTagDef>(Enumerable.Intersect<ActorDeploymentTagDef>(this.Rules.SquadTags, this._nextDeployment.DeploymentTags));
                    // Only squad members keep their distance from squad allies; everyone else uses
                    // 0.
                    float alliesClearanceRange = squadMember ? this.Rules.AlliesClearanceRange : 0f;
                    TacticalActorBase spawnedActor = null;
                    // Squad members first try to join the current leader.
                    if (squadMember && squadLeader)
                    {
                        TacticalDeployZone leaderZone = (TacticalDeployZone)squadLeader.Source;
                        // Only if the leader's zone also accepts this actor on this turn.
                        if (Enumerable.Any<TacticalDeployZone>(this.GetEligibleDeployZones(Global.AsEnumerable<TacticalDeployZone>(leaderZone), this._nextDeployment, turnNumber, false)))
                        {
                            spawnedActor = this.TrySpawnActorNearLeader(turnNumber, squadLeader, this._nextDeployment, this.Rules.SquadMembersRange, zonePositions, this.Rules.InitialLOSChecksTries, actorDef, this.Rules.DoInitialLOSChecks ? perceptionDef : null);
                        }
                    }
                    // The rule-based steps run only on the initial deployment; reinforcements go
                    // straight to the plain fallback below.
                    if (spawnedActor == null && !isReinforcement)
                    {
                        // The line-of-sight step runs only when rules ask for it and the actor has
                        // a perception def.
                        if (this.Rules.DoInitialLOSChecks && perceptionDef)
                        {
                            spawnedActor = this.TrySpawnActorAccordingToRules(turnNumber, this._nextDeployment, prevSpawnZone, eligibleZones, zonePositions, this.Rules.InitialLOSChecksTries, alliesClearanceRange, actorDef, perceptionDef);
                            // TrySpawnActorAccordingToRules returns null only when no zone has a
                            // position left after its filters, so this retry without ally
                            // clearance helps only when that clearance removed all of them.
                            if (spawnedActor == null && Utl.GreaterThan(alliesClearanceRange, 0f, 1E-05f))
                            {
                                spawnedActor = this.TrySpawnActorAccordingToRules(turnNumber, this._nextDeployment, prevSpawnZone, eligibleZones, zonePositions, this.Rules.InitialLOSChecksTries, 0f, actorDef, perceptionDef);
                            }
                        }
                        // Inside-building step: with no perception def passed, the first random
                        // position drawn is spawned without any line-of-sight check.
                        if (spawnedActor == null && this.Rules.ActorsInsideBuildings.Length != 0 && this.Rules.InsideBuildingsTries > 0)
                        {
                            spawnedActor = this.TrySpawnActorAccordingToRules(turnNumber, this._nextDeployment, prevSpawnZone, eligibleZones, zonePositions, this.Rules.InsideBuildingsTries, alliesClearanceRange, actorDef, null);
                            if (spawnedActor == null && Utl.GreaterThan(alliesClearanceRange, 0f, 1E-05f))
                            {
                                spawnedActor = this.TrySpawnActorAccordingToRules(turnNumber, this._nextDeployment, prevSpawnZone, eligibleZones, zonePositions, this.Rules.InitialLOSChecksTries, 0f, actorDef, perceptionDef);
                            }
                            if (spawnedActor == null)
                            {
                                // The same allies-clearance and positions may yet succeed in the
                                // fallback below, which is why this is only a warning.
                                Debug.LogWarning(string.Format("{0} couldn't find any good place inside building to spawn {1}. Spawning anywhere I can.", this.TacticalFaction, this._nextDeployment.ComponentSetDef.name));
                            }
                        }
                    }
                    if (spawnedActor == null)
                    {
                        // Zones are tried in random order, with the previous spawn zone moved last
                        // when present. Example: shuffled A, P, C with previous zone P becomes A,
                        // C, P by swapping P with the last zone.
                        Global.Shuffle<TacticalDeployZone>(eligibleZones, this.SharedData.Random);
                        if (prevSpawnZone)
                        {
                            int prevZoneIndex = eligibleZones.IndexOf(prevSpawnZone);
                            TacticalDeployZone lastZone = Enumerable.Last<TacticalDeployZone>(eligibleZones);
                            if (prevZoneIndex != -1)
                            {
                                eligibleZones[eligibleZones.Count - 1] = prevSpawnZone;
                                eligibleZones[prevZoneIndex] = lastZone;
                            }
                        }
                        // First fallback pass keeps squad members apart from their allies; only
                        // the first zone with a position far enough away is used.
                        if (Utl.GreaterThan(alliesClearanceRange, 0f, 1E-05f))
                        {
                            IReadOnlyCollection<TacticalActor> squadAllies = Utl.GreaterThan(alliesClearanceRange, 0f, 1E-05f) ? Enumerable.ToList<TacticalActor>(this.GatherSquadAllies()) : new List<TacticalActor>();
                            foreach (TacticalDeployZone zone in eligibleZones)
                            {
                                IReadOnlyCollection<Vector3> validSpawnPosition = zone.GetValidSpawnPosition(this._nextDeployment.ComponentSetDef, this._nextDeployment.DeploymentTags, zonePositions[zone]);
                                // The result is read right away, before the next call reuses the
                                // shared position cache.
                                validSpawnPosition = this.GatherPositionsAwayFromAllies(validSpawnPosition, squadAllies, alliesClearanceRange);
                                if (Enumerable.Any<Vector3>(validSpawnPosition))
                                {
                                    spawnedActor = this.DoSpawnActor(turnNumber, this._nextDeployment, zone, Enumerable.First<Vector3>(validSpawnPosition));
                                    break;
                                }
                            }
                            if (spawnedActor == null)
                            {
                                Debug.LogWarning(string.Format("{0} couldn't find any good place away {1} from allies to spawn {2}. Spawning anywhere I can.", this.TacticalFaction, alliesClearanceRange, this._nextDeployment.ComponentSetDef.name));
                            }
                        }
                        if (spawnedActor == null)
                        {
                            // Last pass: the first valid position of the first zone that has one,
                            // with no clearance or visibility rule.
                            foreach (TacticalDeployZone zone in eligibleZones)
                            {
                                IReadOnlyCollection<Vector3> validSpawnPosition = zone.GetValidSpawnPosition(this._nextDeployment.ComponentSetDef, this._nextDeployment.DeploymentTags, zonePositions[zone]);
                                if (Enumerable.Any<Vector3>(validSpawnPosition))
                                {
                                    spawnedActor = this.DoSpawnActor(turnNumber, this._nextDeployment, zone, Enumerable.First<Vector3>(validSpawnPosition));
                                    break;
                                }
                            }
                        }
                    }
                    if (spawnedActor == null)
                    {
                        // Actors allowed to fail skip the report; either way the actor joins
                        // failedActors below.
                        if (!this._nextDeployment.CanFailToSpawn)
                        {
                            string report = string.Format("Faction {0} failed to spawn \"{1}\" at any zone; ", this.MissionFactionData.FactionDef, this._nextDeployment.ComponentSetDef);
                            // The report shows whether clearance emptied every zone, then counts
                            // of zones and positions before and after the per-actor filter.
                            if (Enumerable.Count<KeyValuePair<TacticalDeployZone, List<Vector3>>>(zonePositions, (KeyValuePair<TacticalDeployZone, List<Vector3>> p) => {
                                return Enumerable.Any<Vector3>(p.Value);
                            }) == 0)
                            {
                                report += "No possible positions to spawn => clearance range maybe to big; ";
                            }
                            report += string.Format("Allowed zones {0}; Allowed positions: {1}; ", zonePositions.Count, Enumerable.Count<KeyValuePair<TacticalDeployZone, List<Vector3>>>(zonePositions, (KeyValuePair<TacticalDeployZone, List<Vector3>> p) => {
                                return Enumerable.Any<Vector3>(p.Value);
                            }));
                            report += string.Format("Eligable zones {0}; Eligable positions: {1}; ", eligibleZones.Count, Enumerable.Sum<TacticalDeployZone>(eligibleZones, (TacticalDeployZone z) => {
                                return z.GetValidSpawnPosition(this._nextDeployment.ComponentSetDef, this._nextDeployment.DeploymentTags, zonePositions[z]).Count;
                            }));
                            report += string.Format("Squad leader: {0}; ", squadLeader);
                            TacMission.ReportProblem(report, null);
                        }
                        failedActors.Add(this._nextDeployment);
                    }
                    else
                    {
                        // Stored as the nearest whole number, e.g. a cost of 2.6 becomes 3;
                        // DeploymentPointsUsed already got the unrounded cost in ActorSpawned.
                        spawnedActor.DeploymentCost = Mathf.RoundToInt(this._nextDeployment.DeployCost);
                        if (this.Rules.AvoidSameDeployZoneTwiceInARow)
                        {
                            // Without AvoidSameDeployZoneTwiceInARow this stays null, so no later
                            // step avoids any zone.
                            prevSpawnZone = (TacticalDeployZone)spawnedActor.Source;
                        }
                        // An actor counts as a squad member even when it ended up away from the
                        // leader through a fallback step.
                        if (formSquads && squadMember)
                        {
                            if (squadLeader == null)
                            {
                                squadLeader = spawnedActor;
                                // squadMembersLeft counts members still to place: RandomValue minus one for the
                                // leader. When it reaches 0 the next squad-tagged spawn starts a
                                // new squad.
                                squadMembersLeft = this.Rules.SquadMembersCount.RandomValue() - 1;
                                // Each leader keys its own member list; capacity is only a size
                                // hint.
                                this._initialSquads.Add(spawnedActor, new List<TacticalActorBase>(squadMembersLeft));
                                Debug.Log(string.Format("Spawn squad leader {0} at {1}. Squad size: {2}. Squad range: {3}", new object[]
                                {
                                    spawnedActor.name,
                                    spawnedActor.Pos,
                                    squadMembersLeft + 1,
                                    this.Rules.SquadMembersRange
                                }), spawnedActor);
                            }
                            else
                            {
                                squadMembersLeft--;
                                this._initialSquads[squadLeader].Add(spawnedActor);
                                Debug.Log(string.Format("Spawn squad member actor {0} at {1}.", spawnedActor.name, spawnedActor.Pos), spawnedActor);
                            }
                            // Example: RandomValue 4 leaves 3; three members bring it to 0 and the
                            // next squad member starts a new squad. RandomValue 1 gives 0, so the
                            // leader stands alone.
                            if (squadMembersLeft <= 0)
                            {
                                squadLeader = null;
                            }
                        }
                    }
                    // Cleared after both success and failure, so the next iteration draws anew.
                    this._nextDeployment = null;
                }
            }
            stopwatch.Stop();
            string summary = string.Format("Deployment at turn {0} for {1} took {2}s; Allowed zones {3}; Allowed positions: {4}; Pending next deployment: {5}", new object[]
            {
                turnNumber,
                this.TacticalFaction,
                stopwatch.ElapsedMilliseconds / 1000.0,
                zonePositions.Count,
                Enumerable.Count<KeyValuePair<TacticalDeployZone, List<Vector3>>>(zonePositions, (KeyValuePair<TacticalDeployZone, List<Vector3>> p) => {
                    return Enumerable.Any<Vector3>(p.Value);
                }),
                this._nextDeployment != null
            });
            // Slow runs are logged as errors: reinforcements at 1 s or more, the initial
            // deployment at 7.5 s or more.
            if ((isReinforcement && stopwatch.ElapsedMilliseconds < 1000L) || (!isReinforcement && stopwatch.ElapsedMilliseconds < 7500L))
            {
                Debug.Log(summary);
                return;
            }
            Debug.LogError(summary);
        }

        /// <summary>
        /// Places one actor and books it: spawn with the zone's rotation, apply the on-spawn
        /// effect, charge points and limits, then merge deployment tags.
        /// </summary>
        private TacticalActorBase DoSpawnActor(int turnNumber, ActorDeployData deploymentData, TacticalDeployZone zone, Vector3 pos)
        {
            TacticalActorBase spawnedActor = TacticalDeployZone.SpawnActor(deploymentData.ComponentSetDef, deploymentData.InstanceData, this.TacticalFaction.TacticalFactionDef, this.MissionFactionData.ParticipantKind, pos, zone.transform.rotation, zone);
            this.AdjustSpawned(spawnedActor, turnNumber);
            this.ActorSpawned(deploymentData);
            // Tags are merged after the effect, with ReplaceExistingExclusive as the mode.
            spawnedActor.GameTags.MergeRange(deploymentData.DeploymentTags, GameTagAddMode.ReplaceExistingExclusive);
            return spawnedActor;
        }

        /// <summary>
        /// Places a squad member in the leader's zone within maxLeaderDistance of the leader. It
        /// returns null only when no position is near enough; otherwise it always spawns, hidden if
        /// possible.
        /// </summary>
        private TacticalActorBase TrySpawnActorNearLeader(int turnNumber, TacticalActorBase squadLeader, ActorDeployData deploymentData, float maxLeaderDistance, Dictionary<TacticalDeployZone, List<Vector3>> zonePositions, int tries, TacticalActorBaseDef actorDef, TacticalPerceptionBaseDef perceptionDef)
        {
            TacticalDeployZone leaderZone = (TacticalDeployZone)squadLeader.Source;
            IReadOnlyCollection<Vector3> spawnPositions = leaderZone.GetValidSpawnPosition(deploymentData.ComponentSetDef, deploymentData.DeploymentTags, zonePositions[leaderZone]);
            // Actors carrying a class tag from ActorsInsideBuildings only get positions inside
            // buildings.
            if (Enumerable.Any<ClassTagDef>(this.Rules.ActorsInsideBuildings, (ClassTagDef t) => {
                return actorDef.GameTags.Contains(t);
            }))
            {
                spawnPositions = Enumerable.ToList<Vector3>(Enumerable.Where<Vector3>(spawnPositions, new Func<Vector3, bool>(this.IsPositionInsideBuilding)));
            }
            // Squared for sqrMagnitude. Example: range 5 gives 25; a position 4 away (16)
            // qualifies, one 6 away (36) does not.
            maxLeaderDistance *= maxLeaderDistance;
            List<Vector3> positionsNearLeader = Enumerable.ToList<Vector3>(Enumerable.Where<Vector3>(spawnPositions, (Vector3 p) => {
                return (p - squadLeader.Pos).sqrMagnitude < maxLeaderDistance;
            }));
            if (positionsNearLeader.Count == 0)
            {
                return null;
            }
            for (int i = 0; i < tries; i++)
            {
                Vector3 candidatePos = UnityUtil.GetRandomElementReadOnly<Vector3>(positionsNearLeader, this.SharedData.Random);
                // With no perception def the first random pick is spawned; otherwise picks seen by
                // an enemy are rejected and another is drawn.
                if (!perceptionDef || !this.SeenByEnemies(deploymentData.ComponentSetDef, this.Rules, candidatePos, actorDef, perceptionDef))
                {
                    return this.DoSpawnActor(turnNumber, deploymentData, leaderZone, candidatePos);
                }
            }
            // After all tries fail, a random nearby position is used even if it is visible.
            Vector3 fallbackPos = UnityUtil.GetRandomElementReadOnly<Vector3>(positionsNearLeader, this.SharedData.Random);
            Debug.LogWarning(string.Format("{0} couldn't find good hidden place to spawn {1} after {2} tries, near {3} leader. Spawning anywhere I can. Chosen: {4} - {5}", new object[]
            {
                this.TacticalFaction,
                deploymentData.ComponentSetDef.name,
                tries,
                squadLeader.name,
                leaderZone.name,
                fallbackPos
            }));
            return this.DoSpawnActor(turnNumber, deploymentData, leaderZone, fallbackPos);
        }

        /// <summary>
        /// Spawns in one of possibleZones, preferring positions no enemy can see. It returns null
        /// only when no zone has a position after the building and ally filters; otherwise it
        /// always spawns.
        /// </summary>
        private TacticalActorBase TrySpawnActorAccordingToRules(int turnNumber, ActorDeployData deploymentData, TacticalDeployZone prevSpawnZone, List<TacticalDeployZone> possibleZones, Dictionary<TacticalDeployZone, List<Vector3>> zonePositions, int tries, float alliesClearanceRange, TacticalActorBaseDef actorDef, TacticalPerceptionBaseDef perceptionDef)
        {
            // Squad allies are gathered only when an ally clearance is in use.
            List<TacticalActor> squadAllies;
            if (!Utl.GreaterThan(alliesClearanceRange, 0f, 1E-05f))
            {
                squadAllies = new List<TacticalActor>();
            }
            else
            {
                squadAllies = Enumerable.ToList<TacticalActor>(this.GatherSquadAllies());
            }
            // Builds, for each possible zone present in the position map, the positions valid for
            // this actor after the building and ally filters, dropping zones that end up empty.
            List<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>> zoneSpawnPositions = Enumerable.ToList<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>>(Enumerable.Where<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>>(Enumerable.Select<KeyValuePair<TacticalDeployZone, List<Vector3>>, KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>>(Enumerable.Where<KeyValuePair<TacticalDeployZone, List<Vector3>>>(zonePositions, (KeyValuePair<TacticalDeployZone, List<Vector3>> p) => {
                return possibleZones.Contains(p.Key);
            }), delegate (KeyValuePair<TacticalDeployZone, List<Vector3>> p)
            {
                IReadOnlyCollection<Vector3> positions = p.Key.GetValidSpawnPosition(deploymentData.ComponentSetDef, deploymentData.DeploymentTags, p.Value);
                if (Enumerable.Any<ClassTagDef>(this.Rules.ActorsInsideBuildings, (ClassTagDef t) => {
                    return actorDef.GameTags.Contains(t);
                }))
                {
                    positions = Enumerable.ToList<Vector3>(Enumerable.Where<Vector3>(positions, new Func<Vector3, bool>(this.IsPositionInsideBuilding)));
                }
                if (Utl.GreaterThan(alliesClearanceRange, 0f, 1E-05f))
                {
                    positions = this.GatherPositionsAwayFromAllies(positions, squadAllies, alliesClearanceRange);
                }
                // The positions are copied because GatherPositionsAwayFromAllies returns a view of
                // one shared cache that is cleared on its next call; without the copy every zone
                // would show only the last zone's positions.
                return new KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>(p.Key, Enumerable.ToList<Vector3>(positions));
            }), (KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>> p) => {
                return p.Value.Count > 0;
            }));
            if (zoneSpawnPositions.Count == 0)
            {
                return null;
            }
            List<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>> zonesAvoidingPrev = zoneSpawnPositions;
            // The previous zone is left out only when at least two zones remain, so this list
            // never becomes empty.
            if (prevSpawnZone != null && zoneSpawnPositions.Count >= 2)
            {
                zonesAvoidingPrev = new List<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>>(Enumerable.Where<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>>(zoneSpawnPositions, (KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>> p) => {
                    return p.Key != prevSpawnZone;
                }));
            }
            for (int i = 0; i < tries; i++)
            {
                // The first half of the tries avoid the previous zone. Example: 5 tries gives 5 /
                // 2 = 2, so tries 0 and 1 avoid it and 2 to 4 may use any zone; with 1 try none
                // avoid it.
                KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>> entry = UnityUtil.GetRandomElement<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>>((i < tries / 2) ? zonesAvoidingPrev : zoneSpawnPositions, this.SharedData.Random);
                TacticalDeployZone zone = entry.Key;
                Vector3 spawnPos = UnityUtil.GetRandomElementReadOnly<Vector3>(entry.Value, this.SharedData.Random);
                if (!perceptionDef || !this.SeenByEnemies(deploymentData.ComponentSetDef, this.Rules, spawnPos, actorDef, perceptionDef))
                {
                    return this.DoSpawnActor(turnNumber, deploymentData, zone, spawnPos);
                }
            }
            // With 0 tries, or every try seen, a random zone and position are used regardless of
            // visibility.
            KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>> fallbackEntry = UnityUtil.GetRandomElement<KeyValuePair<TacticalDeployZone, IReadOnlyCollection<Vector3>>>(zoneSpawnPositions, this.SharedData.Random);
            TacticalDeployZone fallbackZone = fallbackEntry.Key;
            Vector3 fallbackPos = UnityUtil.GetRandomElementReadOnly<Vector3>(fallbackEntry.Value, this.SharedData.Random);
            Debug.LogWarning(string.Format("{0} couldn't find good hidden place to spawn {1} after {2} tries. Spawning anywhere I can. Chosen: {3} - {4}", new object[]
            {
                this.TacticalFaction,
                deploymentData.ComponentSetDef.name,
                tries,
                fallbackZone.name,
                fallbackPos
            }));
            return this.DoSpawnActor(turnNumber, deploymentData, fallbackZone, fallbackPos);
        }

        /// <summary>
        /// True when any active enemy with perception would in theory have a line to the actor at
        /// this position. Permanently revealed actors, when the rules say so, and actors with a tag
        /// in SkipInitialLOSChecksFor always count as unseen.
        /// </summary>
        private bool SeenByEnemies(ComponentSetDef actorSetDef, TacDeploymentRulesDef.ParticipantDeploymentRule rules, Vector3 position, TacticalActorBaseDef actorDef, TacticalPerceptionBaseDef perceptionDef)
        {
            if (rules.SkipInitialLOSChecksForPermanentReveal && perceptionDef && perceptionDef.PermanentReveal)
            {
                return false;
            }
            if (Enumerable.Any<ClassTagDef>(rules.SkipInitialLOSChecksFor, (ClassTagDef t) => {
                return actorDef.GameTags.Contains(t);
            }))
            {
                return false;
            }
            foreach (TacticalActorBase enemy in Enumerable.Where<TacticalActorBase>(this.TacMission.TacticalLevel.Map.GetTacActors<TacticalActorBase>(this.TacticalFaction, FactionRelation.Enemy), (TacticalActorBase e) => {
                return e.IsActive;
            }))
            {
                // Enemies without a perception component cannot spot anything and are skipped; the
                // first enemy with a line ends the search.
                if (!(enemy.TacticalPerceptionBase == null) && TacticalFactionVision.CheckVisibleLineBetweenActorsInTheory(enemy, enemy.Pos, actorSetDef, position, 1f))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsPositionInsideBuilding(Vector3 pos)
        {
            // The roof cast starts 0.1 above the position against all floor layers; a valid hit is
            // what counts as being inside a building.
            return this.TacticalFaction.TacticalLevel.Map.CastFirstRoofAt(pos + Vector3.up * 0.1f, UnityLayers.FloorAllMask, null).HitIsValid;
        }

        /// <summary>
        /// Lazy: active friendly actors carrying any squad tag; callers copy the result to a list
        /// before using it repeatedly.
        /// </summary>
        private IEnumerable<TacticalActor> GatherSquadAllies()
        {
            return Enumerable.Where<TacticalActor>(Enumerable.Where<TacticalActor>(this.TacMission.TacticalLevel.Map.GetTacActors<TacticalActor>(this.TacticalFaction, FactionRelation.Friend), (TacticalActor e) => {
                return e.IsActive;
            }), (TacticalActor e) => {
                return Enumerable.Any<GameTagDef>(Enumerable.Intersect<GameTagDef>(this.Rules.SquadTags, e.GameTags));
            });
        }

        /// <summary>
        /// Returns the positions at least alliesClearanceRange away from every ally, held in the
        /// shared cache. The result is only valid until the next call, which clears that cache.
        /// </summary>
        private IReadOnlyCollection<Vector3> GatherPositionsAwayFromAllies(IReadOnlyCollection<Vector3> positions, IEnumerable<TacticalActor> squadAllies, float alliesClearanceRange)
        {
            this.__alliesAwayPositionsCache.Clear();
            // With no clearance or no allies the input itself is returned unfiltered, after the
            // cache has already been cleared.
            if (Utl.LesserThanOrEqualTo(alliesClearanceRange, 0f, 1E-05f) || !Enumerable.Any<TacticalActor>(squadAllies))
            {
                return positions;
            }
            alliesClearanceRange *= alliesClearanceRange;
            foreach (Vector3 position in positions)
            {
                bool nearAlly = false;
                foreach (TacticalActor ally in squadAllies)
                {
                    // Example: a range of 3 becomes 9; an ally 2 away (4) marks the position as
                    // near, while one 4 away (16) does not.
                    if (Vector3.SqrMagnitude(ally.Pos - position) < alliesClearanceRange)
                    {
                        nearAlly = true;
                        break;
                    }
                }
                if (!nearAlly)
                {
                    this.__alliesAwayPositionsCache.Add(position);
                }
            }
            return this.__alliesAwayPositionsCache.AsReadOnly();
        }

        /// <summary>
        /// Applies the level's initial on-spawn effect on turn 0 and the reinforcement effect on
        /// any other turn; a missing effect def skips this step.
        /// </summary>
        protected void AdjustSpawned(ActorComponent spawned, int turnNumber)
        {
            TacticalLevelControllerDef tacticalLevelControllerDef = this.TacMission.TacticalLevel.TacticalLevelControllerDef;
            EffectDef effectDef = (turnNumber == 0) ? tacticalLevelControllerDef.MissionInitialOnSpawnEffect : tacticalLevelControllerDef.MissionReinforcementOnSpawnEffect;
            if (effectDef == null)
            {
                return;
            }
            EffectTarget target = new EffectTarget
            {
                GameObject = spawned.gameObject
            };
            Effect.Apply(this.TacMission.TacticalLevel.Repo, effectDef, target, null);
        }

        /// <summary>
        /// Charges the full unrounded cost to DeploymentPointsUsed, removes unique entries so they
        /// never spawn twice, and counts the spawn toward every limit that applies to the actor.
        /// </summary>
        protected void ActorSpawned(ActorDeployData actorData)
        {
            this.DeploymentPointsUsed += actorData.DeployCost;
            if (actorData.Unique)
            {
                this._actorDeployData.Remove(actorData);
            }
            foreach (ActorDeployLimit actorDeployLimit in Enumerable.Where<ActorDeployLimit>(this._actorDeployLimit, (ActorDeployLimit limiter) => {
                return limiter.IsApplicableToActor(actorData);
            }))
            {
                // One actor can raise the count of several limits at once.
                actorDeployLimit.SpawnedCount++;
            }
        }

        /// <summary>
        /// True when no affordable entry that the limits still allow can deploy in any mission zone
        /// from the faction's next turn onwards. Caps and priority are not considered here.
        /// </summary>
        public bool HasFinishedDeploying()
        {
            List<TacticalDeployZone> missionSpawnZones = this.GetMissionSpawnZones();
            foreach (ActorDeployData actorDeployData in Enumerable.Where<ActorDeployData>(this.GetEligibleActorDeployments(), new Func<ActorDeployData, bool>(this.IsAllowedByDeploymentLimits)))
            {
                // Future turns are included, so an entry that can still arrive later keeps
                // deployment unfinished.
                if (Enumerable.Any<TacticalDeployZone>(this.GetEligibleDeployZones(missionSpawnZones, actorDeployData, this.TacticalFaction.TurnNumber + 1, true)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the allowed positions for a turn as crosses and returns their total count;
        /// logErrors is false so nothing is logged.
        /// </summary>
        public int DebugDrawDeployPositions(int turnNumber)
        {
            Color color = Color.yellow;
            bool reinforcements = turnNumber != 0;
            List<TacticalDeployZone> missionSpawnZones = this.GetMissionSpawnZones();
            Dictionary<TacticalDeployZone, List<Vector3>> zonePositions = this.TryGetAllowedZonePositionsByRules(missionSpawnZones, turnNumber, reinforcements, false);
            foreach (KeyValuePair<TacticalDeployZone, List<Vector3>> zoneEntry in zonePositions)
            {
                foreach (Vector3 position in zoneEntry.Value)
                {
                    // Each cross is two 0.5-unit lines in the horizontal plane that stay for 5
                    // seconds.
                    Debug.DrawLine(position + Vector3.left * 0.25f, position + Vector3.right * 0.25f, color, 5f);
                    Debug.DrawLine(position + Vector3.back * 0.25f, position + Vector3.forward * 0.25f, color, 5f);
                }
            }
            return Enumerable.Sum<KeyValuePair<TacticalDeployZone, List<Vector3>>>(zonePositions, (KeyValuePair<TacticalDeployZone, List<Vector3>> p) => {
                return p.Value.Count;
            });
        }

        /// <summary>
        /// Marks each squad leader with a 3-unit vertical line and links it to its members, for 60
        /// seconds each. It returns the squad count; only squads formed since this object was
        /// created are known.
        /// </summary>
        public int DebugDrawSquads()
        {
            using (Dictionary<TacticalActorBase, List<TacticalActorBase>>.Enumerator enumerator = this._initialSquads.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<TacticalActorBase, List<TacticalActorBase>> squad = enumerator.Current;
                    TacticalActorBase leader = squad.Key;
                    List<TacticalActorBase> members = squad.Value;
                    Debug.DrawLine(leader.Pos, leader.Pos + Vector3.up * 3f, Color.green, 60f, false);
                    using (List<TacticalActorBase>.Enumerator enumerator2 = members.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            TacticalActorBase member = enumerator2.Current;
                            Debug.DrawLine(leader.Pos, member.Pos, new Color(1f, 0.6f, 0.14f, 0.65f), 60f, false);
                        }
                    }
                }
            }
            return this._initialSquads.Count;
        }

        /// <summary>
        /// Writes one line per value, each starting with prefix, for this participant's deployment
        /// state and its faction's objectives.
        /// </summary>
        public void WriteDebugInfo(TextWriter writer, string prefix)
        {
            writer.WriteLine(prefix + "[TacParticipantSpawn]");
            writer.WriteLine(prefix + "  ParticipantKind: " + this.ParticipantKind);
            writer.WriteLine(prefix + "  Faction: " + ((this.TacticalFaction != null) ? this.TacticalFaction.TacticalFactionDef.GetName() : null));
            writer.WriteLine(prefix + "  InitialDeploymentPoints: " + this.MissionFactionData.InitialDeploymentPoints);
            writer.WriteLine(prefix + "  ReinforcementDeploymentPoints: " + this.MissionFactionData.ReinforcementDeploymentPoints);
            writer.WriteLine(prefix + "  ReinforcementDeltaPerTurn: " + this.MissionFactionData.ReinforcementDeltaPerTurn);
            writer.WriteLine(prefix + "  DeploymentPointsUsed: " + this.DeploymentPointsUsed);
            writer.WriteLine(prefix + "  NextDeployment: " + ((this._nextDeployment != null) ? this._nextDeployment.GetName() : "null"));
            // Turns flags into 1 or 0 for the compact codes below.
            Func<bool, int> convert = new Func<bool, int>(Convert.ToInt32);
            IEnumerable<string> deployDataInfo = from ad in this._actorDeployData
                                      select string.Format("{0} [C{1:0},DC{2:0},U{3},P{4},I{5},R{6}]", new object[]
                                      {
                                          ad.GetName(),
                                          ad.ChanceWeight,
                                          ad.DeployCost,
                                          convert(ad.Unique),
                                          convert(ad.DeployWithPriority),
                                          convert(ad.CanBeInitialDeployment),
                                          convert(ad.CanBeReinforcement)
                                      });
            // Each limit shows its tag name, current spawned count and its [Min,Max] range.
            IEnumerable<string> deployLimitInfo = from l in this._actorDeployLimit
                                       select string.Format("{0} {1} [{2},{3}]", new object[]
                                       {
                                           l.ActorTag?.name,
                                           l.SpawnedCount,
                                           l.ActorLimit.Min,
                                           l.ActorLimit.Max
                                       });
            // Missing effect list gives an empty line; null entries show as empty names.
            IEnumerable<string> modifierEffectNames = (this.MissionFactionData.ActorModifierEffects != null)
                ? (from ef in this.MissionFactionData.ActorModifierEffects
                   select (ef != null) ? ef.name : null)
                : Enumerable.Empty<string>();
            writer.WriteLine(prefix + "  ActorDeployData: " + string.Join(",", deployDataInfo));
            writer.WriteLine(prefix + "  ActorDeployLimit: " + string.Join(",", deployLimitInfo));
            writer.WriteLine(prefix + "  ActorModifierEffects: " + string.Join(",", modifierEffectNames));
            writer.WriteLine(prefix + "  ExperienceMultiplier: " + this.MissionFactionData.ExperienceMultiplier);
            // Objectives are listed only when the faction exists and has at least one.
            if (this.TacticalFaction != null && this.TacticalFaction.Objectives.Count > 0)
            {
                writer.WriteLine(prefix + "  Objectives:");
                foreach (FactionObjective factionObjective in this.TacticalFaction.Objectives)
                {
                    // V, D and UI mark victory, defeat and UI-hidden objectives as 1 or 0.
                    writer.WriteLine(string.Format("{0}    {1} - {2} {3:0.0} [V{4},D{5},UI{6}]", new object[]
                    {
                        prefix,
                        factionObjective.GetType().Name,
                        factionObjective.State,
                        factionObjective.GetCompletion(),
                        convert(factionObjective.IsVictoryObjective),
                        convert(factionObjective.IsDefeatObjective),
                        convert(factionObjective.IsUiHidden)
                    }));
                }
            }
        }

        [SerializeMember]
        public TacMissionFactionData MissionFactionData;

        [SerializeMember]
        public float DeploymentPointsUsed;

        [SerializeMember]
        protected List<ActorDeployData> _actorDeployData;

        [SerializeMember]
        protected List<ActorDeployLimit> _actorDeployLimit;

        [SerializeMember]
        protected ActorDeployData _nextDeployment;

        [SerializeMember]
        public TacMission TacMission;

        /// <summary>
        /// Leader to members for squads formed in this object's lifetime; only DebugDrawSquads
        /// reads it.
        /// </summary>
        private Dictionary<TacticalActorBase, List<TacticalActorBase>> _initialSquads = new Dictionary<TacticalActorBase, List<TacticalActorBase>>();

        /// <summary>
        /// Shared by every GatherPositionsAwayFromAllies call and cleared each time, so its
        /// contents must be copied or used before the next call.
        /// </summary>
        private List<Vector3> __alliesAwayPositionsCache = new List<Vector3>(10);

        /// <summary>
        /// Not serialized, so it starts false again for every new instance.
        /// </summary>
        private bool _finishedDeploymentValidated;
    }
}
