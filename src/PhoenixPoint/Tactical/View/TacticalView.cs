/*
 * Runs the tactical battle's presentation layer. It turns level events such as knowledge changes,
 * deaths, faction switches, abilities and turns into actor visibility, lights, overwatch cones and
 * a stack of UI states. InitView builds the shared TacticalViewContext and, if SwitchInitialState
 * is set, the state stack, and it subscribes the turn, game-over and exit events only once the
 * initial view state runs its callback. CleanupView undoes that work. Update drives per-frame
 * work: the pending end-turn prompt, destruction ticks, the cursor shader position, state-stack
 * updates and a deferred squad-panel refresh. Static console commands find the active view through
 * the current level and push states or change view flags.
 */
using Base;
using Base.Audio;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Entities.Statuses;
using Base.Eventus;
using Base.Input;
using Base.Levels;
using Base.UI;
using Base.UI.MessageBox;
using Base.UI.VideoPlayback;
using Base.Utils;
using Base.Utils.GameConsole;
using Base.Utils.Maths;
using Base.View;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Levels.Params;
using PhoenixPoint.Common.Utils;
using PhoenixPoint.Common.View;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Cameras;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.StructuralTargets;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.Destruction;
using PhoenixPoint.Tactical.Levels.FactionObjectives;
using PhoenixPoint.Tactical.Levels.Missions;
using PhoenixPoint.Tactical.Levels.ShadersAndOptimization;
using PhoenixPoint.Tactical.UI;
using PhoenixPoint.Tactical.View.ViewControllers;
using PhoenixPoint.Tactical.View.ViewStates;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace PhoenixPoint.Tactical.View
{
	public class TacticalView : GameView, IDebugInfoWriter
	{
		public TacticalGroundMarkers Markers { get; private set; }

		public MapObstructions Obstructions { get; private set; }

		public TacticalMap Map { get; private set; }

		public TacticalLevelController TacticalLevel { get; private set; }

		/// <summary>
		/// Setting this also calls SetViewerTacticalFaction with the current viewer faction, which
		/// ends in OnFactionKnowledgeChanged, so every actor's shown mode is recomputed right away
		/// for the new fog-of-war setting.
		/// </summary>
		public bool ShowAllActors
		{
			get
			{
				return this._showAllActors;
			}
			set
			{
				this._showAllActors = value;
				this.SetViewerTacticalFaction(this.ViewerFaction);
			}
		}

		public TacticalActor SelectedActor
		{
			get
			{
				return this._selectedActor;
			}
			// Assigning the same actor does nothing. Otherwise the previous actor's view is told
			// it was deselected before the new one is told it was selected, so at most one actor
			// shows the selected look.
			set
			{
				if (this._selectedActor == value)
				{
					return;
				}
				this._selectedActor?.TacticalActorViewBase.OnSelectedInUI(false);
				this._selectedActor = value;
				this._selectedActor?.TacticalActorViewBase.OnSelectedInUI(true);
			}
		}

		public TacticalViewState CurrentState
		{
			get
			{
				// Returns null both when the stack is empty and when the top state is not a
				// TacticalViewState.
				return this._statesStack.IsEmpty ? null : (this._statesStack.CurrentState as TacticalViewState);
			}
		}

		public TacticalFaction ViewerFaction { get; private set; }

		public event TacticalView.ViewerFactionChangedHandler ViewerFactionChangedEvent;

		/// <summary>
		/// Caches sibling components on the same GameObject. OnEnable uses TacticalLevel right
		/// away, so these must be resolved first.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			this.Markers = base.GetComponent<TacticalGroundMarkers>();
			this.Obstructions = base.GetComponent<MapObstructions>();
			this.Map = base.GetComponent<TacticalMap>();
			this.TacticalLevel = base.GetComponent<TacticalLevelController>();
		}

		/// <summary>
		/// These five handlers stay attached only while the component is enabled. The turn,
		/// game-over and exit-play handlers are attached separately in InitView and removed in
		/// CleanupView.
		/// </summary>
		private void OnEnable()
		{
			this.TacticalLevel.FactionKnowledgeChangedEvent += this.OnFactionKnowledgeChanged;
			this.TacticalLevel.ActorEnteredPlayEvent += this.OnActorEnteredPlay;
			this.TacticalLevel.ActorDeathEvent += this.OnActorDeathEvent;
			this.TacticalLevel.ActorFactionChangedEvent += this.OnActorFactionChanged;
			this.TacticalLevel.AbilityExecutedEvent += this.OnAbilityExecuted;
		}

		private void OnDisable()
		{
			this.TacticalLevel.FactionKnowledgeChangedEvent -= this.OnFactionKnowledgeChanged;
			this.TacticalLevel.ActorEnteredPlayEvent -= this.OnActorEnteredPlay;
			this.TacticalLevel.ActorDeathEvent -= this.OnActorDeathEvent;
			this.TacticalLevel.ActorFactionChangedEvent -= this.OnActorFactionChanged;
			this.TacticalLevel.AbilityExecutedEvent -= this.OnAbilityExecuted;
		}

		/// <summary>
		/// Does nothing if the top state is already UIStateInitial. Otherwise the whole stack is
		/// cleared and a fresh UIStateInitial(false) is pushed.
		/// </summary>
		public void ResetViewState()
		{
			if (this._statesStack.CurrentState is UIStateInitial)
			{
				return;
			}
			this._statesStack.SwitchToState(new UIStateInitial(false), StateStackAction.ClearStackAndPush);
		}

		/// <summary>
		/// Only schedules the refresh. The countdown of 1 makes the actual work in
		/// UpdateSquadMembersActionAndWillPointsImpl happen on the second Update after the request,
		/// once the squad module is active.
		/// </summary>
		public void UpdateSquadMembersActionAndWillPoints()
		{
			this._updateSquadMembersWillAndActionPointsRequested = true;
			this._updateSquadMembersWillAndActionPointsIn = 1;
		}

		/// <summary>
		/// Called every frame from Update. While the squad module is inactive the request stays
		/// pending and the countdown is not decremented. Example: after a request the counter is 1;
		/// the first active frame reads 1, stores 0 and returns; the next frame reads 0, refreshes
		/// all portraits and clears the request.
		/// </summary>
		private void UpdateSquadMembersActionAndWillPointsImpl()
		{
			if (!this._updateSquadMembersWillAndActionPointsRequested || !this.TacticalModules.SquadManagementModule.gameObject.activeSelf)
			{
				return;
			}
			// The counter is decremented before it is tested, so it keeps dropping below zero only
			// while a request is pending and the module is active.
			int countdown = this._updateSquadMembersWillAndActionPointsIn;
			this._updateSquadMembersWillAndActionPointsIn = countdown - 1;
			if (countdown > 0)
			{
				return;
			}
			SquadMemberScrollerElement[] squadElements = this.TacticalModules.SquadManagementModule.SquadMemberScroller.PrimaryPortraitsContainer.GetComponentsInChildren<SquadMemberScrollerElement>();
			int i = 0;
			while (i < squadElements.Length)
			{
				SquadMemberScrollerElement squadMemberScrollerElement = squadElements[i];
				TacticalActor actor = squadMemberScrollerElement.Actor;
				// Portraits without an actor are skipped, but the loop still advances to the next
				// element.
				if (!(actor == null))
				{
					using (List<UIActionPoints>.Enumerator enumerator = squadMemberScrollerElement.UIActionPoints.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							UIActionPoints actionPoints = enumerator.Current;
							// Passing -1 as the second argument is applied the same way to every
							// action-point widget of the portrait.
							actionPoints.SetActionPoints(actor, -1f);
						}
					}
					CharacterStats characterStats = actor.CharacterStats;
					StatusStat willPoints = characterStats.WillPoints;
					StatusStat willpower = characterStats.Willpower;
					// The bar is capped at WillPoints.Max. Example: 12 current with a max of 10
					// draws 10 of 10, inside a scale set by Willpower.Max.
					bool willPointsOverMax = willPoints.Value > willPoints.Max;
					using (List<ValueBarElement>.Enumerator enumerator2 = squadMemberScrollerElement.WillPointsBar.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							ValueBarElement valueBarElement = enumerator2.Current;
							// Each bar is hidden first and shown again only when the actor has a
							// positive will-point maximum, so actors without will points end up
							// with no visible bar.
							valueBarElement.gameObject.SetActive(false);
							if (actor.CharacterStats.WillPoints.Max > 0f)
							{
								valueBarElement.gameObject.SetActive(true);
								valueBarElement.MaxValue = willpower.Max;
								valueBarElement.LimitValue = willPoints.Max;
								valueBarElement.CurrentValue = (float)(willPointsOverMax ? willPoints.Max : willPoints.Value);
								valueBarElement.UpdateValue(false);
							}
						}
					}
					i++;
					continue;
				}
				i++;
			}
			this._updateSquadMembersWillAndActionPointsRequested = false;
		}

		/// <summary>
		/// Rebuilds the character-selected state from scratch only when that state is already on
		/// top. In any other state it does nothing.
		/// </summary>
		public void ResetCharacterSelectedState()
		{
			if (this._statesStack.CurrentState is UIStateCharacterSelected)
			{
				this._statesStack.SwitchToState(new UIStateCharacterSelected(false, false), StateStackAction.ClearStackAndPush);
			}
		}

		/// <summary>
		/// The inventory, options, cutscene and system-canvas states are pushed on top, so popping
		/// them returns to the state underneath. ToBlankViewState instead clears the stack.
		/// </summary>
		public void ToInventoryViewState()
		{
			this._statesStack.SwitchToState(new UIStateInventory(), StateStackAction.PushOnTop);
		}

		public void ToOptionsNewViewState()
		{
			this._statesStack.SwitchToState(new UIStateTacticalOptions(), StateStackAction.PushOnTop);
		}

		public void ToBlankViewState()
		{
			this._statesStack.SwitchToState(new UIStateBlank(), StateStackAction.ClearStackAndPush);
		}

		public void ToCutsceneState(VideoPlaybackSourceDef videoDef, Action endOfCutsceneCallback = null)
		{
			this._statesStack.SwitchToState(new UIStateTacticalCutscene(videoDef, endOfCutsceneCallback), StateStackAction.PushOnTop);
		}

		public override void SwitchToSystemUIState()
		{
			this._statesStack.SwitchToState(new UIStateSystemCanvas(), StateStackAction.PushOnTop);
		}

		/// <summary>
		/// Returns true as soon as any objective of the viewer faction reports interest in the
		/// actor. It returns false for a faction with no objectives.
		/// </summary>
		public bool AreViewerObjectivesInterestedInActor(TacticalActorBase actor)
		{
			using (IEnumerator<FactionObjective> enumerator = this.ViewerFaction.Objectives.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.IsInterestedInActor(actor))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The light is created lazily from FirstPersonAimLightPrefab under the special-markers
		/// root. If the prefab has no Light in its children nothing is created and the call
		/// returns, so the check repeats on every call. Later calls reactivate and move the
		/// existing light. Range and spot angle are applied on every successful call.
		/// </summary>
		public void SetFPSLight(Vector3 position, Vector3 dir, float range, float angle)
		{
			if (this._fpsSpotLight == null)
			{
				if (this.FirstPersonAimLightPrefab.GetComponentInChildren<Light>() == null)
				{
					return;
				}
				GameObject lightObject = GameObject.Instantiate<GameObject>(this.FirstPersonAimLightPrefab, position, Quaternion.LookRotation(dir), this.Markers.SpecialMarkersRoot);
				this._fpsSpotLight = lightObject.GetComponentInChildren<Light>();
			}
			else
			{
				this._fpsSpotLight.gameObject.SetActive(true);
				this._fpsSpotLight.transform.SetPositionAndRotation(position, Quaternion.LookRotation(dir));
			}
			this._fpsSpotLight.range = range;
			this._fpsSpotLight.spotAngle = angle;
		}

		/// <summary>
		/// Only deactivates the light object. It is kept so the next SetFPSLight can reuse it.
		/// </summary>
		public void StopFPSLight()
		{
			if (this._fpsSpotLight != null)
			{
				this._fpsSpotLight.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Cones are shown for an actor only when it is revealed to the viewer and its faction
		/// passes the filter. With onlyFriendly the faction must have the Friend flag in its
		/// relation to the viewer faction. The two flags then pick full and short cones
		/// independently.
		/// </summary>
		public void SetOverwatchVisuals(bool onlyFriendly, bool showFullCones, bool showShortCones)
		{
			foreach (TacticalFaction tacticalFaction in this.TacticalLevel.Factions)
			{
				bool factionShown = !onlyFriendly || tacticalFaction.GetRelationTo(this.ViewerFaction).HasFlag(FactionRelation.Friend);
				foreach (TacticalActor tacticalActor in tacticalFaction.TacticalActors)
				{
					bool conesShown = factionShown && tacticalActor.IsRevealedToViewer;
					tacticalActor.TacticalActorView.SetOverwatchVisuals(conesShown && showFullCones, conesShown && showShortCones);
				}
			}
		}

		/// <summary>
		/// The order matters. Lights and cones are first switched off for the old viewer's actors.
		/// Then the property is updated and subscribers get the old and new faction. Then lights
		/// and short cones are turned on for the new viewer's living, non-hidden actors. Finally,
		/// visibility of every actor on the map is recomputed for the new faction.
		/// </summary>
		public void SetViewerTacticalFaction(TacticalFaction playerFaction)
		{
			if (this.ViewerFaction != null)
			{
				foreach (TacticalActorBase tacticalActorBase in this.ViewerFaction.Actors)
				{
					tacticalActorBase.TacticalActorViewBase?.SetLineOfSightLight(false);
					if (tacticalActorBase is TacticalActor)
					{
						((TacticalActor)tacticalActorBase).TacticalActorView.SetOverwatchVisuals(false, false);
					}
				}
			}
			TacticalFaction previousViewerFaction = this.ViewerFaction;
			this.ViewerFaction = playerFaction;
			// The delegate is copied to a local before the null check and call, which is the usual
			// pattern for raising a C# event.
			TacticalView.ViewerFactionChangedHandler viewerFactionChangedEvent = this.ViewerFactionChangedEvent;
			if (viewerFactionChangedEvent != null)
			{
				viewerFactionChangedEvent(previousViewerFaction, playerFaction);
			}
			foreach (TacticalActorBase viewerActor in this.ViewerFaction.Actors)
			{
				if (!viewerActor.IsDead && !(viewerActor.TacticalActorViewBase == null) && !viewerActor.TacticalActorViewBase.ForceHidden)
				{
					// The line-of-sight light follows the character-lights setting, so it is
					// switched off rather than on when that setting is disabled.
					viewerActor.TacticalActorViewBase.SetLineOfSightLight(LightingSettingsCharacters.Instance.ActiveCharacterLights);
					if (viewerActor is TacticalActor)
					{
						((TacticalActor)viewerActor).TacticalActorView.SetOverwatchVisuals(false, true);
					}
				}
			}
			this.OnFactionKnowledgeChanged(playerFaction);
		}

		/// <summary>
		/// Knowledge changes of factions other than the viewer's are ignored. For the viewer, each
		/// map actor with a view gets Revealed when ShowAllActors is set. Otherwise it gets
		/// Revealed if its known counter for Revealed is positive, Located if it is known but not
		/// revealed, and Hidden if the viewer's vision has no entry for it.
		/// </summary>
		private void OnFactionKnowledgeChanged(TacticalFaction faction)
		{
			if (this.ViewerFaction != faction)
			{
				return;
			}
			foreach (TacticalActorBase tacticalActorBase in this.Map.GetActors<TacticalActorBase>(null))
			{
				if (!(tacticalActorBase.TacticalActorViewBase == null))
				{
					if (this.ShowAllActors)
					{
						tacticalActorBase.TacticalActorViewBase.SetShownMode(KnownState.Revealed);
					}
					else
					{
						TacticalFactionVision.KnownCounters knownCounters;
						if (this.ViewerFaction.Vision.KnownActors.TryGetValue(tacticalActorBase, out knownCounters))
						{
							KnownState state = knownCounters.IsPositive(KnownState.Revealed) ? KnownState.Revealed : KnownState.Located;
							tacticalActorBase.TacticalActorViewBase.SetShownMode(state);
						}
						else
						{
							tacticalActorBase.TacticalActorViewBase.SetShownMode(KnownState.Hidden);
						}
					}
				}
			}
		}

		/// <summary>
		/// When character lights are on, only actors of the viewer faction get a line-of-sight
		/// light. The upper highlight is used instead when character lights are off, and only for
		/// living actors. Both calls are skipped for actors without a view.
		/// </summary>
		private void OnActorEnteredPlay(TacticalActorBase actor)
		{
			if (LightingSettingsCharacters.Instance.ActiveCharacterLights)
			{
				actor.TacticalActorViewBase?.SetLineOfSightLight(actor.TacticalFaction == this.ViewerFaction);
			}
			actor.TacticalActorViewBase?.SetUpperHighlightLight(!LightingSettingsCharacters.Instance.ActiveCharacterLights && actor.IsAlive);
		}

		/// <summary>
		/// The view is tested with Unity's implicit bool conversion, so a destroyed view component
		/// is treated as missing.
		/// </summary>
		private void OnActorDeathEvent(DeathReport deathreport)
		{
			if (deathreport.Actor.TacticalActorViewBase)
			{
				deathreport.Actor.TacticalActorViewBase.SetLineOfSightLight(false);
				deathreport.Actor.TacticalActorViewBase.SetUpperHighlightLight(false);
			}
		}

		/// <summary>
		/// A faction change goes through the same light setup as entering play, so the light
		/// assignment follows the actor's new allegiance.
		/// </summary>
		private void OnActorFactionChanged(TacticalActorBase actor, TacticalFaction prevFaction)
		{
			this.OnActorEnteredPlay(actor);
		}

		/// <summary>
		/// Only abilities used during the viewer faction's own turn count, and idle abilities are
		/// ignored. An ability with no owning actor still counts. The prompt is not shown here: the
		/// flag is picked up in Update once the UI is in a character- or ability-selected state.
		/// </summary>
		private void OnAbilityExecuted(TacticalAbility ability, object parameter)
		{
			if (!this.ViewerFaction.IsPlayingTurn || (ability.TacticalActorBase && ability.TacticalActorBase.TacticalFaction != this.ViewerFaction) || ability is IdleAbility)
			{
				return;
			}
			if (this.ViewerFaction.ShouldAutoEndTurn())
			{
				this._promptForAutoEndTurn = true;
			}
		}

		/// <summary>
		/// Shows a modal Yes/No dialog with the localized end-turn question and routes the answer
		/// to OnShouldEndTurnConfirmationResult.
		/// </summary>
		private void ShowAutoEndTurnPrompt()
		{
			GameUtl.GetMessageBox().ShowModal(this.UICommonDef.ShouldEndTurnPrompt.Localize(null), MessageBoxIcon.Question, MessageBoxButtons.YesNo, new MessageBox.MessageBoxCallback(this.OnShouldEndTurnConfirmationResult), null, MessageBox.DialogMode.DialogBox);
		}

		/// <summary>
		/// Yes requests the end of the viewer's turn. No tries to wake and select an actor and
		/// resets the view state only when that succeeds.
		/// </summary>
		private void OnShouldEndTurnConfirmationResult(MessageBoxCallbackResult res)
		{
			if (res.DialogResult == MessageBoxResult.Yes)
			{
				this.ViewerFaction.RequestEndTurn();
				return;
			}
			if (this.ForceAwakeAndSelectSomeActor())
			{
				this.ResetViewState();
			}
		}

		/// <summary>
		/// The selected actor counts as usable if it can be taken out of stand-by or lacks the
		/// "terminal" ability trait. Otherwise the viewer's actors are tried in order, and the
		/// first one that leaves stand-by becomes selected. Returns false when none can be woken.
		/// </summary>
		public bool ForceAwakeAndSelectSomeActor()
		{
			if (this.SelectedActor != null && (this.SelectedActor.TrySetStandBy(false) || !this.SelectedActor.HasAbilityTrait("terminal")))
			{
				return true;
			}
			using (IEnumerator<TacticalActor> enumerator = this.ViewerFaction.TacticalActors.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TacticalActor tacticalActor = enumerator.Current;
					if (tacticalActor.TrySetStandBy(false))
					{
						this.SelectedActor = tacticalActor;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// If the first and last segments are not parallel (non-zero cross product), the first
		/// segment longer than twice the bevel is split. Its start point becomes the segment
		/// midpoint and is duplicated in place, and the list is then rotated with RotateRight by
		/// that index plus one. Otherwise the rotation is by zero. The passed list is modified by
		/// this insert, so it must be resizable; arrays used as IList throw NotSupportedException
		/// on Insert.
		/// </summary>
		private static List<Vector3> GetLoopedPath(IList<Vector3> path, float bevel)
		{
			int rotateBy = 0;
			Vector3 firstSegment = path[1] - path.First<Vector3>();
			Vector3 lastSegment = path.Last<Vector3>() - path[path.Count - 2];
			if (Vector3.Cross(firstSegment, lastSegment) != Vector3.zero)
			{
				for (int j = 0; j < path.Count - 1; j++)
				{
					Vector3 segment = path[j + 1] - path[j];
					if (segment.magnitude > bevel * 2f)
					{
						path[j] += segment * 0.5f;
						path.Insert(j, path[j]);
						rotateBy = j + 1;
						break;
					}
				}
			}
			return path.RotateRight(rotateBy).ToList<Vector3>();
		}

		/// <summary>
		/// Paths with fewer than two points are ignored. Each interior corner is replaced by two
		/// points, placed bevel units back toward the previous point and forward toward the next.
		/// That gives (Count - 1) * 2 points. Example: (0,0,0), (1,0,0), (1,0,1) with bevel 0.1
		/// gives (0,0,0), (0.9,0,0), (1,0,0.1), (1,0,1).
		/// </summary>
		public static void CreatePathLine(LineTesselator lineObj, IList<Vector3> path, Color? color = null, float bevel = 0.1f, bool forceUnloop = false)
		{
			if (path.Count < 2)
			{
				return;
			}
			if (lineObj.Looped && !forceUnloop)
			{
				path = TacticalView.GetLoopedPath(path, bevel);
			}
			Vector3[] points = new Vector3[(path.Count - 1) * 2];
			points[0] = path[0];
			points[points.Length - 1] = path[path.Count - 1];
			for (int i = 1; i < path.Count - 1; i++)
			{
				Vector3 corner = path[i];
				Vector3 toPrevious = (path[i - 1] - corner).normalized;
				Vector3 toNext = (path[i + 1] - corner).normalized;
				points[i * 2 - 1] = corner + toPrevious * bevel;
				points[i * 2] = corner + toNext * bevel;
			}
			GameObject lineGameObject = lineObj.gameObject;
			if (color != null)
			{
				// Accessing .material gives the renderer its own material instance, so the tint
				// affects only this line.
				lineGameObject.GetComponent<MeshRenderer>().material.SetColor(TacticalView.TintColorShaderPropId, color.Value);
			}
			lineObj.Tesselate(points, forceUnloop);
			lineGameObject.SetActive(true);
		}

		/// <summary>
		/// Casts from the camera through the cursor against character, camera-collider and blocking
		/// layers, skips colliders hidden by map obstructions, and returns the nearest hit whose
		/// transform resolves to a TActor. Returns null when none does.
		/// </summary>
		public TActor SelectActorAtCursor<TActor>() where TActor : TacticalActorBase
		{
			this._physicsCastCache.LayerMask = (UnityLayers.Characters | UnityLayers.CameraCollider | UnityLayers.BlockingAll);
			this._physicsCastCache.Ray = CameraDirector.Camera.ScreenPointToRay(this.CursorScreenPos);
			this._physicsCastCache.SingleResult = false;
			this._physicsCastCache.SetOrderByDistance();
			// The shared cast cache is fully reconfigured before every cast because SelectAtCursor
			// also uses it with a different ray and filter.
			this._physicsCastCache.FilterPredicate = ((CastResult hit) => !MapObstructions.IsHidden(hit.Collider));
			this._physicsCastCache.CastAndReset();
			using (List<CastResult>.Enumerator enumerator = this._physicsCastCache.Results.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TActor actorFromTransform = enumerator.Current.Collider.gameObject.transform.GetActorFromTransform<TActor>();
					if (actorFromTransform != null)
					{
						return actorFromTransform;
					}
				}
			}
			return default(TActor);
		}

		/// <summary>
		/// Starts from NaN hit point, normal and grid position, so callers can tell "nothing
		/// picked". The nearest non-hidden hit is used if it belongs to a living actor whose
		/// structural colliders are all visible. That actor, the item in any hit item slot, and the
		/// grid cell under its mid-height are returned. If no actor is found, the first hit on a
		/// floor layer that is not also a wall or object layer supplies the snapped grid position
		/// and any actor standing there.
		/// </summary>
		public SelectionInfo SelectAtCursor()
		{
			SelectionInfo selectionInfo = new SelectionInfo
			{
				RawHit = new RaycastHit
				{
					point = Utl.Vector3NaN,
					normal = Utl.Vector3NaN
				},
				ActionGridPos = Utl.Vector3NaN,
				Actor = null,
				Ray = CameraDirector.GetPickingRay()
			};
			this._physicsCastCache.LayerMask = (UnityLayers.Characters | UnityLayers.CameraCollider | UnityLayers.BlockingAll);
			this._physicsCastCache.Ray = selectionInfo.Ray;
			this._physicsCastCache.SingleResult = false;
			this._physicsCastCache.SetOrderByDistance();
			// Jet-jump blocker colliders are skipped, on top of the obstruction filter used by
			// SelectActorAtCursor.
			this._physicsCastCache.FilterPredicate = ((CastResult hit) => !hit.Collider.CompareTag("JetJumpBlockerCollider") && !MapObstructions.IsHidden(hit.Collider));
			this._physicsCastCache.CastAndReset();
			TacticalItem weapon = null;
			TacticalActorBase tacticalActorBase = null;
			if (this._physicsCastCache.Results.Count > 0)
			{
				CastResult castResult = this._physicsCastCache.Results[0];
				TacticalActorBase actorFromTransform = castResult.Collider.gameObject.transform.GetActorFromTransform<TacticalActorBase>();
				if (actorFromTransform && !actorFromTransform.IsDead)
				{
					StructuralTarget structuralTarget = actorFromTransform as StructuralTarget;
					bool hiddenStructure = false;
					// A structural target counts as hidden if even one of its colliders is hidden,
					// and is then not selected.
					if (structuralTarget)
					{
						foreach (Collider collider in structuralTarget.GetColliders())
						{
							if (MapObstructions.IsHidden(collider))
							{
								hiddenStructure = true;
								break;
							}
						}
					}
					if (!hiddenStructure)
					{
						tacticalActorBase = actorFromTransform;
						ItemSlot itemSlot = castResult.Collider.gameObject.GetComponentInParent<IDamageable>().GetDamageReceiverForHit(castResult.Point, selectionInfo.Ray.direction) as ItemSlot;
						if (itemSlot != null)
						{
							// The slot's strong item is preferred, then the first weak item. Item
							// stays null when neither exists.
							weapon = (itemSlot.StrongItem ?? itemSlot.WeakItems.FirstOrDefault<TacticalItem>());
						}
					}
				}
				if (tacticalActorBase)
				{
					selectionInfo.Actor = tacticalActorBase;
					selectionInfo.Item = weapon;
					float height = selectionInfo.Actor.TacticalPerceptionBase.Height;
					// The floor cast starts halfway up the actor's perception height so it finds
					// the floor the actor stands on, not one above its head.
					CastResult floorHit = this.Map.CastFirstFloorAt(selectionInfo.Actor.Pos + Vector3.up * height / 2f, UnityLayers.FloorAllMask, null);
					if (floorHit.IsValid)
					{
						selectionInfo.ActionGridPos = TacticalMap.SnapXZToGrid(floorHit.Point);
					}
				}
				selectionInfo.RawHit = castResult.Hit;
				if (selectionInfo.Actor == null)
				{
					using (List<CastResult>.Enumerator enumerator2 = this._physicsCastCache.Results.GetEnumerator())
					{
						while (enumerator2.MoveNext())
						{
							RaycastHit hit = enumerator2.Current.Hit;
							// The hit's layer is turned into a bit so it can be tested against the
							// layer masks. Example: layer 9 gives bit 512.
							int layerBit = 1 << hit.transform.gameObject.layer;
							if ((layerBit & UnityLayers.FloorAllMask) != 0 && (layerBit & (UnityLayers.WallsAllMask | UnityLayers.Objects.Mask)) == 0)
							{
								selectionInfo.ActionGridPos = this.Map.SnapXYZ(hit.point, UnityLayers.FloorAllMask, 0.5f);
								// The 1.2 radius lets a floor click near an actor still select
								// that actor.
								selectionInfo.Actor = this.Map.GetTacActorAt(selectionInfo.ActionGridPos, 1.2f);
								break;
							}
						}
					}
				}
			}
			return selectionInfo;
		}

		/// <summary>
		/// Filters the actors of the faction whose turn it currently is, which may differ from the
		/// viewer faction. They must be active, not on stand-by, and able to act. The query is lazy
		/// and runs each time it is enumerated.
		/// </summary>
		public IEnumerable<TacticalActor> GetSelectableActors()
		{
			TacticalFaction currentFaction = this._context.LevelController.CurrentFaction;
			return from a in this.Map.GetTacActors<TacticalActor>(currentFaction)
			where a.IsActive && !a.IsOnStandBy && a.CanAct()
			select a;
		}

		public bool IsCursorOverGUI()
		{
			return EventSystem.current.IsPointerOverGameObject();
		}

		/// <summary>
		/// Picks the nearest valid move on the same floor band as currPos. Example with height 2.4
		/// and tolerance 0.1: y = 2.5 gives floor(2.6 / 2.4) = 1, band bottom 2.3 and top 4.6. With
		/// no valid moves, currPos is returned unchanged. If moves exist but none is in the band,
		/// the result keeps currPos's y and z with x set to NaN.
		/// </summary>
		public static Vector3 SnapToGrid(Vector3 currPos, List<MoveAbilityTargetData> validMoves)
		{
			Vector3 result = currPos;
			if (validMoves == null || validMoves.Count == 0)
			{
				return result;
			}
			float floorHeight = TacticalView.FloorHeight;
			float bandBottom = Mathf.Floor((currPos.y + TacticalView.FloorHeightTolerance) / floorHeight) * floorHeight - TacticalView.FloorHeightTolerance;
			float bandTop = bandBottom + floorHeight - TacticalView.FloorHeightTolerance;
			result.x = float.NaN;
			float closestSqrDistance = float.PositiveInfinity;
			foreach (MoveAbilityTargetData moveAbilityTargetData in validMoves)
			{
				if (moveAbilityTargetData.Position.y >= bandBottom && moveAbilityTargetData.Position.y <= bandTop)
				{
					Vector3 offset = moveAbilityTargetData.Position - currPos;
					if (offset.sqrMagnitude < closestSqrDistance)
					{
						closestSqrDistance = offset.sqrMagnitude;
						result = moveAbilityTargetData.Position;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The unlock time is only ever pushed later, so overlapping waits keep the longest one.
		/// The view state is reset unless the waiting state is already on top.
		/// </summary>
		public void WaitForAbilities(TimeUnit howLong)
		{
			float unlockTime = this._context.LevelController.Timing.Now + howLong;
			if (unlockTime > this._viewUnlockTime)
			{
				this._viewUnlockTime = unlockTime;
			}
			if (!(this._statesStack.CurrentState is UIStateWaiting))
			{
				this.ResetViewState();
			}
		}

		/// <summary>
		/// Also returns true when the view has no context, so callers keep waiting before InitView
		/// and after CleanupView.
		/// </summary>
		public bool IsWaitingForActiveAbilitiesAndMapUpdate()
		{
			return this._context == null || this._context.LevelController.Timing.Now < this._viewUnlockTime || this.Map.IsMapUpdateInProgress || this.Map.GetActors<TacticalActor>(null).Any((TacticalActor ac) => ac.ShouldViewWaitForMe());
		}

		/// <summary>
		/// Root canvases containing a UI module are searched once and cached until CleanupView.
		/// Canvases destroyed since then compare equal to null in Unity and are skipped.
		/// </summary>
		public void BindFields(TacticalViewState viewState)
		{
			if (this._topLevelCanvasesCache == null)
			{
				Canvas[] canvases = UnityEngine.Object.FindObjectsOfType<Canvas>();
				this._topLevelCanvasesCache = new List<Canvas>();
				foreach (Canvas canvas in canvases)
				{
					if (canvas.isRootCanvas && canvas.GetComponentInChildren<UIModuleBehavior>() != null)
					{
						this._topLevelCanvasesCache.Add(canvas);
					}
				}
			}
			foreach (Canvas cachedCanvas in this._topLevelCanvasesCache)
			{
				if (cachedCanvas != null)
				{
					Binder.BindFields(viewState, cachedCanvas.gameObject);
				}
			}
		}

		/// <summary>
		/// Coroutine that does nothing unless the level definition enables focusing the camera on
		/// spotted actors. For each actor it hints an unmanaged reveal shot and then waits frame by
		/// frame until the camera director is no longer busy, so reveals play one after another.
		/// </summary>
		public IEnumerator<NextUpdate> ShowUncoveredActors(IList<TacticalActorBase> actors)
		{
			if (!this._context.LevelController.TacticalLevelControllerDef.FocusCameraToSpottedActors)
			{
				yield break;
			}
			foreach (TacticalActorBase tacticalActorBase in actors)
			{
				this.CameraDirector.Hint(CameraDirectorHint.ActorReveal, new TacCamDirectorParams
				{
					ActorBase = tacticalActorBase,
					Unmanaged = true
				});
				while (this.CameraDirector.Busy)
				{
					yield return NextUpdate.NextFrame;
				}
			}
			yield break;
		}

		private void Update()
		{
			if (this._context == null)
			{
				return;
			}
			// The end-turn prompt waits for one of these two states, so it never interrupts other
			// states such as waiting or cutscenes. It is raised at most once per flag.
			if (this._promptForAutoEndTurn && (this._statesStack.CurrentState is UIStateCharacterSelected || this._statesStack.CurrentState is UIStateAbilitySelected))
			{
				this.ShowAutoEndTurnPrompt();
				this._promptForAutoEndTurn = false;
			}
			int maxSimulations = 0;
			float timeSinceLastExplosion = 0f;
			float smoothTime;
			float maxSmoothTime;
			int maxRefresh;
			// At quality level 5 debris simulation gets a larger refresh budget (16) and longer
			// smoothing times than at any other level.
			if (QualitySettings.GetQualityLevel() == 5)
			{
				maxRefresh = 16;
				smoothTime = 1f;
				maxSmoothTime = 6f;
			}
			else
			{
				maxRefresh = 8;
				smoothTime = 0.7f;
				maxSmoothTime = 3f;
			}
			SupportStruct.Tick();
			// The simulation count and time since the last explosion returned here are passed on
			// to the obstruction tick below.
			DebrisChunks.Tick(out maxSimulations, out timeSinceLastExplosion, maxRefresh, smoothTime, maxSmoothTime);
			// Runs a full cursor selection every frame only to give shaders the grid position
			// under the cursor. It is NaN when nothing is picked.
			Shader.SetGlobalVector(TacShadersInfo.TacticalCursorPosition, this.SelectAtCursor().ActionGridPos);
			// The stack stays null when SwitchInitialState is false, and in that case the state
			// update and obstruction tick are skipped.
			if (this._statesStack != null)
			{
				this._statesStack.Update();
				this.Obstructions.Tick(maxSimulations, timeSinceLastExplosion, this._context.Map.GetActors<TacticalActorBase>(null), this._context.LevelController.CurrentFaction, this._statesStack.CurrentState);
			}
			this.UpdateSquadMembersActionAndWillPointsImpl();
		}

		/// <summary>
		/// The context must exist before the state stack, since every state receives it. The camera
		/// gets its starting camera, map bounds and floor height first. The UI module instances and
		/// obstructions are set up before any state runs.
		/// </summary>
		protected override void InitView()
		{
			base.InitView();
			TacticalLevelController level = base.GetComponent<TacticalLevelController>();
			this._context = new TacticalViewContext
			{
				Input = GameUtl.Game().GetComponent<InputController>(),
				Eventus = GameUtl.Game().GetComponent<EventusManager>(),
				Map = this.Map,
				View = this,
				CameraDirector = this.CameraDirector,
				LevelController = level
			};
			this.CameraDirector.Hint(CameraHint.SwitchCamera, this.InitialCamera);
			this.CameraDirector.Hint(CameraHint.Bounds, this.Map.Bounds);
			this.CameraDirector.Hint(CameraHint.FloorHeight, TacticalView.FloorHeight);
			GameObject tacticalModulesInstance = this.MainUILayerDef.TacticalModulesUsed.GetIngameInstance(false);
			this.TacticalModules = tacticalModulesInstance.GetComponent<TacticalModulesData>();
			GameObject commonModulesInstance = this.MainUILayerDef.CommonModulesUsed.GetIngameInstance(false);
			this.CommonModules = commonModulesInstance.GetComponent<CommonModulesData>();
			this.Obstructions.Init();
			SupportStruct.Reset();
			TacticalView.UpdateErrorReporting();
			if (this.SwitchInitialState)
			{
				this._statesStack = new StateStack<TacticalViewContext>(this._context);
				// The turn, game-over and exit-play handlers are attached only when the initial
				// view state invokes this callback. The first OnNewTurn call is made by hand for
				// the faction already on turn.
				this._statesStack.SwitchToState(new UIStateInitView(delegate()
				{
					level.GameOverEvent += this.OnGameOver;
					level.NewTurnEvent += this.OnNewTurn;
					level.ActorExitedPlayEvent += this.OnActorExitedPlay;
					GameUtl.GameComponent<AudioManager>().Reinit();
					this.OnNewTurn(null, level.CurrentFaction);
				}), StateStackAction.ClearStackAndPush);
			}
		}

		/// <summary>
		/// Clears the states first, then detaches the level handlers attached in InitView, cleans
		/// trackers, the canvas cache, markers and obstructions. Finally it drops the context,
		/// which makes Update return early.
		/// </summary>
		protected override void CleanupView()
		{
			this._statesStack.Clear();
			this._context.LevelController.ActorExitedPlayEvent -= this.OnActorExitedPlay;
			this._context.LevelController.GameOverEvent -= this.OnGameOver;
			this._context.LevelController.NewTurnEvent -= this.OnNewTurn;
			this._context.LevelController.GetComponent<UIObjectTrackersController>().Cleanup();
			this._topLevelCanvasesCache = null;
			this.Markers.Cleanup();
			this.Obstructions.Done();
			this._context = null;
			base.CleanupView();
		}

		/// <summary>
		/// Does nothing when saving is disabled. Otherwise it pushes a save state that runs the
		/// quick-save coroutine.
		/// </summary>
		public void QuickSaveGame()
		{
			if (!GameUtl.GameComponent<PhoenixGame>().SaveManager.IsSaveLoadEnabled)
			{
				return;
			}
			this._statesStack.SwitchToState(new UIStateSaveLoad(true, this.SaveGameCrt()), StateStackAction.PushOnTop);
		}

		/// <summary>
		/// Runs the save manager's quick save through the game's timing system and finishes when
		/// that call completes.
		/// </summary>
		private IEnumerator<NextUpdate> SaveGameCrt()
		{
			PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
			yield return game.Timing.Call(game.SaveManager.QuickSave(), null);
			yield break;
		}

		public void QuickLoadGame()
		{
			if (GameUtl.GameComponent<PhoenixGame>().SaveManager.CanQuickLoad())
			{
				this._statesStack.SwitchToState(new UIStateSaveLoad(false, this.LoadGameCrt()), StateStackAction.PushOnTop);
			}
		}

		private IEnumerator<NextUpdate> LoadGameCrt()
		{
			PhoenixGame game = GameUtl.GameComponent<PhoenixGame>();
			yield return game.Timing.Call(game.SaveManager.QuickLoad(false), null);
			yield break;
		}

		/// <summary>
		/// The viewer counts as winner only when its own state is Won. Defeat, another faction
		/// winning or any other outcome count as a loss. A configured exit cutscene for that
		/// outcome is played and then finishes the level and returns to the lobby; without one the
		/// battle summary state is returned.
		/// </summary>
		public TacticalViewState GetLevelFinishedViewState()
		{
			TacticalViewState tacticalViewState = null;
			Action endOfCutsceneCallback = delegate()
			{
				GameUtl.GameComponent<PhoenixGame>().GetComponent<PhoenixGame>().FinishLevelAndGoToLobby(MenuEnterReason.None);
			};
			TacticalFaction viewerFaction = this._context.View.ViewerFaction;
			IEnumerable<TacticalFaction> otherFactions = from x in this._context.LevelController.Factions
			where x != viewerFaction
			select x;
			bool viewerWon = false;
			if (viewerFaction.State == TacFactionState.Won)
			{
				viewerWon = true;
			}
			else if (viewerFaction.State == TacFactionState.Defeated)
			{
				viewerWon = false;
			}
			else if (otherFactions.Any((TacticalFaction x) => x.State == TacFactionState.Won))
			{
				viewerWon = false;
			}
			if (viewerWon && this._context.LevelController.TacticalGameParams.ExitMissionWinCutscene != null)
			{
				tacticalViewState = new UIStateTacticalCutscene(this._context.LevelController.TacticalGameParams.ExitMissionWinCutscene, endOfCutsceneCallback);
			}
			if (!viewerWon && this._context.LevelController.TacticalGameParams.ExitMissionLoseCutscene != null)
			{
				tacticalViewState = new UIStateTacticalCutscene(this._context.LevelController.TacticalGameParams.ExitMissionLoseCutscene, endOfCutsceneCallback);
			}
			if (tacticalViewState != null)
			{
				return tacticalViewState;
			}
			return new UIStateBattleSummary();
		}

		/// <summary>
		/// A state that handles game over itself keeps control. Otherwise the stack is replaced by
		/// the level-finished state.
		/// </summary>
		private void OnGameOver(TacticalLevelController level)
		{
			if (this.CurrentState.HandlesGameOver)
			{
				return;
			}
			this._statesStack.SwitchToState(this.GetLevelFinishedViewState(), StateStackAction.ClearStackAndPush);
		}

		/// <summary>
		/// Every turn change clears the selection and any pending end-turn prompt, and restarts the
		/// UI from a fresh initial state. It also resets the scroll camera's minimum distance to
		/// its initial value and blocks camera input during AI-controlled turns. First throws if no
		/// PlanarScrollCamera behaviour is registered.
		/// </summary>
		private void OnNewTurn(TacticalFaction prevFaction, TacticalFaction nextFaction)
		{
			this.SelectedActor = null;
			this._promptForAutoEndTurn = false;
			this._statesStack.SwitchToState(new UIStateInitial(true), StateStackAction.ClearStackAndPush);
			PlanarScrollCamera planarScrollCamera = CameraManager.CameraBehaviors.OfType<PlanarScrollCamera>().First<PlanarScrollCamera>();
			planarScrollCamera.ClampCameraDistance(planarScrollCamera.InitialDistanceToTarget, float.PositiveInfinity);
			planarScrollCamera.InputDisabled = nextFaction.IsControlledByAI;
		}

		/// <summary>
		/// Only the selected actor matters here. Its selection is cleared while the level is
		/// playing, and the view is reset unless the game is over, the level has stopped, or the UI
		/// is already waiting.
		/// </summary>
		private void OnActorExitedPlay(TacticalActorBase actor)
		{
			if (this.SelectedActor != actor)
			{
				return;
			}
			if (this._context.LevelController.Level.IsPlaying)
			{
				this.SelectedActor = null;
			}
			if (this._context == null || this._context.LevelController.IsGameOver || !this._context.LevelController.Level.IsPlaying || this._statesStack.CurrentState is UIStateWaiting)
			{
				return;
			}
			this.ResetViewState();
		}

		[ConsoleCommand(Command = "reset_tactical_view", Description = "reset UI state to character selected")]
		public static void ResetTacticalViewCmd(IConsole console)
		{
			TacticalView tacticalView = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
			if (tacticalView != null)
			{
				tacticalView._statesStack.SwitchToState(new UIStateCharacterSelected(false, true), StateStackAction.ClearStackAndPush);
			}
		}

		[ConsoleCommand(Command = "enter_battle_summary_state", Description = "enters UIStateBattleSummary")]
		public static void EnterBattleSummaryState(IConsole console)
		{
			TacticalView tacticalView = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
			if (tacticalView != null)
			{
				tacticalView._statesStack.SwitchToState(new UIStateBattleSummary(), StateStackAction.ClearStackAndPush);
			}
		}

		[ConsoleCommand(Command = "silence_cameras", Description = "(silence) - silence action cameras.")]
		public static void SilenceCameras(IConsole console, bool silence)
		{
			TacticalView tacticalView = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
			if (tacticalView != null)
			{
				tacticalView.CameraDirector.Silenced = silence;
			}
		}

		[ConsoleCommand(Command = "fow", Description = "(enable) - fog of war.")]
		public static void SetFogOfWar(IConsole console, bool enabled)
		{
			GameUtl.CurrentLevel().GetComponent<TacticalView>().ShowAllActors = !enabled;
		}

		[ConsoleCommand(Command = "locate_all", Description = "sets located status to all.")]
		public static void LocateAll(IConsole console)
		{
			TacticalView view = GameUtl.CurrentLevel().GetComponent<TacticalView>();
			using (IEnumerator<TacticalActorBase> enumerator = (from a in view.Map.GetActors<TacticalActorBase>(null)
			where a.TacticalPerceptionBase
			select a).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TacticalActorBase actorBase = enumerator.Current;
					view.ViewerFaction.Vision.IncrementKnownCounter(actorBase, KnownState.Located, 2, false);
				}
			}
		}

		[ConsoleCommand(Command = "knowledge", Description = "(faction) - displays given faction knowledge (revealed, located).")]
		public static void DisplayKnowledge(IConsole console, params string[] args)
		{
			string name = (args.Length >= 1) ? args[0] : null;
			TacticalFaction factionByCommandName = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>().GetFactionByCommandName(name);
			console.WriteLine("Faction Knowledge for " + factionByCommandName.TacticalFactionDef.GetName() + " (Hidden, Located, Revealed):", Array.Empty<object>());
			foreach (KeyValuePair<TacticalActorBase, TacticalFactionVision.KnownCounters> knownEntry in factionByCommandName.Vision.KnownActors)
			{
				if (knownEntry.Key.TacticalFaction != factionByCommandName)
				{
					console.WriteLine(string.Format("  - {0} ({1},{2},{3})", new object[]
					{
						knownEntry.Key.name,
						knownEntry.Value[KnownState.Hidden],
						knownEntry.Value[KnownState.Located],
						knownEntry.Value[KnownState.Revealed]
					}), Array.Empty<object>());
				}
			}
		}

		/// <summary>
		/// Uses a raycast through the mouse against every layer, trigger colliders included, and
		/// returns the hit collider names in quotes, nearest first, joined by commas. Returns an
		/// empty string without a main camera or when nothing is hit.
		/// </summary>
		public string PrintColliderNamesUnderCursor()
		{
			if (Camera.main == null)
			{
				return string.Empty;
			}
			RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity, -1, QueryTriggerInteraction.Collide);
			if (hits.Length == 0)
			{
				return string.Empty;
			}
			Array.Sort<RaycastHit>(hits, (RaycastHit h1, RaycastHit h2) => h1.distance.CompareTo(h2.distance));
			return string.Join(",", from h in hits
			select "\"" + h.collider.name + "\"");
		}

		/// <summary>
		/// Writes the current state, cursor data when a main camera exists, and the selected
		/// actor's own debug info nested one level deeper.
		/// </summary>
		public void WriteDebugInfo(TextWriter writer, string prefix)
		{
			writer.WriteLine(prefix + "[TacticalView]");
			writer.WriteLine(string.Concat(new object[]
			{
				prefix,
				"  Current state: ",
				this._statesStack?.CurrentState
			}));
			if (Camera.main)
			{
				writer.WriteLine(string.Concat(new object[]
				{
					prefix,
					"  Cursor Position: ",
					Input.mousePosition
				}));
				writer.WriteLine(prefix + "  Cursor Colliders: " + this.PrintColliderNamesUnderCursor());
			}
			if (this.SelectedActor == null)
			{
				writer.WriteLine(prefix + "  Selected actor: none");
				return;
			}
			writer.WriteLine(prefix + "  Selected actor:");
			this.SelectedActor.WriteDebugInfo(writer, prefix + "    ");
		}

		/// <summary>
		/// Uses the first error-message display found under any canvas; First throws if there is
		/// none. The banner is enabled by the console variable or by the deployment error-report
		/// option being 1. It shows the warning only when the mission has recorded problems, and
		/// otherwise clears it.
		/// </summary>
		private static void UpdateErrorReporting()
		{
			UIModuleErrorMessageDisplay uimoduleErrorMessageDisplay = (from canvas in UnityEngine.Object.FindObjectsOfType<Canvas>()
			select canvas.GetComponentInChildren<UIModuleErrorMessageDisplay>(true)).First((UIModuleErrorMessageDisplay comp) => comp != null);
			NamedValueStore options = GameUtl.GameComponent<OptionsComponent>().Options;
			bool reportProblems = TacticalView.ReportDeploymentProblems || options.Get<int>("ReportErrorsDeployment", 0) == 1;
			uimoduleErrorMessageDisplay.SetEnabled(reportProblems);
			if (reportProblems && TacMission.Problems.Count > 0)
			{
				uimoduleErrorMessageDisplay.SetMessage("THERE ARE DEPLOYMENT PROBLEMS IN THIS MAP! DO NOT TRY TO PLAY IT! CHECK YOUR CONSOLE FOR ERRORS AND REPORT THEM IN #ZCOM-ENVIRONMENT!");
				return;
			}
			uimoduleErrorMessageDisplay.SetMessage("");
		}

		/// <summary>
		/// Returns the currently selected actor, but only while some actor is under the cursor.
		/// Returns null when there is no view or no actor there.
		/// </summary>
		public static TacticalActor TryGetActorInSelection()
		{
			TacticalView tacticalView = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
			if (tacticalView == null)
			{
				return null;
			}
			SelectionInfo selectionInfo = tacticalView.SelectAtCursor();
			if (selectionInfo.Actor == null)
			{
				return null;
			}
			return tacticalView.SelectedActor;
		}

		[ConsoleCommand(Command = "play_tactical_cutscene", Description = "Plays cutscene in the tactical game.")]
		public static void PlayCutscene(IConsole console, string videoNameDef)
		{
			List<VideoPlaybackSourceDef> videoDefs = GameUtl.GameComponent<DefRepository>().GetAllDefs<VideoPlaybackSourceDef>().ToList<VideoPlaybackSourceDef>();
			if (videoDefs.Count == 0)
			{
				console.WriteLine("No video playback defs found.", Array.Empty<object>());
				return;
			}
			VideoPlaybackSourceDef videoPlaybackSourceDef = videoDefs.FirstOrDefault((VideoPlaybackSourceDef p) => p.name.ToLower().StartsWith(videoNameDef));
			if (videoPlaybackSourceDef == null)
			{
				console.WriteLine("Video def not found: " + videoNameDef, Array.Empty<object>());
				return;
			}
			TacticalView tacticalView = GameUtl.CurrentLevel()?.GetComponent<TacticalLevelController>()?.View;
			if (tacticalView != null)
			{
				tacticalView.ToCutsceneState(videoPlaybackSourceDef, null);
			}
		}

		/// <summary>
		/// Vertical spacing between floors, used by SnapToGrid's floor bands and passed to the
		/// camera director in InitView.
		/// </summary>
		public const float FloorHeight = 2.4f;

		/// <summary>
		/// Shifts SnapToGrid's floor bands down and trims their top so points near a floor boundary
		/// fall into the expected band.
		/// </summary>
		public const float FloorHeightTolerance = 0.1f;

		public UICommonDef UICommonDef;

		public bool SwitchInitialState = true;

		public float GroundMarkerVerticalOffset = 0.1f;

		public int DamageSimulationsLimit;

		public int ProjectileSimulationsPerFrame;

		public int MillisecondsForSimulationsPerFrame;

		[TooltipAttribute("How many times a tile is divided for simulation snapping to grid (ex. 2 will divide it into 4 subtiles, 3 = 9, 4 = 16 etc.)")]
		public int TileDivisionFactorForSimulation = 2;

		public GameObject LocatedBeaconPrefab;

		public GameObject FirstPersonAimLightPrefab;

		/// <summary>
		/// Shared by SelectActorAtCursor and SelectAtCursor, each of which sets every cast
		/// parameter before casting.
		/// </summary>
		private readonly PhysicsCast _physicsCastCache = new PhysicsCast();

		private bool _showAllActors;

		private TacticalActor _selectedActor;

		private TacticalViewContext _context;

		private StateStack<TacticalViewContext> _statesStack;

		private IList<Canvas> _topLevelCanvasesCache;

		/// <summary>
		/// Game time before which IsWaitingForActiveAbilitiesAndMapUpdate keeps returning true.
		/// WaitForAbilities only moves it later.
		/// </summary>
		private TimeUnit _viewUnlockTime;

		/// <summary>
		/// Set by OnAbilityExecuted, cleared by OnNewTurn, and consumed in Update when the prompt
		/// is shown.
		/// </summary>
		private bool _promptForAutoEndTurn;

		private Light _fpsSpotLight;

		private bool _updateSquadMembersWillAndActionPointsRequested;

		/// <summary>
		/// Countdown in Update calls before the squad refresh runs. It is meaningful only while the
		/// requested flag is set.
		/// </summary>
		private int _updateSquadMembersWillAndActionPointsIn = -1;

		/// <summary>
		/// The shader property ID is looked up once and reused by CreatePathLine for every tint.
		/// </summary>
		private static readonly int TintColorShaderPropId = Shader.PropertyToID("_TintColor");

		[ConsoleVariable(Alias = "report_deployment_problems", Description = "Turns on/off the annoying flashing deployment problems banner when the game is started")]
		public static bool ReportDeploymentProblems = false;

		[HideInInspector]
		public TacticalModulesData TacticalModules;

		[HideInInspector]
		public CommonModulesData CommonModules;

		/// <summary>
		/// Receives the previous viewer faction, which is null on the first assignment, and the new
		/// one.
		/// </summary>
		public delegate void ViewerFactionChangedHandler(TacticalFaction from, TacticalFaction to);
	}
}
