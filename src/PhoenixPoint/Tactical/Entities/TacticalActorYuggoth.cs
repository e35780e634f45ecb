/*
 * Actor type that links scene shield objects and a wall object to its shields ability. On entering
 * play it collects objects whose renderer name contains SHIELD in a box around the actor, and a
 * QUEENSWALL object under the navigable map root. It then has the ability set both up and
 * subscribes to level death and faction turn-start events; Die removes those subscriptions. While
 * any ApplyStatusAbility is executing the shields are lowered, and they come back once the last
 * one ends. Once QueenWallDownOnTurn is set, the turn-start handler periodically reduces the used
 * deployment points of the faction's spawn.
 */
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Serialization.General;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.View;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities
{
    [SerializeType(InheritCustomCreateFrom = typeof(TacticalActor))]
    public class TacticalActorYuggoth: TacticalActor
    {
        [SerializeMember]
        public int LoweredShield = -1;
        /// <summary>
        /// While this stays at -1, OnStartingTurn skips the deployment point reduction.
        /// </summary>
        [SerializeMember]
        public int QueenWallDownOnTurn = -1;
        /// <summary>
        /// Goes up on each TriggerHurt call made while the actor is alive.
        /// </summary>
        [SerializeMember]
        public int NumHurtsThisTurn;
        /// <summary>
        /// Filled by StoreShields each time the actor enters play.
        /// </summary>
        public GameObject[] Shields;
        public GameObject QueensWall;
        public TacticalActorYuggothDef TacticalActorYuggothDef => this.Def<TacticalActorYuggothDef>();
        public YuggothShieldsAbility ShieldsAbility => GetAbility<YuggothShieldsAbility>();

        /// <summary>
        /// True if any ability now in ExecutingAbilities is an ApplyStatusAbility.
        /// </summary>
        private bool HasExecutinApplyStatusAbilities()
        {
            foreach (var ability in ExecutingAbilities)
            {
                if (ability is ApplyStatusAbility)
                {
                    return true;
                }
            }
            return false;
        }

        public override void AddExecutingAbility(TacticalAbility ability)
        {
            // The check runs before the base call adds the ability. Shields are therefore lowered
            // only when the first ApplyStatusAbility starts, not again for overlapping ones.
            if(ability is ApplyStatusAbility && !HasExecutinApplyStatusAbilities())
            {
                Timing.Start(ShieldsAbility.LowerAllShieldsCrt());
            }
            base.AddExecutingAbility(ability);
        }

        public override void RemoveExecutingAbility(TacticalAbility ability)
        {
            // Base removal comes first so the check sees only the abilities that remain. Shields
            // are restored only when no ApplyStatusAbility is left.
            base.RemoveExecutingAbility(ability);
            if (ability is ApplyStatusAbility && !HasExecutinApplyStatusAbilities())
            {
                Timing.Start(ShieldsAbility.RestoreShieldsCrt());
            }
        }

        private void StoreShields()
        {
            // The box measures 10 units per side around the actor, so the overlap reaches 5 units
            // out along each axis.
            Bounds box = new Bounds(this.Pos, Vector3.one * 10);
            Debug.Log($"TacticalActorYuggoth: Gathering shields in box...{box.center},{box.size} actor: {this}", this);
            // Only the wall and object layers are queried.
            Collider[] cols = Physics.OverlapBox(box.center, box.extents, Quaternion.identity, UnityLayers.WallsAllMask | UnityLayers.Objects);
            // A set, so several colliders that share one renderer object add it only once.
            HashSet<GameObject> newShields = new HashSet<GameObject>();
            foreach (var col in cols)
            {
                Renderer renderer = MapObstructions.GetValidRenderer(col);
                // Upper-casing the renderer name makes the match case-insensitive.
                if (renderer && renderer.name.ToUpperInvariant().Contains("SHIELD"))
                {
                    newShields.Add(renderer.gameObject);
                } 
            }
            // Replaces any earlier array; the result can be empty.
            Shields = newShields.ToArray();
            Debug.Log($"TacticalActorYuggoth: Num shields: {Shields.Length}");
        }

        private void StoreQueensWall()
        {
            Collider[] cols = Map.NavigableRoot.GetComponentsInChildren<Collider>();
            if (cols.Length == 0)
            {
                Debug.LogError($"TacticalActorYuggoth: no colliders in nav root.");
                return;
            }
            foreach (var col in cols)
            {
                Renderer renderer = MapObstructions.GetValidRenderer(col);
                if (renderer)
                {
                    // The first renderer whose own name or parent's name contains QUEENSWALL is
                    // taken, and the loop stops there. If nothing matches, QueensWall keeps its
                    // previous value.
                    if (renderer.name.ToUpperInvariant().Contains("QUEENSWALL"))
                    {
                        QueensWall = renderer.gameObject;
                    }
                    else if (renderer.transform.parent.name.ToUpperInvariant().Contains("QUEENSWALL"))
                    {
                        QueensWall = renderer.transform.parent.gameObject;
                    }
                    if (QueensWall)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shields are lowered after the base death handling, and this also runs when
        /// duringDeserialization is true.
        /// </summary>
        protected override void PostProcessDeath(bool duringDeserialization)
        {
            base.PostProcessDeath(duringDeserialization);
            ShieldsAbility.LowerAllShields();
        }

        private void OnDeath(DeathReport death)
        {
            ShieldsAbility.OnSomeoneDied(death);
        }

        private void OnStartingTurn()
        {
            // Runs on turns where the turns elapsed since the wall went down are a multiple of
            // ReinforcementsTurnFrequency, the same turn included. With the wall down on turn 3
            // and a frequency of 2, turns 3, 5 and 7 qualify. Each of those turns reduces the
            // spawn's used deployment points by ReinforcementsPointsPerTurn.
            if(QueenWallDownOnTurn != -1 && (TacticalFaction.TurnNumber - QueenWallDownOnTurn) % TacticalActorYuggothDef.ReinforcementsTurnFrequency == 0)
            {
                TacticalLevel.TacMission.GetParticipantSpawn(TacticalFaction).DeploymentPointsUsed -= TacticalActorYuggothDef.ReinforcementsPointsPerTurn;
            }
        }

        internal override void TriggerHurt(DamageResult damageResult)
        {
            // A dead actor neither counts the hurt nor plays the reaction.
            if (IsDead)
            {
                return;
            }
            ++NumHurtsThisTurn;
            PlayReactionAnimation("Hurt", damageResult);
        }

        protected override void OnEnterPlay()
        {
            base.OnEnterPlay();
            // Shields and the wall are gathered before the ability's Init calls run. The event
            // subscriptions below are paired with the removals in Die.
            StoreShields();
            StoreQueensWall();
            ShieldsAbility.InitShields();
            ShieldsAbility.InitQueensWall();
            TacticalLevel.ActorDeathEvent += OnDeath;
            TacticalFaction.StartTurnEvent += OnStartingTurn;
        }
        protected override void Die()
        {
            // Unsubscribes before the base death handling, so later deaths and turn starts no
            // longer reach this actor.
            TacticalLevel.ActorDeathEvent -= OnDeath;
            TacticalFaction.StartTurnEvent -= OnStartingTurn;
            base.Die();
        }
    }
}
