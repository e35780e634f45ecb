/*
 * Tracks how much one faction knows about every other actor on the tactical map, as a per-actor
 * set of counters, one for each KnownState. Counters rise when this faction's perceivers see an
 * actor (Revealed) or hear it (Located). They fall when the observed actor's own faction starts
 * its turn, and an entry is dropped once all of its counters reach zero. Level events drive the
 * updates and are subscribed in OnLevelStart, so Init must run first to set Faction and configure
 * the shared physics cast. The static line-of-sight helpers combine perception range, stealth,
 * lighting, peeking around cover and mist into one yes/no answer, and every change to knowledge is
 * reported through FactionKnowledgeChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Levels;
using Base.Serialization.General;
using Base.Utils;
using Base.Utils.GameConsole;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Tactical.Cameras.CameraNodes;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels.Mist;
using UnityEngine;

namespace PhoenixPoint.Tactical.Levels;

public class TacticalFactionVision : IDebugInfoWriter
{
	/// <summary>
	/// Holds one integer per KnownState for a single observed actor. The constructor seeds every
	/// enum value with zero, so the indexer and the other methods never meet a missing key.
	/// </summary>
	[SerializeType(SerializeMembersByDefault = SerializeMembersType.SerializeOwn, Embedded = true)]
	public class KnownCounters : IEnumerable, IEnumerable<KeyValuePair<KnownState, int>>
	{
		private Dictionary<KnownState, int> _counters = new Dictionary<KnownState, int>();

		public int this[KnownState type] => _counters[type];

		/// <summary>
		/// True only when all counters are zero; callers use this to drop the actor from
		/// KnownActors.
		/// </summary>
		public bool AreCountersZero => _counters.All((KeyValuePair<KnownState, int> pair) => pair.Value == 0);

		public KnownCounters()
		{
			KnownState[] values = (KnownState[])Enum.GetValues(typeof(KnownState));
			Array.ForEach(values, delegate(KnownState v)
			{
				_counters.Add(v, 0);
			});
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _counters.GetEnumerator();
		}

		IEnumerator<KeyValuePair<KnownState, int>> IEnumerable<KeyValuePair<KnownState, int>>.GetEnumerator()
		{
			return _counters.GetEnumerator();
		}

		/// <summary>
		/// Only ever raises a counter and never lowers it. It returns true only when the counter
		/// goes from zero to positive: 0→2 returns true, while 1→2 stores 2 but returns false, so
		/// "changed" means "newly known".
		/// </summary>
		public bool IncrementCounterTo(KnownState type, int counter)
		{
			int previous = _counters[type];
			if (previous < counter)
			{
				_counters[type] = counter;
				if (previous == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike DecrementAllCounters, this does not clamp at zero.
		/// </summary>
		public void DecrementCounter(KnownState type)
		{
			_counters[type]--;
		}

		/// <summary>
		/// Returns true only if the counter was nonzero before the reset.
		/// </summary>
		public bool ResetCounter(KnownState type)
		{
			if (_counters[type] == 0)
			{
				return false;
			}
			_counters[type] = 0;
			return true;
		}

		public bool IsPositive(KnownState type)
		{
			return _counters[type] > 0;
		}

		public void DecrementAllCounters()
		{
			// ToList takes a snapshot, because writing to the dictionary while enumerating it
			// directly would invalidate the enumerator. Values clamp at zero, so an AI counter of
			// 2 goes to 1, then 0, then stays 0.
			foreach (KeyValuePair<KnownState, int> counter in _counters.ToList())
			{
				_counters[counter.Key] = Mathf.Max(counter.Value - 1, 0);
			}
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder("Counters: ");
			foreach (KeyValuePair<KnownState, int> counter in _counters)
			{
				stringBuilder.Append(counter.Key).Append(":").Append(counter.Value)
					.Append(" ");
			}
			return stringBuilder.ToString();
		}
	}

	/// <summary>
	/// Static, so one cast object is shared by every faction and by the static check methods. Init
	/// sets it to return all hits ordered by distance, and its mask includes the mist layer so mist
	/// hits can be counted rather than ignored.
	/// </summary>
	private static PhysicsCast _visibilityCast = new PhysicsCast();

	/// <summary>
	/// AI factions store Revealed as 2 instead of 1. Each start of the target's faction turn takes
	/// one away, so the AI keeps a seen actor in memory for one extra turn cycle.
	/// </summary>
	public const int AiFactionVisibilityMemoryInTurns = 2;

	/// <summary>
	/// Keyed by observed actor. Own-faction and always-visible actors get a permanent Revealed 1
	/// entry on entering play.
	/// </summary>
	public Dictionary<TacticalActorBase, KnownCounters> KnownActors = new Dictionary<TacticalActorBase, KnownCounters>();

	public TacticalFaction Faction { get; private set; }

	private TacticalLevelController _tacticalLevel => Faction.TacticalLevel;

	/// <summary>
	/// Must be called before OnLevelStart, since _tacticalLevel is read through Faction.
	/// </summary>
	public void Init(TacticalFaction faction)
	{
		Faction = faction;
		_visibilityCast.SingleResult = false;
		_visibilityCast.SetOrderByDistance();
		_visibilityCast.LayerMask = (int)UnityLayers.BlockingAll | UnityLayers.Mist.Mask;
	}

	/// <summary>
	/// After subscribing, each actor already on the map is passed through OnActorEnteredPlay, so
	/// always-revealed actors get entries and existing perceivers run an initial sight check.
	/// </summary>
	public void OnLevelStart()
	{
		_tacticalLevel.ActorMovedEvent += OnActorMoved;
		_tacticalLevel.ActorFinishedMovingEvent += OnActorMoved;
		_tacticalLevel.Map.OnMapUpdated += OnMapUpdated;
		_tacticalLevel.ActorEnteredPlayEvent += OnActorEnteredPlay;
		_tacticalLevel.ActorExitedPlayEvent += OnActorExitedPlay;
		_tacticalLevel.ActorFactionChangedEvent += OnActorFactionChanged;
		foreach (TacticalActorBase actor in _tacticalLevel.Map.GetActors<TacticalActorBase>())
		{
			OnActorEnteredPlay(actor);
		}
	}

	public void OnLevelEnd()
	{
		_tacticalLevel.ActorMovedEvent -= OnActorMoved;
		_tacticalLevel.ActorFinishedMovingEvent -= OnActorMoved;
		_tacticalLevel.Map.OnMapUpdated -= OnMapUpdated;
		_tacticalLevel.ActorEnteredPlayEvent -= OnActorEnteredPlay;
		_tacticalLevel.ActorExitedPlayEvent -= OnActorExitedPlay;
		_tacticalLevel.ActorFactionChangedEvent -= OnActorFactionChanged;
	}

	/// <summary>
	/// Every other faction first forgets one step of what it knows about this faction's actors,
	/// then rechecks its own sight so still-visible actors are raised again. Finally this faction
	/// rechecks. notifyChange is false, so no per-actor callbacks or camera chases fire during this
	/// pass.
	/// </summary>
	public void OnFactionStartTurn()
	{
		foreach (TacticalFaction faction in _tacticalLevel.Factions)
		{
			if (faction != Faction)
			{
				faction.Vision.DecrementMyCountersForFaction(Faction);
				faction.Vision.UpdateVisibilityAll(notifyChange: false);
			}
		}
		UpdateVisibilityAll(notifyChange: false);
		// The random locate runs only after turn 4 and not while a saved game is loading.
		if (!_tacticalLevel.IsLoadingSavedGame && Faction.TurnNumber > 4)
		{
			LocateRandomEnemyIfNeeded();
		}
	}

	private void DecrementMyCountersForFaction(TacticalFaction otherFaction)
	{
		// Decays only actors owned by otherFaction, skipping always-revealed ones and those with a
		// permanent reveal (including dead actors), so those keep their knowledge.
		KnownActors.Where((KeyValuePair<TacticalActorBase, KnownCounters> pair) => pair.Key.TacticalFaction == otherFaction).Where((KeyValuePair<TacticalActorBase, KnownCounters> pair) => !IsAlwaysRevealedForThisFaction(pair.Key)).Where((KeyValuePair<TacticalActorBase, KnownCounters> pair) => !GetPermanentReveal(pair.Key))
			.ForEach(delegate(KeyValuePair<TacticalActorBase, KnownCounters> pair)
			{
				pair.Value.DecrementAllCounters();
			});
		// The removal covers the whole dictionary, not only the decayed entries.
		KnownActors.RemoveWhere((KeyValuePair<TacticalActorBase, KnownCounters> pair) => pair.Value.AreCountersZero);
	}

	/// <summary>
	/// Runs only when this faction knows no enemy other than always-revealed or permanently
	/// revealed ones. It then picks one random active enemy that is absent from KnownActors and
	/// marks it Located at 1, which notifies.
	/// </summary>
	private void LocateRandomEnemyIfNeeded()
	{
		if (!KnownActors.Where((KeyValuePair<TacticalActorBase, KnownCounters> pair) => pair.Key.TacticalFaction.GetRelationTo(Faction) == FactionRelation.Enemy).Where((KeyValuePair<TacticalActorBase, KnownCounters> pair) => !IsAlwaysRevealedForThisFaction(pair.Key)).Where((KeyValuePair<TacticalActorBase, KnownCounters> pair) => !GetPermanentReveal(pair.Key))
			.Any())
		{
			List<TacticalActor> unknownEnemies = (from enemy in _tacticalLevel.Map.GetTacActors<TacticalActor>(Faction, FactionRelation.Enemy)
				where !KnownActors.ContainsKey(enemy) && enemy.IsActive
				select enemy).ToList();
			if (unknownEnemies.Count > 0)
			{
				TacticalActor actor = Base.UnityUtil.GetRandomElement(unknownEnemies, null);
				IncrementKnownCounter(actor, KnownState.Located, 1, notifyChange: true);
			}
		}
	}

	public bool IsKnownPositive(TacticalActorBase actor, KnownState type)
	{
		// Actors without an entry count as not known in any state.
		if (KnownActors.TryGetValue(actor, out var counters))
		{
			return counters.IsPositive(type);
		}
		return false;
	}

	public bool IsRevealed(TacticalActorBase actor)
	{
		return IsKnownPositive(actor, KnownState.Revealed);
	}

	public bool IsLocated(TacticalActorBase actor)
	{
		return IsKnownPositive(actor, KnownState.Located);
	}

	public bool IsAlwaysRevealedForThisFaction(TacticalActorBase actor)
	{
		// An actor with no perception component has no way to be spotted, so it is treated as
		// always revealed, just like own-faction actors.
		return actor.TacticalFaction == Faction || actor.TacticalPerceptionBase == null || actor.TacticalPerceptionBase.AlwaysVisible;
	}

	/// <summary>
	/// A lazy iterator, so the dictionary must not change while the caller enumerates. The relation
	/// passes only when it is a subset of the filter flags: with relationsFilter Enemy, an Enemy
	/// actor passes because (Enemy &amp; Enemy) == Enemy; All lets every relation through.
	/// </summary>
	public IEnumerable<TacticalActorBase> GetKnownActors(KnownState positiveState, FactionRelation relationsFilter = FactionRelation.All, bool includeDeadActors = false)
	{
		foreach (KeyValuePair<TacticalActorBase, KnownCounters> knownActor in KnownActors)
		{
			if (!knownActor.Value.IsPositive(positiveState) || !knownActor.Key.InPlay || (knownActor.Key.IsDead && !includeDeadActors))
			{
				continue;
			}
			FactionRelation factionRelation = knownActor.Key.RelationTo(Faction);
			if ((relationsFilter & factionRelation) == factionRelation)
			{
				yield return knownActor.Key;
			}
		}
	}

	private void OnActorMoved(TacticalActorBase movedActor, Vector3 prevPos, Quaternion prevRot)
	{
		OnActorMoved(movedActor);
	}

	/// <summary>
	/// Ignored outside a playing turn, for actors not in play, and for evacuated actors. When one
	/// of this faction's own actors moves, it recomputes what that actor sees. When a foreign actor
	/// moves, every perceiver of this faction rechecks sight and hearing towards it.
	/// </summary>
	private void OnActorMoved(TacticalActorBase movedActor)
	{
		if (!_tacticalLevel.TurnIsPlaying || !movedActor.InPlay || (movedActor.Status != null && movedActor.Status.HasStatus<EvacuatedStatus>()))
		{
			return;
		}
		if (movedActor.TacticalFaction == Faction)
		{
			if (UpdateVisibilityForImpl(movedActor))
			{
				_tacticalLevel.FactionKnowledgeChanged(Faction);
			}
			return;
		}
		bool visibilityChanged = false;
		bool revealReset = false;
		bool hearingChanged = false;
		// A mist-owner faction actor standing in mist loses its Revealed state first, without
		// notification. The re-check below then notifies only if no reset happened.
		if (movedActor.TacticalFaction.TacticalFactionDef == _tacticalLevel.VoxelMatrix.VoxelMatrixData.MistOwnerFactionDef && movedActor.TacticalPerceptionBase != null && movedActor.TacticalPerceptionBase.IsTouchingVoxel(TacticalVoxelType.Mist))
		{
			revealReset = ResetKnownCounterImpl(movedActor, KnownState.Revealed, notifyChange: false);
		}
		foreach (TacticalActorBase actor in Faction.Actors)
		{
			// On another faction's turn, only perceivers whose def sets UpdateOnOthersTurn react.
			if (!(actor.TacticalPerceptionBase == null) && (_tacticalLevel.CurrentFaction == Faction || actor.TacticalPerceptionBase.TacticalPerceptionBaseDef.UpdateOnOthersTurn))
			{
				visibilityChanged |= ReUpdateVisibilityTowardsActorImpl(actor, movedActor, !revealReset);
				hearingChanged |= ReUpdateHearingImpl(actor, movedActor);
			}
		}
		// XOR treats a reset followed by an immediate re-reveal as no change. For example, reset
		// true and a re-reveal true gives false, while reset true and no one seeing it gives true.
		// A hearing change always reports.
		if (visibilityChanged ^ revealReset || hearingChanged)
		{
			_tacticalLevel.FactionKnowledgeChanged(Faction);
		}
	}

	private void OnMapUpdated()
	{
		// Map changes are handled only on this faction's own playing turn, and only for
		// interactable perceivers.
		if (!_tacticalLevel.TurnIsPlaying || _tacticalLevel.CurrentFaction != Faction)
		{
			return;
		}
		bool changed = false;
		foreach (TacticalActorBase actor in Faction.Actors)
		{
			if (!(actor.TacticalPerceptionBase == null) && actor.Interactable)
			{
				changed |= UpdateVisibilityForImpl(actor);
			}
		}
		if (changed)
		{
			_tacticalLevel.FactionKnowledgeChanged(Faction);
		}
	}

	private void OnActorEnteredPlay(TacticalActorBase actor)
	{
		// The Revealed 1 entry for always-revealed actors never decays, because
		// DecrementMyCountersForFaction skips them. The null-faction throw happens after the entry
		// has been added.
		if (IsAlwaysRevealedForThisFaction(actor) && !KnownActors.ContainsKey(actor))
		{
			KnownCounters knownCounters = new KnownCounters();
			knownCounters.IncrementCounterTo(KnownState.Revealed, 1);
			KnownActors.Add(actor, knownCounters);
			_tacticalLevel.FactionKnowledgeChanged(Faction);
			if (actor.TacticalFaction == null)
			{
				throw new ArgumentException($"TacticalFactionVision.OnActorEnteredPlay() for actor \"{Base.UnityUtil.GetFindPath(null, actor.transform)} that has null faction. {actor.InPlay}\"");
			}
		}
		// An actor with perception is then handled as if it had moved, so it both sees and can be
		// seen.
		if ((bool)actor.TacticalPerceptionBase)
		{
			OnActorMoved(actor);
		}
	}

	private void OnActorExitedPlay(TacticalActorBase actor)
	{
		// Remove returns false when there was no entry, so knowledge-changed fires only when
		// something was actually forgotten.
		if (KnownActors.Remove(actor))
		{
			_tacticalLevel.FactionKnowledgeChanged(Faction);
		}
	}

	private void OnActorFactionChanged(TacticalActorBase actor, TacticalFaction oldFaction)
	{
		// Only actors that became always revealed (for example, joined this faction) get a fresh
		// Revealed 1 entry. Actors leaving this faction keep whatever entry they had.
		if (IsAlwaysRevealedForThisFaction(actor) && actor.InPlay)
		{
			KnownActors.Remove(actor);
			OnActorEnteredPlay(actor);
		}
	}

	private bool GetPermanentReveal(TacticalActorBase actor)
	{
		// True when there is no perception component, when PermanentReveal is set, or when the
		// actor is dead.
		if ((bool)actor.TacticalPerceptionBase && !actor.TacticalPerceptionBase.PermanentReveal)
		{
			return actor.IsDead;
		}
		return true;
	}

	/// <summary>
	/// Rejects negative values with an error log and ignores always-revealed actors. Otherwise it
	/// creates an entry if needed, even when the value turns out not to raise anything.
	/// </summary>
	private bool IncrementKnownCounterImpl(TacticalActorBase actor, KnownState type, int counterValue, bool notifyChange, TacticalActorBase revealedPassenger = null)
	{
		if (counterValue < 0)
		{
			Debug.LogError(string.Format("Trying to set {0} known counter value for {1}", counterValue, actor), actor);
			return false;
		}
		if (IsAlwaysRevealedForThisFaction(actor))
		{
			return false;
		}
		bool changed = false;
		if (!KnownActors.TryGetValue(actor, out var counters))
		{
			counters = new KnownCounters();
			KnownActors.Add(actor, counters);
		}
		// A reveal spreads to the mount and to passengers of vehicles whose passengers are not
		// hidden. revealedPassenger carries the actor that caused the spread, which stops the
		// mount from reaching back to its passenger. Passengers receive themselves, so they do not
		// climb back to their mount.
		if (type == KnownState.Revealed)
		{
			if (actor.IsMounted && revealedPassenger == null)
			{
				changed |= IncrementKnownCounterImpl(actor.Mount.TacticalActorBase, type, counterValue, notifyChange, actor);
			}
			if ((bool)actor.Vehicle && !actor.Vehicle.VehicleComponentDef.PassengersHidden)
			{
				foreach (TacticalActorBase passenger in actor.Vehicle.Passengers)
				{
					if (passenger != revealedPassenger)
					{
						changed |= IncrementKnownCounterImpl(passenger, type, counterValue, notifyChange, passenger);
					}
				}
			}
		}
		// changed is combined with |=, so a change on a linked mount or passenger also reports a
		// change here.
		changed |= counters.IncrementCounterTo(type, counterValue);
		if (changed && notifyChange)
		{
			NotifyActorVisibilityChanged(actor, type);
		}
		return changed;
	}

	private void NotifyActorVisibilityChanged(TacticalActorBase actor, KnownState type)
	{
		// Only Revealed changes on living actors are broadcast.
		if (type != KnownState.Revealed || actor.IsDead)
		{
			return;
		}
		// Every tactical actor of this faction is told the actor's current Revealed state.
		bool actorRevealed = KnownActors[actor].IsPositive(type);
		foreach (TacticalActor tacticalActor in Faction.TacticalActors)
		{
			tacticalActor.OnActorVisibilityChanged(actor, actorRevealed);
		}
		// A viewer faction spotting an enemy outside its own turn pans the camera to it, unless a
		// movement-chasing camera is already active.
		if (!Faction.IsPlayingTurn && actorRevealed && Faction.IsViewerFaction && actor.RelationTo(Faction) == FactionRelation.Enemy)
		{
			CameraDirector cameraDirector = actor.CameraDirector;
			if (cameraDirector.CurrentNode == null || !(cameraDirector.CurrentNode.Camera is MovementChasingPlanarCamDef))
			{
				actor.TacticalActorViewBase?.DoCameraChase(chaseTransform: true);
			}
		}
	}

	/// <summary>
	/// Public entry point that also raises FactionKnowledgeChanged when the counter newly became
	/// positive.
	/// </summary>
	public bool IncrementKnownCounter(TacticalActorBase actor, KnownState type, int counterValue, bool notifyChange)
	{
		bool changed = IncrementKnownCounterImpl(actor, type, counterValue, notifyChange);
		if (changed)
		{
			_tacticalLevel.FactionKnowledgeChanged(Faction);
		}
		return changed;
	}

	/// <summary>
	/// Mirrors IncrementKnownCounterImpl: the same mount and passenger spreading for Revealed, but
	/// nothing happens for actors without an entry. The entry is removed as soon as every counter
	/// is zero.
	/// </summary>
	private bool ResetKnownCounterImpl(TacticalActorBase actor, KnownState type, bool notifyChange, TacticalActorBase revealedPassenger = null)
	{
		if (IsAlwaysRevealedForThisFaction(actor))
		{
			return false;
		}
		if (!KnownActors.TryGetValue(actor, out var counters))
		{
			return false;
		}
		bool changed = false;
		if (type == KnownState.Revealed)
		{
			if (actor.IsMounted && revealedPassenger == null)
			{
				changed |= ResetKnownCounterImpl(actor.Mount.TacticalActorBase, type, notifyChange, actor);
			}
			if ((bool)actor.Vehicle && !actor.Vehicle.VehicleComponentDef.PassengersHidden)
			{
				foreach (TacticalActorBase passenger in actor.Vehicle.Passengers)
				{
					if (passenger != revealedPassenger)
					{
						changed |= ResetKnownCounterImpl(passenger, type, notifyChange, passenger);
					}
				}
			}
		}
		changed |= counters.ResetCounter(type);
		if (counters.AreCountersZero)
		{
			KnownActors.Remove(actor);
		}
		if (changed && notifyChange)
		{
			NotifyActorVisibilityChanged(actor, type);
		}
		return changed;
	}

	/// <summary>
	/// Knowledge-changed fires whenever an entry exists, even if all its counters were already
	/// zero.
	/// </summary>
	public void DecrementKnownCounters(TacticalActorBase actor)
	{
		if (KnownActors.TryGetValue(actor, out var counters))
		{
			counters.DecrementAllCounters();
			if (counters.AreCountersZero)
			{
				KnownActors.Remove(actor);
			}
			_tacticalLevel.FactionKnowledgeChanged(Faction);
		}
	}

	/// <summary>
	/// Factions with no living TacticalActor are skipped. Each faction whose counter newly became
	/// positive gets its own knowledge-changed call.
	/// </summary>
	public static void IncrementKnownCounterToAll(TacticalActorBase actor, KnownState type = KnownState.Located, int counterValue = 1, bool notifyChange = true)
	{
		TacticalLevelController level = GameUtl.LevelComponentOf<TacticalLevelController>(actor.gameObject);
		foreach (TacticalFaction faction in level.Factions)
		{
			if (faction.HasAliveActors<TacticalActor>() && faction.Vision.IncrementKnownCounterImpl(actor, type, counterValue, notifyChange))
			{
				level.FactionKnowledgeChanged(faction);
			}
		}
	}

	/// <summary>
	/// Removes the actor from every faction's memory. With skipOwnFaction set, the actor's own
	/// faction keeps its entry.
	/// </summary>
	public static void ForgetForAll(TacticalActorBase actor, bool skipOwnFaction = false)
	{
		TacticalLevelController level = GameUtl.LevelComponentOf<TacticalLevelController>(actor.gameObject);
		foreach (TacticalFaction faction in level.Factions)
		{
			if ((!skipOwnFaction || actor.TacticalFaction != faction) && faction.Vision.KnownActors.ContainsKey(actor))
			{
				faction.Vision.KnownActors.Remove(actor);
				level.FactionKnowledgeChanged(faction);
			}
		}
	}

	/// <summary>
	/// Recomputes sight for every actor of this faction and raises knowledge-changed once if
	/// anything was newly revealed.
	/// </summary>
	public void UpdateVisibilityAll(bool notifyChange = true)
	{
		bool changed = false;
		foreach (TacticalActorBase actor in Faction.Actors)
		{
			changed |= UpdateVisibilityForImpl(actor, notifyChange);
		}
		if (changed)
		{
			_tacticalLevel.FactionKnowledgeChanged(Faction);
		}
	}

	private bool UpdateVisibilityForImpl(TacticalActorBase actor, bool notifyChange = true)
	{
		if (actor.TacticalFaction != Faction)
		{
			Debug.LogError($"Actor {actor} from {actor.TacticalFaction} is trying to update visibility of another different faction {Faction}. Weird!", actor);
		}
		// Dead perceivers see nothing, but their earlier reveals stay in place.
		if (actor.IsDead)
		{
			return false;
		}
		List<TacticalActorBase> visibleActors = new List<TacticalActorBase>();
		GatherVisibleActors(actor, actor.Pos, visibleActors);
		List<TacticalActorBase> newlyRevealed = new List<TacticalActorBase>();
		foreach (TacticalActorBase visibleActor in visibleActors)
		{
			if (visibleActor.TacticalFaction != Faction)
			{
				// AI factions remember for AiFactionVisibilityMemoryInTurns; everyone else uses 1.
				int counterValue = (Faction.IsControlledByAI ? AiFactionVisibilityMemoryInTurns : 1);
				if (IncrementKnownCounterImpl(visibleActor, KnownState.Revealed, counterValue, notifyChange))
				{
					newlyRevealed.Add(visibleActor);
				}
			}
		}
		// Off-turn updates stop here, so spotted notifications appear only on this faction's own
		// turn.
		if (Faction != _tacticalLevel.CurrentFaction)
		{
			return newlyRevealed.Count > 0;
		}
		// For each newly revealed living enemy, an "EnemySeen" notification can appear above the
		// target, above the spotter, or both, depending on the two level def flags.
		if (notifyChange)
		{
			foreach (TacticalActorBase tarActor in newlyRevealed)
			{
				if (tarActor.IsDead || actor.RelationTo(tarActor) != FactionRelation.Enemy)
				{
					continue;
				}
				if (_tacticalLevel.TacticalLevelControllerDef.ShowActorSpottedNotificationOnTarget)
				{
					TacticalActorView targetView = tarActor.TacticalActorViewBase as TacticalActorView;
					if (targetView != null)
					{
						targetView.ShowNotification("EnemySeen", actor);
					}
				}
				if (_tacticalLevel.TacticalLevelControllerDef.ShowActorSpottedNotificationOnSelf)
				{
					TacticalActorView selfView = actor.TacticalActorViewBase as TacticalActorView;
					if (selfView != null)
					{
						selfView.ShowNotification("EnemySeen", tarActor);
					}
				}
			}
		}
		return newlyRevealed.Count > 0;
	}

	/// <summary>
	/// Skips self, same-faction actors, actors without perception and evacuated actors. A
	/// mist-owner perceiver sees any actor touching mist without a line check. All others need a
	/// line to any aim point.
	/// </summary>
	private static void GatherVisibleActors(TacticalActorBase fromActor, Vector3 fromActorPos, ICollection<TacticalActorBase> visible)
	{
		foreach (TacticalActorBase actor in fromActor.Map.GetActors<TacticalActorBase>())
		{
			if (actor == fromActor || actor.TacticalFaction == fromActor.TacticalFaction || actor.TacticalPerceptionBase == null || (bool)actor.Status && actor.Status.HasStatus<EvacuatedStatus>())
			{
				continue;
			}
			if (fromActor.TacticalFaction.TacticalFactionDef == fromActor.TacticalLevel.VoxelMatrix.VoxelMatrixData.MistOwnerFactionDef)
			{
				if (actor.TacticalPerceptionBase.IsTouchingVoxel(TacticalVoxelType.Mist))
				{
					visible.Add(actor);
					continue;
				}
			}
			if (CheckVisibleLineBetweenActors(fromActor, fromActorPos, actor, checkAllPoints: true))
			{
				visible.Add(actor);
			}
		}
	}

	/// <summary>
	/// Single-target version of the sight check, used when a foreign actor moves. It always writes
	/// a counter of 1, even for AI factions.
	/// </summary>
	private bool ReUpdateVisibilityTowardsActorImpl(TacticalActorBase fromActor, TacticalActorBase targetActor, bool notifyChange = true)
	{
		if (fromActor.IsDead)
		{
			return false;
		}
		if ((Faction.TacticalFactionDef == _tacticalLevel.VoxelMatrix.VoxelMatrixData.MistOwnerFactionDef && targetActor.TacticalPerceptionBase != null && targetActor.TacticalPerceptionBase.IsTouchingVoxel(TacticalVoxelType.Mist)) || CheckVisibleLineBetweenActors(fromActor, fromActor.Pos, targetActor, checkAllPoints: true))
		{
			return IncrementKnownCounterImpl(targetActor, KnownState.Revealed, 1, notifyChange);
		}
		return false;
	}

	/// <summary>
	/// Only TacticalActor listeners hear, and mounted or cloaked targets are never heard. With
	/// HearingRange 10 and a distance of 9.5, the target becomes Located 1.
	/// </summary>
	private bool ReUpdateHearingImpl(TacticalActorBase fromActor, TacticalActorBase targetActor, bool notifyChange = true)
	{
		TacticalActor tacticalActor = fromActor as TacticalActor;
		if (tacticalActor == null)
		{
			return false;
		}
		if (targetActor.IsMounted || targetActor.IsCloaked)
		{
			return false;
		}
		if (Vector3.Distance(tacticalActor.Pos, targetActor.Pos) <= (float)tacticalActor.CharacterStats.HearingRange.Value)
		{
			return IncrementKnownCounterImpl(targetActor, KnownState.Located, 1, notifyChange);
		}
		return false;
	}

	/// <summary>
	/// Range comes from the Perception stat for TacticalActors, or from the def's PerceptionRange
	/// otherwise, scaled by rangeMultiplier. Viewer-faction actors never go below 1.45 extended by
	/// their nav agent radius. For example, Perception 30 with a 0.5 multiplier gives 15.
	/// </summary>
	public static bool CheckVisibleLine(TacticalActorBase fromActor, Vector3 fromActorPos, Vector3 dst, float rangeMultiplier = 1f, bool peek = true)
	{
		Vector3 visionPointAt = fromActor.TacticalPerceptionBase.GetVisionPointAt(fromActorPos);
		TacticalPerception tacticalPerception = fromActor.TacticalPerceptionBase as TacticalPerception;
		float mistBlobPerceptionRangeCost = fromActor.TacticalPerceptionBase.MistBlobPerceptionRangeCost;
		float minRange = 0f;
		if (fromActor.IsFromViewerFaction)
		{
			minRange = TacticalNavigationComponent.ExtendRangeWithNavAgentRadius(1.45f, fromActor);
		}
		float range = ((fromActor is TacticalActor tacticalActor) ? ((float)tacticalActor.CharacterStats.Perception) : fromActor.TacticalPerceptionBase.TacticalPerceptionBaseDef.PerceptionRange);
		range *= rangeMultiplier;
		range = Mathf.Max(range, minRange);
		// Without peeking, or for perceivers that do not use covers, a single cast is made from
		// the actor's own vision point.
		if (!peek || tacticalPerception == null || !tacticalPerception.UsesCovers)
		{
			return CastVisiblilityLineCheck(range, visionPointAt, dst, mistBlobPerceptionRangeCost);
		}
		// If the actor faces high cover towards the target, the straight line from its own spot is
		// not tried. Instead it peeks sideways by VisionPeekDistance on both perpendicular sides
		// (the cross product with up), skipping any side blocked by high cover itself.
		Vector3 coverDirection = tacticalPerception.GetCoverDirection(fromActorPos, dst - fromActorPos);
		if (fromActor.Map.GetCoverInfoInDirection(fromActorPos, coverDirection, tacticalPerception.Height).CoverType != CoverType.High)
		{
			return CastVisiblilityLineCheck(range, visionPointAt, dst, mistBlobPerceptionRangeCost);
		}
		Vector3 sideDirection = Vector3.Cross(Vector3.up, coverDirection).normalized;
		CoverInfo sideCover = fromActor.Map.GetCoverInfoInDirection(fromActorPos, sideDirection, tacticalPerception.Height);
		CoverInfo otherSideCover = fromActor.Map.GetCoverInfoInDirection(fromActorPos, -sideDirection, tacticalPerception.Height);
		Vector3 peekPos = fromActorPos + sideDirection * tacticalPerception.TacticalPerceptionDef.VisionPeekDistance;
		Vector3 otherPeekPos = fromActorPos - sideDirection * tacticalPerception.TacticalPerceptionDef.VisionPeekDistance;
		if (sideCover.CoverType != CoverType.High && CastVisiblilityLineCheck(range, tacticalPerception.GetVisionPointAt(peekPos), dst, mistBlobPerceptionRangeCost))
		{
			return true;
		}
		if (otherSideCover.CoverType != CoverType.High && CastVisiblilityLineCheck(range, tacticalPerception.GetVisionPointAt(otherPeekPos), dst, mistBlobPerceptionRangeCost))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Logs an error when either actor is not in play but still computes a result.
	/// </summary>
	public static bool CheckVisibleLineBetweenActors(TacticalActorBase fromActor, Vector3 fromActorPos, TacticalActorBase toActor, bool checkAllPoints, Vector3? otherPos = null, float rangeMultiplier = 1f)
	{
		if (fromActor == toActor)
		{
			return true;
		}
		if (!fromActor.InPlay || !toActor.InPlay)
		{
			TacticalActorBase notInPlayActor = (fromActor.InPlay ? toActor : fromActor);
			Debug.LogError("Trying to get visible line between actors " + fromActor.name + " and " + toActor.name + ", but " + notInPlayActor.name + " is not in play yet! Returned data will be invalid.", notInPlayActor);
		}
		// With otherPos, the target is evaluated as if it stood there.
		Vector3 dst = ((!otherPos.HasValue) ? toActor.VisionPoint : toActor.TacticalPerceptionBase.GetVisionPointAt(otherPos.Value));
		float nightVisionValue = GetNightVisionValue(fromActor);
		// The multiplier is size × stealth × the better of illumination and night vision. For
		// example, size 1, stealth 0.25, illumination 0.4 and night vision 0.6 give 1 × 0.75 × 0.6
		// = 0.45, so Perception 30 becomes 13.5.
		rangeMultiplier *= GetSizeAndStealthVisibilityMultiplier(toActor);
		rangeMultiplier *= Mathf.Max(toActor.TacticalLevel.LightsManager.GetIlluminationFactorFor(toActor), nightVisionValue);
		if (CheckVisibleLine(fromActor, fromActorPos, dst, rangeMultiplier))
		{
			return true;
		}
		// Extra aim points are tried only when checkAllPoints is set and the target is a
		// TacticalActor.
		if (!checkAllPoints || !(toActor is TacticalActor tacticalActor))
		{
			return false;
		}
		List<Vector3> aimPositions;
		if (!otherPos.HasValue)
		{
			aimPositions = (from aimPoint in tacticalActor.GetAimPoints()
				select aimPoint.position).ToList();
		}
		else
		{
			// For a hypothetical position, the target dummy is placed there to read its aim points
			// and then deactivated again.
			tacticalActor.TargetDummy.PlaceForIdle(otherPos.Value);
			aimPositions = (from aimPoint in tacticalActor.TargetDummy.GetAimPoints()
				select aimPoint.position).ToList();
			tacticalActor.TargetDummy.Deactivate();
		}
		foreach (Vector3 aimPosition in aimPositions)
		{
			if (CheckVisibleLine(fromActor, fromActorPos, aimPosition, rangeMultiplier))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks whether an actor built from a component set would be visible at otherPos. It uses the
	/// set's first TacticalPerceptionBaseDef (First throws if there is none), applies size but no
	/// stealth, and computes illumination for the position itself.
	/// </summary>
	public static bool CheckVisibleLineBetweenActorsInTheory(TacticalActorBase fromActor, Vector3 fromActorPos, ComponentSetDef toActorSet, Vector3 otherPos, float rangeMultiplier = 1f)
	{
		TacticalPerceptionBaseDef tacticalPerceptionBaseDef = toActorSet.Components.OfType<TacticalPerceptionBaseDef>().First();
		Vector3 dst = otherPos + Vector3.up * tacticalPerceptionBaseDef.VisionHeight;
		float nightVisionValue = GetNightVisionValue(fromActor);
		rangeMultiplier *= tacticalPerceptionBaseDef.SizeSpottingMultiplier;
		rangeMultiplier *= Mathf.Max(fromActor.TacticalLevel.LightsManager.CalculateIlluminationForPosition(otherPos, tacticalPerceptionBaseDef.VisionHeight), nightVisionValue);
		return CheckVisibleLine(fromActor, fromActorPos, dst, rangeMultiplier);
	}

	/// <summary>
	/// For targets without an actor, the working position is checked with a multiplier of 1 and no
	/// extra aim points.
	/// </summary>
	public static bool CheckVisibleLine(TacticalActorBase fromActor, Vector3 fromActorPos, TacticalAbilityTarget target, bool checkAllPoints)
	{
		if (target.Actor != null)
		{
			return CheckVisibleLineBetweenActors(fromActor, fromActorPos, target.Actor, checkAllPoints);
		}
		return CheckVisibleLine(fromActor, fromActorPos, target.GetWorkingPosition());
	}

	/// <summary>
	/// Any hit that is neither on the mist layer nor tagged WindowPane blocks the line. Mist and
	/// window hits only shorten reach. For example, with range 20, nearest hit at 5, 2 hits, cost 3
	/// and factor 1.5, the remaining 15 − 9 = 6 gives a reach of 11, so a 12-unit line fails.
	/// </summary>
	private static bool CastVisiblilityLineCheck(float perceptionRange, Vector3 visionPoint, Vector3 dst, float mistPerceptionCost)
	{
		float lineLength = (dst - visionPoint).magnitude;
		if (lineLength > perceptionRange)
		{
			return false;
		}
		_visibilityCast.SetLine(visionPoint, dst);
		_visibilityCast.Cast();
		if (_visibilityCast.Results.Count == 0)
		{
			return true;
		}
		int passThroughHits = 0;
		CastResult? nearestHit = null;
		float maxCostFactor = 1f;
		foreach (CastResult result in _visibilityCast.Results)
		{
			GameObject hitObject = result.Collider.gameObject;
			if (hitObject.layer != UnityLayers.Mist.Index && !hitObject.CompareTag("WindowPane"))
			{
				return false;
			}
			TacticalLevelLights.VisibilityCostFactor visibilityCostFactor = hitObject.GetComponent<TacticalLevelLights.VisibilityCostFactor>();
			if ((bool)visibilityCostFactor)
			{
				// Only the largest cost factor among the hits is kept, and it is never below 1.
				maxCostFactor = Mathf.Max(visibilityCostFactor.Factor, maxCostFactor);
			}
			passThroughHits++;
			// The first result is the nearest one, because the cast was set to order hits by
			// distance.
			if (!nearestHit.HasValue)
			{
				nearestHit = result;
			}
		}
		float distance = nearestHit.Value.Distance;
		float rangeLeft = perceptionRange - distance;
		rangeLeft = (rangeLeft - passThroughHits * mistPerceptionCost * maxCostFactor).ClampLow(0f);
		float reach = distance + rangeLeft;
		if (lineLength > reach)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Multiplies size by (1 − Stealth). For example, size 1.2 and stealth 0.3 give 0.84;
	/// non-TacticalActor actors get size alone.
	/// </summary>
	public static float GetSizeAndStealthVisibilityMultiplier(TacticalActorBase actor)
	{
		float sizeSpottingMultiplier = actor.TacticalPerceptionBase.TacticalPerceptionBaseDef.SizeSpottingMultiplier;
		float stealthMultiplier = ((actor is TacticalActor tacticalActor) ? (1f - tacticalActor.CharacterStats.Stealth) : 1f);
		return sizeSpottingMultiplier * stealthMultiplier;
	}

	public static float GetNightVisionValue(TacticalActorBase actor)
	{
		// The first NightVisionSkillTagDef found wins; without one the value is 0, so illumination
		// alone decides.
		for (int i = 0; i < actor.GameTags.Count; i++)
		{
			if (actor.GameTags[i] is NightVisionSkillTagDef nightVisionSkillTagDef)
			{
				return nightVisionSkillTagDef.NightVisionValue;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Loaded entries are merged into the current dictionary, and entries whose GameObject is
	/// inactive in the hierarchy are dropped.
	/// </summary>
	public void ProcessInstanceData(TacFactionData factionData)
	{
		KnownActors.AddRange(factionData.KnownActors);
		KnownActors.RemoveWhere((KeyValuePair<TacticalActorBase, KnownCounters> pair) => !pair.Key.gameObject.activeInHierarchy);
		_tacticalLevel.FactionKnowledgeChanged(Faction);
	}

	public void RecordInstanceData(TacFactionData factionData)
	{
		// The dictionary copy shares the same KnownCounters objects, so later counter changes also
		// show in factionData. The null-faction check throws only after the copy has been stored.
		factionData.KnownActors = new Dictionary<TacticalActorBase, KnownCounters>(KnownActors);
		foreach (KeyValuePair<TacticalActorBase, KnownCounters> knownActor in KnownActors)
		{
			if (knownActor.Key.TacticalFaction == null)
			{
				throw new ArgumentException($"TacticalFactionVision.OnActorEnteredPlay() for actor \"{Base.UnityUtil.GetFindPath(null, knownActor.Key.transform)} that has null faction. {knownActor.Key.InPlay}\"");
			}
		}
	}

	public void WriteDebugInfo(TextWriter writer, string prefix)
	{
		writer.WriteLine(prefix + "[TacticalFactionVision]");
		writer.WriteLine(prefix + "  KnownActors: " + KnownActors.Count);
		foreach (KeyValuePair<TacticalActorBase, KnownCounters> knownActor in KnownActors)
		{
			// Lists only actors from other factions. "???" covers both a null key and a destroyed
			// Unity object, which the Equals(null) test catches. The three numbers are the Hidden,
			// Located and Revealed counters.
			if (knownActor.Key?.TacticalFaction != Faction)
			{
				writer.WriteLine(prefix + "  - " + ((knownActor.Key != null && !knownActor.Key.Equals(null)) ? knownActor.Key.name : "???") + " " + $"({knownActor.Value[KnownState.Hidden]},{knownActor.Value[KnownState.Located]},{knownActor.Value[KnownState.Revealed]})");
			}
		}
	}
}
