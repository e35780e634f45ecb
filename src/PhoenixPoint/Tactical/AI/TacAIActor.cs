/*
 * Tracks whether an AI-controlled tactical actor is alerted and prepares it for each AI
 * evaluation. The alerted state is not kept in a field: it is the presence of the alerted status
 * named in the level's AI settings, so IsAlerted reads that status and its setter applies or
 * removes it. On entering play the actor loads its alert data, checks nearby enemies once, and
 * subscribes to level death, entry, movement and ability events plus its own health changes; any
 * of these can alert it. StartTurn widens the alert radius while the actor stays calm, and
 * BeforeEvaluation must be paired with AfterEvaluation around each evaluation.
 */
using System.Collections.Generic;
using System.Linq;
using Base.AI;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Levels.Nav.Tiled;
using Base.Utils.Maths;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Levels.ActorDeployment;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI
{
    public class TacAIActor : DefineableBehavior, IActorLifecycleListener, ITurnBased
    {
        public TacAIActorDef TacAIActorDef
        {
            get
            {
                return (TacAIActorDef)this.BaseDef;
            }
        }

        public TacticalActor TacticalActor { get; private set; }

        public float InitialAlertRadius { get; private set; }

        public float AlertRadiusBonus { get; private set; }

        /// <summary>
        /// The effective detection range is the starting radius plus whatever StartTurn has added.
        /// For example, an initial 10 with a per-turn bonus of 2 gives 16 after three calm turns.
        /// SetAIActorData replaces both parts.
        /// </summary>
        public float AlertRadius
        {
            get
            {
                return this.InitialAlertRadius + this.AlertRadiusBonus;
            }
        }

        /// <summary>
        /// The value is derived from the status, so any code that applies or removes the alerted
        /// status changes it too. The setter goes through SetAlerted, which can ignore the request,
        /// so reading back after setting true may still give false.
        /// </summary>
        public bool IsAlerted
        {
            get
            {
                TacStatus alertedStatus = this.GetAlertedStatus();
                return alertedStatus != null;
            }
            set
            {
                this.SetAlerted(value);
            }
        }

        /// <summary>
        /// Allies with this flag set are skipped by GetAlliesThatAlertMe, so they do not pass their
        /// alert on at turn start. Nothing in this class clears the flag.
        /// </summary>
        public bool JustAlerted { get; set; }

        /// <summary>
        /// If this runs before OnActorEnteredPlay, the flag it sets stops that method from
        /// replacing these values with the def's defaults. The IsAlerted assignment still passes
        /// through SetAlerted's guards.
        /// </summary>
        public void SetAIActorData(AIActorData aiActorData)
        {
            this.InitialAlertRadius = aiActorData.InitialAlertRadius;
            this.AlertRadiusBonus = aiActorData.AlertRadiusBonus;
            this.IsAlerted = aiActorData.IsAlerted;
            this.JustAlerted = aiActorData.JustAlerted;
            this._aiActorDataInitialized = true;
        }

        /// <summary>
        /// BeforeEvaluation sets this value. It is positive infinity when the actor has no move
        /// ability.
        /// </summary>
        public float MaxPathLength { get; private set; }

        /// <summary>
        /// Stores the owning actor. Every other member reads TacticalActor, so this must run before
        /// them.
        /// </summary>
        public void OnActorInitialized(ActorComponent actor)
        {
            this.TacticalActor = (TacticalActor)actor;
        }

        /// <summary>
        /// Dead actors get no data and no subscriptions. The faction handler is attached for every
        /// faction, so a later switch to AI control can still subscribe the alert handlers;
        /// player-controlled actors stop right after that. Alert data is loaded before the enemy
        /// check because the check depends on AlertRadius.
        /// </summary>
        public void OnActorEnteredPlay(ActorComponent actor)
        {
            if (this.TacticalActor.IsDead)
            {
                return;
            }
            if (!this._aiActorDataInitialized)
            {
                this.SetAIActorData(this.TacAIActorDef.AIActorData);
            }
            this.TacticalActor.FactionChangedEvent += this.FactionChangedEventHandler;
            if (this.TacticalActor.TacticalFaction.IsControlledByPlayer)
            {
                return;
            }
            if (!this.IsAlerted && this.AnyEnemyAlertsMe())
            {
                this.IsAlerted = true;
            }
            this.SubscribeToEvents();
        }

        /// <summary>
        /// Mirrors OnActorEnteredPlay. The level handlers were only attached for non-player actors,
        /// so only those actors detach them.
        /// </summary>
        public void OnActorExitedPlay(ActorComponent actor)
        {
            this.TacticalActor.FactionChangedEvent -= this.FactionChangedEventHandler;
            if (this.TacticalActor.TacticalFaction.IsControlledByPlayer)
            {
                return;
            }
            this.UnsubscribeFromEvents();
        }

        public int TurnNumber
        {
            get
            {
                return this.TacticalActor.TurnNumber;
            }
        }

        /// <summary>
        /// Runs only while the actor is calm. An alerted ally within AlertRadius that is not
        /// flagged JustAlerted alerts this actor. Otherwise the radius grows by
        /// AlertRadiusBonusPerTurn, so a calm actor's range keeps widening each turn.
        /// </summary>
        public void StartTurn()
        {
            if (this.IsAlerted)
            {
                return;
            }
            if (this.GetAlliesThatAlertMe().Any<TacticalActor>())
            {
                this.IsAlerted = true;
                return;
            }
            this.AlertRadiusBonus += this.TacAIActorDef.AlertRadiusBonusPerTurn;
        }

        public void EndTurn()
        {
        }

        private AISettingsDef GetAISettingsDef()
        {
            return this.TacticalActor.TacticalLevel.SharedData.AISettingsDef;
        }

        private TacStatus GetAlertedStatus()
        {
            AISettingsDef aisettingsDef = this.GetAISettingsDef();
            return this.TacticalActor.Status.GetStatus<TacStatus>(aisettingsDef.AlertedStatusDef);
        }

        /// <summary>
        /// Distance is compared unsquared with a 1E-05 tolerance, so an ally exactly on the radius
        /// edge still counts. The query is lazy and only runs when StartTurn calls Any on it.
        /// </summary>
        private IEnumerable<TacticalActor> GetAlliesThatAlertMe()
        {
            TacticalFaction tacticalFaction = this.TacticalActor.TacticalFaction;
            return from a in tacticalFaction.GetAllAliveFriendlyActors<TacticalActor>(this.TacticalActor)
                   where a.AIActor.IsAlerted && !a.AIActor.JustAlerted && Utl.LesserThanOrEqualTo((a.Pos - this.TacticalActor.Pos).magnitude, this.AlertRadius, 1E-05f)
                   select a;
        }

        /// <summary>
        /// The request is ignored for dead actors, defs without alert behavior and
        /// player-controlled actors. Because _initialAlertSetup starts true, the first call passes
        /// the change check even when the state already matches; after that only real changes get
        /// through. Each branch re-checks the status first, so this method never applies a second
        /// copy or unapplies a missing one.
        /// </summary>
        private void SetAlerted(bool alerted)
        {
            if (this.TacticalActor.IsDead)
            {
                return;
            }
            if (!this.TacAIActorDef.HasAlertBehavior)
            {
                return;
            }
            if (this.TacticalActor.TacticalFaction.IsControlledByPlayer)
            {
                return;
            }
            if (this.IsAlerted != alerted || this._initialAlertSetup)
            {
                this._initialAlertSetup = false;
                if (alerted)
                {
                    TacStatus alertedStatus = this.GetAlertedStatus();
                    if (alertedStatus == null)
                    {
                        this.TacticalActor.Status.ApplyStatus<TacStatus>(this.GetAISettingsDef().AlertedStatusDef, null);
                    }
                }
                else
                {
                    TacStatus alertedStatus = this.GetAlertedStatus();
                    if (alertedStatus != null)
                    {
                        this.TacticalActor.Status.UnapplyStatus(alertedStatus);
                    }
                }
            }
        }

        /// <summary>
        /// While the actor is calm and has alert behavior, the caller's mask is narrowed to the
        /// NonAlertingEnemiesMask types; for example, ActorType.All yields just those types. Once
        /// alerted, or with no alert behavior, the mask passes through unchanged.
        /// </summary>
        public ActorType GetEnemyMask(ActorType mask)
        {
            if (this.IsAlerted || !this.TacAIActorDef.HasAlertBehavior)
            {
                return mask;
            }
            return mask & this.GetAISettingsDef().NonAlertingEnemiesMask;
        }

        /// <summary>
        /// Keep this in step with UnsubscribeFromEvents, which removes exactly these five handlers.
        /// </summary>
        private void SubscribeToEvents()
        {
            this.TacticalActor.TacticalLevel.ActorDeathEvent += this.TryAlertOnActorDeath;
            this.TacticalActor.TacticalLevel.ActorEnteredPlayEvent += this.TryAlertOnActorEnteredPlay;
            this.TacticalActor.TacticalLevel.ActorMovedEvent += this.TryAlertOnActorMoved;
            this.TacticalActor.TacticalLevel.AbilityActivatingEvent += this.TryAlertOnAttackAbility;
            this.TacticalActor.Health.StatChangeEvent += this.TryAlertOnHealthChanged;
        }

        private void UnsubscribeFromEvents()
        {
            this.TacticalActor.TacticalLevel.ActorDeathEvent -= this.TryAlertOnActorDeath;
            this.TacticalActor.TacticalLevel.ActorEnteredPlayEvent -= this.TryAlertOnActorEnteredPlay;
            this.TacticalActor.TacticalLevel.ActorMovedEvent -= this.TryAlertOnActorMoved;
            this.TacticalActor.TacticalLevel.AbilityActivatingEvent -= this.TryAlertOnAttackAbility;
            this.TacticalActor.Health.StatChangeEvent -= this.TryAlertOnHealthChanged;
        }

        /// <summary>
        /// Alerts when the dying actor's def is listed in ObservedActorDeaths, whatever that
        /// actor's faction or distance.
        /// </summary>
        private void TryAlertOnActorDeath(DeathReport deathReport)
        {
            if (this.IsAlerted)
            {
                return;
            }
            TacticalActorDef[] observedActorDeaths = this.TacAIActorDef.ObservedActorDeaths;
            foreach (TacticalActorDef tacticalActorDef in observedActorDeaths)
            {
                if (deathReport.Actor.ActorDef == tacticalActorDef)
                {
                    this.IsAlerted = true;
                    break;
                }
            }
        }

        /// <summary>
        /// If this actor moved, every enemy is rechecked against its new position. If another actor
        /// moved, only that actor is tested.
        /// </summary>
        private void TryAlertOnActorMoved(TacticalActorBase actor, Vector3 prevPos, Quaternion prevRot)
        {
            if (this.IsAlerted)
            {
                return;
            }
            if (this.TacticalActor == actor)
            {
                if (this.AnyEnemyAlertsMe())
                {
                    this.IsAlerted = true;
                }
                return;
            }
            if (this.ActorAlertsMe(actor))
            {
                this.IsAlerted = true;
            }
        }

        /// <summary>
        /// When this actor itself enters, each other actor on the map is fed back through this
        /// method and so through ActorAlertsMe. Once one of them alerts this actor, the IsAlerted
        /// check makes every remaining call return at once.
        /// </summary>
        private void TryAlertOnActorEnteredPlay(TacticalActorBase actor)
        {
            if (this.IsAlerted)
            {
                return;
            }
            if (this.TacticalActor == actor)
            {
                IEnumerable<TacticalActorBase> actors = this.TacticalActor.Map.GetActors<TacticalActorBase>(null);
                foreach (TacticalActorBase tacticalActorBase in actors)
                {
                    if (tacticalActorBase != this.TacticalActor)
                    {
                        this.TryAlertOnActorEnteredPlay(tacticalActorBase);
                    }
                }
                return;
            }
            if (this.ActorAlertsMe(actor))
            {
                this.IsAlerted = true;
            }
        }

        /// <summary>
        /// Only attack abilities used by an enemy count. Being the attack's target alerts at any
        /// range. Otherwise the attacker must be within AlertRadius, compared as squared distances
        /// without a tolerance, and the attack must not be silent.
        /// </summary>
        private void TryAlertOnAttackAbility(TacticalAbility ability, object parameter)
        {
            if (this.IsAlerted)
            {
                return;
            }
            IAttackAbility attackAbility = ability as IAttackAbility;
            if (attackAbility == null)
            {
                return;
            }
            if (ability.TacticalActor.RelationTo(this.TacticalActor) != FactionRelation.Enemy)
            {
                return;
            }
            TacticalAbilityTarget tacticalAbilityTarget = parameter as TacticalAbilityTarget;
            if (tacticalAbilityTarget != null && tacticalAbilityTarget.Actor == this.TacticalActor)
            {
                this.IsAlerted = true;
            }
            bool withinAlertRadius = (ability.TacticalActor.Pos - this.TacticalActor.Pos).sqrMagnitude <= this.AlertRadius * this.AlertRadius;
            bool isSilent = attackAbility.IsSilent;
            if (withinAlertRadius && !isSilent)
            {
                this.IsAlerted = true;
            }
        }

        /// <summary>
        /// Reacts only to a drop in health: if current health is at least prevValue within 1E-05,
        /// it returns. For example, going from 50 to 42 alerts, while healing does not. A hit that
        /// kills leaves the actor unalerted.
        /// </summary>
        private void TryAlertOnHealthChanged(BaseStat stat, StatChangeType change, float prevValue, float unclampedValue)
        {
            if (this.IsAlerted)
            {
                return;
            }
            float health = this.TacticalActor.GetHealth();
            if (Utl.GreaterThanOrEqualTo(health, prevValue, 1E-05f))
            {
                return;
            }
            if (!this.TacticalActor.IsDead)
            {
                this.IsAlerted = true;
            }
        }

        /// <summary>
        /// Every faction change clears the alert, even between two AI factions. RemoveAlertStatus
        /// is used instead of the setter so the status goes even when the new faction is
        /// player-controlled. Handlers are only added or removed when the control type differs, so
        /// an AI-to-AI change keeps the existing subscription.
        /// </summary>
        private void FactionChangedEventHandler(TacticalFaction oldFaction, TacticalFaction newFaction)
        {
            this.RemoveAlertStatus();
            if (oldFaction.ControlType != newFaction.ControlType)
            {
                if (newFaction.IsControlledByAI)
                {
                    this.SubscribeToEvents();
                    return;
                }
                this.UnsubscribeFromEvents();
            }
        }

        private void RemoveAlertStatus()
        {
            TacStatus status = this.TacticalActor.Status.GetStatus<TacStatus>(this.GetAISettingsDef().AlertedStatusDef);
            if (status != null)
            {
                this.TacticalActor.Status.UnapplyStatus(status);
            }
        }

        /// <summary>
        /// Squaring both sides avoids a square root. The 1E-05 tolerance applies to the squared
        /// values.
        /// </summary>
        private bool IsActorInAlertRadius(TacticalActorBase actor)
        {
            return Utl.LesserThanOrEqualTo((this.TacticalActor.Pos - actor.Pos).sqrMagnitude, this.AlertRadius * this.AlertRadius, 1E-05f);
        }

        private bool IsActorLocated(TacticalActorBase actor)
        {
            return this.TacticalActor.TacticalFaction.Vision.IsLocated(actor);
        }

        private bool IsActorInLineOfSight(TacticalActorBase actor)
        {
            // Actors without a perception component never count as in sight.
            return !(actor.TacticalPerceptionBase == null) && TacticalFactionVision.CheckVisibleLineBetweenActors(this.TacticalActor, this.TacticalActor.Pos, actor, true, null, 1f);
        }

        /// <summary>
        /// Applies the same test as ActorAlertsMe to the whole enemy list. It looks for enemies
        /// outside NonAlertingEnemiesMask that are within AlertRadius and are either located by the
        /// faction's vision or in direct line of sight.
        /// </summary>
        private bool AnyEnemyAlertsMe()
        {
            AISettingsDef aisettingsDef = this.GetAISettingsDef();
            ActorType allMask = ~aisettingsDef.NonAlertingEnemiesMask;
            return this.TacticalActor.TacticalFaction.AIBlackboard.GetEnemies(allMask, false).Where((TacticalActorBase a) => this.IsActorInAlertRadius(a) && (this.IsActorLocated(a) || this.IsActorInLineOfSight(a))).Any<TacticalActorBase>();
        }

        /// <summary>
        /// The cheap tests (self, relation, type mask, distance) run first. The vision and
        /// line-of-sight checks run last.
        /// </summary>
        private bool ActorAlertsMe(TacticalActorBase actor)
        {
            if (this.TacticalActor == actor)
            {
                return false;
            }
            if (this.TacticalActor.RelationTo(actor) != FactionRelation.Enemy)
            {
                return false;
            }
            AISettingsDef aisettingsDef = this.GetAISettingsDef();
            if ((AIUtil.GetActorType(actor) & aisettingsDef.NonAlertingEnemiesMask) != 0)
            {
                return false;
            }
            if (!this.IsActorInAlertRadius(actor))
            {
                return false;
            }
            if (this.IsActorLocated(actor))
            {
                return true;
            }
            return this.IsActorInLineOfSight(actor);
        }

        /// <summary>
        /// Must be paired with AfterEvaluation, which releases the lock taken here on every
        /// tactical actor on the map. MaxPathLength is made long enough to reach the farthest
        /// waypoint or enemy. For example, a farthest distance of 23.4, a largest target extension
        /// of 0.5 and the actor's own 0.5 give 24.4, which is ceiled to 25 and then raised to
        /// MaxMoveRange if that is larger.
        /// </summary>
        public void BeforeEvaluation()
        {
            this._targetableLock.Add(this.TacticalActor.Map.GetActors<TacticalActor>(null));
            this.TacticalActor.TacticalFaction.AIBlackboard.BeforeAIActorEvaluation(this);
            ((TiledNav)this.TacticalActor.TacticalNav.INavMesh).ForceClearUnusedNodePaths();
            MoveAbility ability = this.TacticalActor.GetAbility<MoveAbility>();
            if (ability == null)
            {
                this.MaxPathLength = float.PositiveInfinity;
                return;
            }
            // Waypoints and every enemy, of any type, are the points paths must be able to reach.
            List<TacticalActorBase> pathTargets = this.TacticalActor.Map.GetActors<TacticalActorBase>((TacticalActorBase a) => a is TacAIWaypoint).ToList<TacticalActorBase>();
            pathTargets.AddRange(this.TacticalActor.TacticalFaction.AIBlackboard.GetEnemies(ActorType.All, false));
            float farthestDistance = 0f;
            float largestRadius = 0f;
            foreach (TacticalActorBase tacticalActorBase in pathTargets)
            {
                float magnitude = (this.TacticalActor.Pos - tacticalActorBase.Pos).magnitude;
                if (farthestDistance < magnitude)
                {
                    farthestDistance = magnitude;
                }
                float radius = 0f;
                // This is what ExtendRangeWithNavAgentRadius adds to a zero range for this target.
                // Only the largest such value is added to the distance, once.
                radius = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(radius, tacticalActorBase);
                if (largestRadius < radius)
                {
                    largestRadius = radius;
                }
            }
            farthestDistance += largestRadius + TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(0f, this.TacticalActor);
            this.MaxPathLength = Mathf.Max(this.TacticalActor.MaxMoveRange, Mathf.Ceil(farthestDistance));
            // The result is discarded. ToList only forces the lazy move-target query to run in
            // full with the new path length.
            ability.GetTargetsData(this.TacticalActor.TacticalLevel.GetAiPathRequest(this.TacticalActor, this.MaxPathLength)).ToList<MoveAbilityTargetData>();
        }

        /// <summary>
        /// Undoes the lock and the blackboard notification from BeforeEvaluation.
        /// </summary>
        public void AfterEvaluation()
        {
            this._targetableLock.Dispose();
            this.TacticalActor.TacticalFaction.AIBlackboard.AfterAIActorEvaluation(this);
        }

        /// <summary>
        /// Filled in BeforeEvaluation and disposed in AfterEvaluation. The same instance serves
        /// every evaluation.
        /// </summary>
        private readonly MultiForceDummyTargetableLock _targetableLock = new MultiForceDummyTargetableLock();
        /// <summary>
        /// Lets the first SetAlerted call through even when the requested state already holds.
        /// </summary>
        private bool _initialAlertSetup = true;
        /// <summary>
        /// Set by SetAIActorData. While it is false, OnActorEnteredPlay loads the def's
        /// AIActorData.
        /// </summary>
        private bool _aiActorDataInitialized;
    }
}
