/*
 * Drives squad-bay appearance editing for a list of soldiers. EnterState applies the soldier-edit
 * lighting, camera hint and scene, sets the hide-helmet toggle on, initializes the actor cycle and
 * customization modules, then wires character, customization, helmet and back events. Each of
 * those events re-renders or re-feeds the current soldier. Entering also starts loading the bark
 * sound bank, whose completion callback marks it loaded. ExitState restores the default lighting
 * and camera, removes every handler, and tells the audio tracker that the module's object is done.
 */
using System.Collections;
using Base.Audio;
using Base.Cameras;
using Base.Core;
using Base.Defs;
using Base.Input;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Entities.Sites;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.View.ViewControllers.Modal;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    public class UIStateCustomization : GeoscapeViewState, IUIStateSelectedCharacter
    {
        /// <summary>
        /// May be null (the constructor default); it is passed to the actor cycle's Init unchanged.
        /// </summary>
        private GeoCharacter _initCharacter;
        private List<GeoCharacter> _characters;

        protected override bool ProcessBackToPreviousState => false;

        private UIModuleActorCycle _actorCycleModule => _commonModules.ActorCycleModule;
        private UIModuleGeoSectionBar _sectionBarModule => _geoscapeModules.GeoSectionBarModule;
        private UIModuleGeoRosterTabs _rosterTabsModule => _geoscapeModules.GeoRosterTabsModule;
        private UIModuleCustomization _customizationModule => _geoscapeModules.CustomizationModule;

        /// <summary>
        /// Follows the actor cycle's current character, not the one given at construction.
        /// </summary>
        public GeoCharacter SelectedCharacter => _actorCycleModule.CurrentCharacter;

        public UIStateCustomization(IEnumerable<GeoCharacter> characters, GeoCharacter toCharacter = null)
        {
            _initCharacter = toCharacter;
            _characters = characters.ToList();
        }

        protected override void EnterState()
        {
            Debug.Log("Geoscape UI State: Customization");
            var lightSettings = Context.Level.View.EditSolderLightingSettings;
            Context.LightingManager.SetLighting(lightSettings, null);
            Context.CameraDirector.Hint(CameraDirectorHint.GeoscapeSoldierEdit, new CameraDirectorParams
            {
                Origin = Context.Level.SceneReferences.SquadBay
            });
            Context.Level.SceneReferences.ActivateScene(GeoSceneReferences.ActiveSceneReference.SquadBay);
            // Set before the listener is added, so this does not call UpdateHelmetShown. The final
            // RefreshSoldierDisplay renders the result.
            _customizationModule.HideHelmetToggle.isOn = true;


            Context.View.MainUILayer.SetActiveState("CustomizeSoldier");
            Context.View.SetInputState("CustomizeSoldier");
            _actorCycleModule.Init(_characters, _initCharacter, Context);
            _actorCycleModule.SetTabbingMode(_actorCycleModule.CustomizeButton);
            _sectionBarModule.Init(Context, UIGeoSection.Roster);
            _customizationModule.Init(Context, _actorCycleModule);

            // Called directly with initial true, because OnCharacterChanged is subscribed only
            // further down.
            CharacterChangedHandler(_actorCycleModule.CurrentCharacter, true);

            _rosterTabsModule.SetTab(null);
            // This handler is removed in ExitState.
            _rosterTabsModule.BackToDeploymentClicked += SwitchToPreviousState;

            _actorCycleModule.OnCharacterChanged += CharacterChangedHandler;
            _customizationModule.OnCustomizationChanged += RefreshSoldierDisplay;
            // The back button and BackToDeploymentClicked both just return to the previous state.
            _customizationModule.BackButton.PointerClicked += SwitchToPreviousState;
            _customizationModule.HideHelmetToggle.onValueChanged.AddListener(UpdateHelmetShown);

            _actorCycleModule.RenameEnabled = true;
            
            var audioMng = GameUtl.Game().GetComponent<AudioManager>();
            var tracker = audioMng.WwiseBanksEventsTracker;
            // Cleared before requesting the load. RegisterBankForLoad sets it true when the
            // tracker's callback fires.
            _customizationModule.BarkSoundBankLoaded = false;
            tracker.RegisterBankForLoad(_customizationModule.BarkBank, _customizationModule.gameObject, RegisterBankForLoad);
            
            // Renders once after all modules and the toggle are set up.
            RefreshSoldierDisplay();
        }

        public void RegisterBankForLoad(uint in_bankID, System.IntPtr in_InMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, object in_Cookie)
        {
             _customizationModule.BarkSoundBankLoaded = true;
        }

        protected override void ExitState()
        {
            Context.CameraDirector.RemoveHint(CameraDirectorHint.GeoscapeSoldierEdit);
            var lightSettings = Context.Level.View.DefaultLightingSettings;
            Context.LightingManager.SetLighting(lightSettings, null);

            // [PP-594] Force aircraft recamera after returning from edit soldier mode.
            var camera = GameUtl.GameComponent<Base.Cameras.CameraManager>().Camera;
            camera.enabled = false;
            camera.enabled = true;

            _actorCycleModule.OnCharacterChanged -= CharacterChangedHandler;
            _customizationModule.OnCustomizationChanged -= RefreshSoldierDisplay;
            _customizationModule.BackButton.PointerClicked -= SwitchToPreviousState;
            _rosterTabsModule.BackToDeploymentClicked -= SwitchToPreviousState;
            _customizationModule.HideHelmetToggle.onValueChanged.RemoveListener(UpdateHelmetShown);

            // Counterpart of the RegisterBankForLoad request in EnterState, keyed by the same
            // module game object.
            GameUtl.Game().GetComponent<AudioManager>().WwiseBanksEventsTracker.OnSoundObjectDestroyed(_customizationModule.gameObject);
            _sectionBarModule.Deinit();
        }

        protected override bool OnInputEvent(InputEvent ev)
        {
            var result = false;
            // Handles the Cancel, PrevCharacter and NextCharacter presses and the horizontal
            // joystick axis. Every other event is reported as unhandled.
            switch (ev.Type)
            {
                case InputEventType.Pressed:
                    {
                        if (ev.Name == "Cancel")
                        {
                            SwitchToPreviousState();
                            result = true;
                        }
                        else if (ev.Name == "PrevCharacter")
                        {
                            _actorCycleModule.PrevSoldier();
                            result = true;
                        }
                        else if (ev.Name == "NextCharacter")
                        {
                            _actorCycleModule.NextSoldier();
                            result = true;
                        }

                        break;
                    }
                case InputEventType.AxisUpdate:
                    {
                        if (ev.Name == "Joystick Scroll Horizontal")
                        {
                            // The raw axis value is passed straight through as the rotation input.
                            _actorCycleModule.RotateCharacter(ev.AxisValue);
                            result = true;
                        }

                        break;
                    }
            }

            return result;

        }

        private void RefreshSoldierDisplay()
        {
            var character = _actorCycleModule?.CurrentCharacter;
            character.RefreshTags();

            // DisplaySoldier gets the inverse of the toggle as its last argument. With the toggle
            // on, for example, it receives false.
            var overrideTag = _customizationModule.HideHelmetToggle.isOn;

            _actorCycleModule.DisplaySoldier(character, false, true, !overrideTag);
        }

        private void CharacterChangedHandler(GeoTacUnit lastCharacter, bool initial)
        {
            // Both arguments are ignored. The module always gets the current character and its
            // constructed transform.
            _customizationModule.OnNewCharacter(_actorCycleModule.CurrentCharacter,
                _actorCycleModule.ConstructedCharacterTransform);
        }

        void UpdateHelmetShown(bool isOn)
        {
            RefreshSoldierDisplay();
        }

        /// <summary>
        /// Re-feeds the current character to the customization module and refreshes its info panel,
        /// without re-rendering the model.
        /// </summary>
        public void RefresSelectedCharacter()
        {
            _customizationModule.OnNewCharacter(_actorCycleModule.CurrentCharacter,
                _actorCycleModule.ConstructedCharacterTransform);
            _actorCycleModule.RefreshSoldierInfo();
        }
    }
}
