/*
 * Runs the pre-mission squad selection screen. The constructor gathers the mission's deployment
 * sources. EnterState builds the roster list and the 3D actor cycle over the same characters and
 * enrolls the mission's default squad, and ExitState undoes each subscription and lighting change.
 * The roster list and the actor cycle keep each other's selection in step through
 * OnRosterSlotSelected and OnActorCycled. Each enrollment toggle recomputes squad volume and the
 * vehicle count in CheckForDeployment, which decides whether the deploy button is usable;
 * deploying asks for confirmation only when a tired soldier is enrolled, and leaving without
 * deploying cancels the mission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Cameras;
using Base.Core;
using Base.Input;
using Base.UI.MessageBox;
using I2.Loc;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.Events;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Common.View.ViewModules;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
  public class UIStateRosterDeployment : GeoscapeViewState
  {
    private UIModuleGeneralPersonelRoster _geoRosterModule => this._geoscapeModules.GeneralPersonelRosterModule;

    private UIModuleActorCycle _actorCycleModule => this._commonModules.ActorCycleModule;

    private UIModuleDeploymentMissionBriefing _missionBriefingModule => this._geoscapeModules.DeploymentMissionBriefingModule;

    private UIModuleGeoSectionBar _sectionBarModule => this._geoscapeModules.GeoSectionBarModule;

    /// <summary>
    /// Cap on the summed ClassDef.Volume of enrolled characters, not on how many are enrolled;
    /// CheckForDeployment compares against it.
    /// </summary>
    private int _squadMaxDeployment => this._mission.MissionDef.MaxPlayerUnits;

    /// <summary>
    /// Filter mode handed to the roster module on every EnterState; nothing here changes it.
    /// </summary>
    private GeoRosterFilterMode _preferableFilterMode = GeoRosterFilterMode.Deployment;
    private List<IGeoCharacterContainer> _characterContainers;
    private GeoMission _mission;
    private List<GeoRosterDeploymentItem> _deploymentItems;
    /// <summary>
    /// When true, leaving without deploying resets the whole view state instead of returning to the
    /// previous state.
    /// </summary>
    private bool _shouldResetStateOnReturn;
    /// <summary>
    /// Character shown first: set from the initial container, filled in by EnterState if still
    /// null, and cleared again at the end of EnterState.
    /// </summary>
    private GeoCharacter _initialCharacter;
    private IGeoCharacterContainer _initialContainer;
    /// <summary>
    /// Message box for the vehicle-and-mutog warning, fetched on first use and then reused.
    /// </summary>
    private MessageBox _confirmationBox;
    /// <summary>
    /// Starts true and is cleared by the first ExitState, so only that first exit resets the
    /// displayed character's rotation.
    /// </summary>
    private bool _resetOrientation = true;
    protected override bool ProcessBackToPreviousState => false;

    public GeoMission Mission => this._mission;

    public UIStateRosterDeployment(
      GeoMission mission,
      GeoFaction forFaction,
      IGeoCharacterContainer initialContainer,
      bool shouldResetStateOnReturn)
    {
      this._mission = mission;
      this._shouldResetStateOnReturn = shouldResetStateOnReturn;
      this._initialContainer = initialContainer;
      // The roster and the actor cycle both draw their characters from this list of sources, taken
      // from the mission for the given faction.
      this._characterContainers = this._mission.GetDeploymentSources(forFaction, this._initialContainer);
      // Null when no initial container is given or it holds no characters; the null-conditional
      // also covers GetAllCharacters returning null.
      this._initialCharacter = initialContainer?.GetAllCharacters()?.FirstOrDefault<GeoCharacter>();
    }

    protected override void EnterState()
    {
      this.Context.View.MainUILayer.SetActiveState("GeoRosterDeployment");
      this.Context.View.SetInputState("GeoRosterDeployment");
      Debug.Log("Geoscape UI State: GeoRosterDeployment");
      this._geoRosterModule.ScrollController.Init(this.Context.Input);
      // The roster is initialised before its slots are read further down, so the deployment items
      // match this mission's sources.
      this._geoRosterModule.Init(this.Context, this._characterContainers, this._initialContainer, this._preferableFilterMode, RosterSelectionMode.SingleSelect);
      this._geoRosterModule.OnSlotSelected += new Action<GeoRosterItem>(this.OnRosterSlotSelected);
      this._geoRosterModule.CloseButton.onClick.AddListener(new UnityAction(this.ToPreviousScreen));
      this._missionBriefingModule.SetMissionBriefing(this._mission);
      this._missionBriefingModule.DeploySquad += new Action(this.OnDeploySquad);
      this.Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
      // Flattened candidates across all sources in source order; the actor cycle steps through
      // this list.
      List<GeoCharacter> characters = this._characterContainers.SelectMany<IGeoCharacterContainer, GeoCharacter>(s => s.GetAllCharacters()).ToList<GeoCharacter>();
      // Fallback for the first character: keep the actor cycle's current character if it is a
      // candidate, otherwise take the first one; with no candidates it stays null.
      if (this._initialCharacter == null && characters.Count > 0)
        this._initialCharacter = characters.Contains(this._actorCycleModule.CurrentCharacter) ? this._actorCycleModule.CurrentCharacter : characters[0];
      this._actorCycleModule.Init(characters, (GeoTacUnit) this._initialCharacter, this.Context);
      this._actorCycleModule.OnCharacterChanged += new UIModuleActorCycle.CharacterChanged(this.OnActorCycled);
      this._actorCycleModule.OnCharacterRenamed += new UIModuleActorCycle.CharacterRenamed(this.OnCharacterRenamed);
      this._actorCycleModule.SetTabbingMode(null);
      this._geoRosterModule.SetSelectSlot(this._initialCharacter);
      // Only active slots take part in deployment, so inactive slots never count toward
      // enrollment, volume or launch.
      this._deploymentItems = this._geoRosterModule.Slots.OfType<GeoRosterDeploymentItem>().Where<GeoRosterDeploymentItem>((Func<GeoRosterDeploymentItem, bool>) (g => g.gameObject.activeSelf)).ToList<GeoRosterDeploymentItem>();
      // Must run after _deploymentItems is built, because it enrolls and subscribes exactly these
      // items.
      this.SetUpInitialDeployment();
      this.Context.LightingManager.SetLighting(this.Context.Level.View.EditSolderLightingSettings, null, false);
      this.Context.CameraDirector.Hint(CameraDirectorHint.GeoscapeSoldierEdit, new CameraDirectorParams()
      {
        Origin = this.Context.Level.SceneReferences.SquadBay
      });
      this.Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
      this._actorCycleModule.DisplaySoldier(this._initialCharacter, true, true, true);
      this._actorCycleModule.RenameEnabled = true;
      this._sectionBarModule.Show(false);
      // Mandatory missions hide the back button and OnCancel ignores Cancel, so deploying is the
      // only way out.
      if (this._mission.IsMandatoryMission)
      {
        this._missionBriefingModule.BackButton.gameObject.SetActive(false);
      }
      else
      {
        this._missionBriefingModule.BackButton.gameObject.SetActive(true);
        this._missionBriefingModule.BackButton.PointerClicked += new PhoenixPoint.Common.View.ViewControllers.PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.ToPreviousScreen);
      }
      // Cleared so that a later EnterState picks its first character through the fallback above
      // instead of reusing this one.
      this._initialCharacter = null;
    }

    protected override void ExitState()
    {
      this._geoRosterModule.CloseButton.onClick.RemoveListener(new UnityAction(this.ToPreviousScreen));
      // A fresh delegate with the same target and method removes the handler added in EnterState,
      // since C# event removal matches by delegate equality.
      this._geoRosterModule.OnSlotSelected -= new Action<GeoRosterItem>(this.OnRosterSlotSelected);
      this._actorCycleModule.OnCharacterChanged -= new UIModuleActorCycle.CharacterChanged(this.OnActorCycled);
      this._actorCycleModule.OnCharacterRenamed -= new UIModuleActorCycle.CharacterRenamed(this.OnCharacterRenamed);
      // Detaches from every deployment slot, active or not, which covers every item subscribed in
      // SetUpInitialDeployment.
      foreach (GeoRosterDeploymentItem rosterSlot in this._geoRosterModule.Slots.OfType<GeoRosterDeploymentItem>())
        rosterSlot.EnrollmentChanged -= new Action<GeoRosterDeploymentItem>(this.OnEnrollmentChanged);
      this._missionBriefingModule.DeploySquad -= new Action(this.OnDeploySquad);
      this.Context.CameraDirector.RemoveHint(CameraDirectorHint.GeoscapeSoldierEdit);
      this.Context.LightingManager.SetLighting(this.Context.Level.View.DefaultLightingSettings, null, false);
      Behaviour camera = GameUtl.GameComponent<CameraManager>().Camera;
      camera.enabled = false;
      camera.enabled = true;
      // The section bar stays hidden while the view is set to deployment mode.
      this._sectionBarModule.Show(!this.Context.View.SetUiInDeploymentMode);
      if (this._resetOrientation)
        this._actorCycleModule.ResetCharacterRotation();
      this._resetOrientation = false;
      // Unsubscribes under the same condition that subscribed in EnterState.
      if (!this._mission.IsMandatoryMission)
        this._missionBriefingModule.BackButton.PointerClicked -= new PhoenixPoint.Common.View.ViewControllers.PhoenixGeneralButton.GeneralButtonPointerClickedEventHandler(this.ToPreviousScreen);
    }

    protected override bool OnInputEvent(InputEvent ev)
    {
      // Consumes only Cancel, PrevCharacter and NextCharacter presses and horizontal joystick axis
      // updates; any other event returns false.
      bool handled = false;
      if (ev.Type == InputEventType.Pressed)
      {
        if (ev.Name == "Cancel")
        {
          this.OnCancel();
          handled = true;
        }
        else if (ev.Name == "PrevCharacter")
        {
          this._actorCycleModule.PrevSoldier();
          handled = true;
        }
        else if (ev.Name == "NextCharacter")
        {
          this._actorCycleModule.NextSoldier();
          handled = true;
        }
      }
      else if (ev.Type == InputEventType.AxisUpdate && ev.Name == "Joystick Scroll Horizontal")
      {
        // The axis value goes straight to rotation, so its sign sets the turning direction.
        this._actorCycleModule.RotateCharacter(ev.AxisValue);
        handled = true;
      }
      return handled;
    }

    protected override void OnCancel()
    {
      // Mandatory missions cannot be backed out of.
      if (this._mission.IsMandatoryMission)
        return;
      this.ToPreviousScreen();
    }

    private void ToPreviousScreen()
    {
      // The mission is cancelled before the view changes, whichever way the state is left.
      this._mission.Cancel();
      if (this._shouldResetStateOnReturn)
        this.Context.View.ResetViewState(null);
      else
        this.SwitchToPreviousState();
    }

    private void OnRosterSlotSelected(GeoRosterItem item)
    {
      // Pushes a roster click to the actor cycle and shows that model, the reverse direction of
      // OnActorCycled.
      this._actorCycleModule.SelectSoldier((GeoTacUnit) item.Character, false);
      this._actorCycleModule.DisplaySoldier(item.Character, true, true, true);
    }

    private void OnActorCycled(GeoTacUnit character, bool initial)
    {
      // Reads the actor cycle's current character instead of the callback arguments, so the roster
      // highlight follows wherever the cycle ended up.
      this._geoRosterModule.SetSelectSlot(this._actorCycleModule.CurrentCharacter);
      this._actorCycleModule.DisplaySoldier(this._actorCycleModule.CurrentCharacter, true, true, true);
    }

    /// <summary>
    /// Keeps the roster slot label in step with a rename made in the actor cycle; the cast yields
    /// null for a unit that is not a GeoCharacter.
    /// </summary>
    private void OnCharacterRenamed(GeoTacUnit character) => this._geoRosterModule.RefreshCharacterNameSlot(character as GeoCharacter);

    private void OnDeploySquad()
    {
      // Confirmation is needed only if an enrolled character's fatigue reports tired; null Fatigue
      // counts as rested. Example: three enrolled with one IsTired true shows the dialog, while
      // all false or null launches at once.
      if (this._deploymentItems.Any<GeoRosterDeploymentItem>((Func<GeoRosterDeploymentItem, bool>) (t =>
      {
        if (!t.EnrollForDeployment)
          return false;
        bool? isTired = t.Character.Fatigue?.IsTired;
        return isTired.GetValueOrDefault() == true & isTired.HasValue;
      })))
        this.ShowDeploymentConfirmation();
      else
        this.DeploySquad();
    }

    /// <summary>
    /// Builds the squad from enrolled items in roster slot order and launches it without any
    /// fatigue check.
    /// </summary>
    public void DeploySquad()
    {
      GeoSquad squad = new GeoSquad();
      foreach (GeoRosterDeploymentItem deploymentItem in this._deploymentItems)
      {
        if (deploymentItem.EnrollForDeployment)
          squad.Units.Add((GeoTacUnit) deploymentItem.Character);
      }
      this._mission.Launch(squad);
    }

    private void ShowDeploymentConfirmation()
    {
      // The prompt text comes from the briefing module's localization key.
      string translation = LocalizationManager.GetTranslation(this._missionBriefingModule.DeployConfirmationTextKey.LocalizationKey);
      GameUtl.GetMessageBox().ShowModal(translation, MessageBoxIcon.Question, MessageBoxButtons.OKCancel, new MessageBox.MessageBoxCallback(this.OnDeploymentConfirmationResult), (object) this);
    }

    private void OnDeploymentConfirmationResult(MessageBoxCallbackResult res)
    {
      // OK and Yes both count as confirmation; any other result leaves the screen as it is.
      if (res.DialogResult != MessageBoxResult.OK && res.DialogResult != MessageBoxResult.Yes)
        return;
      this.DeploySquad();
    }

    private void OnEnrollmentChanged(GeoRosterDeploymentItem item)
    {
      // The handler, not the item, flips enrollment, then redraws the check mark to match.
      item.EnrollForDeployment = !item.EnrollForDeployment;
      item.RefreshCheckVisuals();
      if (item.Character.ClassDef.IsVehicle || item.Character.ClassDef.IsMutog)
      {
        // Counted after the toggle, so enrolling a second vehicle or mutog gives 2 and shows the
        // warning; the enrollment stays and CheckForDeployment then disables the deploy button.
        int vehicleOrMutogCount = this._deploymentItems.Where<GeoRosterDeploymentItem>((Func<GeoRosterDeploymentItem, bool>) (s => s.EnrollForDeployment && (s.Character.ClassDef.IsVehicle || s.Character.ClassDef.IsMutog))).Count<GeoRosterDeploymentItem>();
        if (vehicleOrMutogCount > 1)
        {
          if ((UnityEngine.Object) this._confirmationBox == (UnityEngine.Object) null)
            this._confirmationBox = GameUtl.GetMessageBox();
          this._confirmationBox.ShowModal(this._missionBriefingModule.VehicleDeploymentErrorMessageText.Localize(), MessageBoxIcon.Information, MessageBoxButtons.OK, (MessageBox.MessageBoxCallback) null, (object) null);
        }
      }
      // A deferred query; CheckForDeployment enumerates it three times, each time reading current
      // enrollment.
      IEnumerable<GeoRosterDeploymentItem> squad = this._deploymentItems.Where<GeoRosterDeploymentItem>((Func<GeoRosterDeploymentItem, bool>) (s => s.EnrollForDeployment));
      this.CheckForDeployment(squad);
    }

    private void CheckForDeployment(IEnumerable<GeoRosterDeploymentItem> squad)
    {
      // Each of the three passes counts only items with EnrollForDeployment set, so passing the
      // full item list gives the same result as the filtered query.
      bool anyEnrolled = false;
      using (IEnumerator<GeoRosterDeploymentItem> enumerator = squad.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          if (enumerator.Current.EnrollForDeployment)
          {
            anyEnrolled = true;
            break;
          }
        }
      }
      // Example: enrolled volumes 2, 2 and 3 sum to 7, within a MaxPlayerUnits of 8 but over a cap
      // of 6.
      int squadVolume = 0;
      foreach (GeoRosterDeploymentItem deploymentItem in squad)
      {
        if (deploymentItem.EnrollForDeployment)
          squadVolume += deploymentItem.Character.ClassDef.Volume;
      }
      int vehicleOrMutogCount = 0;
      foreach (GeoRosterDeploymentItem deploymentItem in squad)
      {
        if (deploymentItem.EnrollForDeployment && (deploymentItem.Character.ClassDef.IsVehicle || deploymentItem.Character.ClassDef.IsMutog))
          ++vehicleOrMutogCount;
      }
      // The briefing shows current volume against the cap whether or not the button ends up
      // usable.
      this._missionBriefingModule.SetCurrentDeployment(squadVolume, this._squadMaxDeployment);
      bool withinLimit = squadVolume <= this._squadMaxDeployment;
      bool vehicleLimitKept = vehicleOrMutogCount < 2;
      // Deploy is usable only with at least one enrolled unit, fewer than two vehicles or mutogs,
      // and volume within the cap; an empty squad always disables it.
      this._missionBriefingModule.DeployButton.SetInteractable(anyEnrolled & vehicleLimitKept & withinLimit);
      this._missionBriefingModule.DeployButton.ResetButtonAnimations();
    }

    private void SetUpInitialDeployment()
    {
      // The mission picks its default squad from the active slot characters; slots whose character
      // is in that list start enrolled and all others start unenrolled.
      List<GeoCharacter> defaultSquad = this._mission.GetDefaultDeploymentSetup(this._deploymentItems.Select<GeoRosterDeploymentItem, GeoCharacter>((Func<GeoRosterDeploymentItem, GeoCharacter>) (i => i.Character))).ToList<GeoCharacter>();
      foreach (GeoRosterDeploymentItem deploymentItem in this._deploymentItems)
      {
        deploymentItem.EnrollForDeployment = defaultSquad.Contains(deploymentItem.Character);
        deploymentItem.RefreshCheckVisuals();
        // Subscribed once per EnterState here and removed in ExitState.
        deploymentItem.EnrollmentChanged += new Action<GeoRosterDeploymentItem>(this.OnEnrollmentChanged);
      }
      // Sets the deploy button and volume display for the default squad before any toggle.
      this.CheckForDeployment(this._deploymentItems);
    }
  }
}
