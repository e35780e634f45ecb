using Base.Core;
using Base.Levels;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Tactical.Sequencer
{
	/// <summary>
	/// Component for playing of cinematic/tutorial sequences
	/// in a tactical mission. It runs through all GameObjects and attached
	/// <see cref="ISequenceAction"/> components.
	/// </summary>
	/// <example>
	/// The following sequence will cause playing sound once, and kill single guard in
	/// the mission.
	/// 
	/// <code>
	/// Sequence (GameObject)
	///  Component - SequencePlayer
	///  Child - Event (GameObject)
	///   Component - SoundEvent
	///   Component - PlaySound
	///  Child - Kill (GameObject)
	///   Component - DamageActor
	/// </code>
	/// </example>
	public class SequencePlayer : MonoBehaviour, ILevelStateListener
	{
		/// <summary>
		/// Executes the sequence on start.
		/// </summary>
		public bool PlayOnStart = true;

		/// <summary>
		/// Hides UI during sequence play.
		/// </summary>
		public bool HideUI = true;

		/// <summary>
		/// Time to wait after each sequence action execution.
		/// In seconds.
		/// </summary>
		public float DelayAfterActions = 0.5f;

		/// <summary>
		/// Shared context with all player components.
		/// </summary>
		public SequenceContext Context = new SequenceContext();

		/// <summary>
		/// Reference to the instance of the player object in the scene.
		/// </summary>
		public static SequencePlayer Instance { get; private set; }

		/// <summary>
		/// Returns true if the sequence is being played.
		/// </summary>
		public bool Running { get; private set; }

		private void Awake()
		{
			// The level, map and view are taken from the level containing this object; later
			// members assume they are set.
			Context.Level = GameUtl.LevelOf(this.gameObject).GetComponent<TacticalLevelController>();
			Context.Level.ActorEnteredPlayEvent += OnActorEnteredPlay;
			Context.Map = Context.Level.GetComponent<TacticalMap>();
			Context.View = Context.Level.GetComponent<TacticalView>();
			// Only one player is reachable through Instance; the last to wake overwrites it.
			Instance = this;
		}

		private void OnEnable()
		{
			// Registers each enable so level state changes can start the sequence.
			Context.Level.GetComponent<Level>().AddLevelStateListener(this);
		}

		private void OnDisable()
		{
			// The level may already be destroyed during teardown, so it is checked before
			// unregistering.
			if (Context.Level)
			{
				Context.Level.GetComponent<Level>().RemoveLevelStateListener(this);
			}
		}

		private void OnDestroy()
		{
			if (Context.Level)
			{
				Context.Level.ActorEnteredPlayEvent -= OnActorEnteredPlay;
			}
			Instance = null;
		}

		public int LevelListenerPriority => 900;

		public void OnLevelStateChanged(Level level, Level.State prevstate, Level.State newState)
		{
			// Plays on every transition into Playing while PlayOnStart is set; the Running check
			// rejects overlaps.
			if (newState == Level.State.Playing && PlayOnStart)
			{
				PlaySequence();
			}
		}

		private void OnActorEnteredPlay(TacticalActorBase actorBase)
		{
			var actor = actorBase as TacticalActor;
			if (actor == null)
			{
				return;
			}

			// Actors are grouped by the zone they entered from in order of arrival, which defines
			// ActorIndex; a Source that is not a TacticalDeployZone throws.
			if (!Context.DeployedActors.TryGetValue((TacticalDeployZone)actor.Source, out var actors))
			{
				actors = new List<TacticalActor>();
				Context.DeployedActors.Add((TacticalDeployZone)actor.Source, actors);
			}
			actors.Add(actor);
		}

		/// <summary>
		/// Launches playing of the sequence.
		/// </summary>
		[ContextMenu("Play Sequence")]
		public void PlaySequence()
		{
			if (!Application.isPlaying)
			{
				return;
			}

			// Prevents two runs from sharing the context and toggling the UI out of step.
			if (Running)
			{
				Debug.LogError("Already running!", this);
				return;
			}

			Context.Timing.Start(PlaySequenceRun(this.gameObject));
		}

		private System.Collections.Generic.IEnumerator<NextUpdate> PlaySequenceRun(GameObject go)
		{
			Running = true;
			// The UI toggle is called before and after the run, so both calls must stay paired.
			if (HideUI)
			{
				Context.View.ResetViewState();
				TacticalUIOverlayController.ToggleUI(null);
			}

			yield return Context.Timing.Call(PlaySequenceImpl(go));

			Running = false;
			if (HideUI)
			{
				Context.View.ResetViewState();
				TacticalUIOverlayController.ToggleUI(null);
			}
		}

		/// <summary>
		/// Runs this object's actions in component order, then children depth-first; inactive
		/// objects skip their whole subtree.
		/// </summary>
		private System.Collections.Generic.IEnumerator<NextUpdate> PlaySequenceImpl(GameObject go)
		{
			if (!go.activeSelf)
			{
				yield break;
			}

			var actions = go.GetComponents<ISequenceAction>();
			foreach (var action in actions)
			{
				Debug.Log("Sequence Action: " + go.name + " -> " + action.GetType().Name, go);
				yield return Context.Timing.Call(action.Execute(Context));
			}

			// The pause follows only objects that have actions, so empty grouping objects add no
			// delay.
			if (actions.Length > 0)
			{
				yield return NextUpdate.Seconds(DelayAfterActions);
			}

			foreach (Transform child in go.transform)
			{
				yield return Context.Timing.Call(PlaySequenceImpl(child.gameObject));
			}
		}
	}
}
