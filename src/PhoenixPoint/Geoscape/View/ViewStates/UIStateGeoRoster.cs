using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.Events;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// The general personnel roster of the given containers, the selected one first. The filter
    /// mode picks soldiers or vehicles; selecting a character opens its status screen, and a row's
    /// transfer menu moves the character to another container at the same site.
    /// </summary>
    public class UIStateGeoRoster : GeoscapeViewState
    {
        private readonly GeoRosterFilterMode _filterMode;

        private readonly List<IGeoCharacterContainer> _characterContainers;

        private readonly IGeoCharacterContainer _selectedContainer;

        private UIModuleGeneralPersonelRoster _rosterModule => _geoscapeModules.GeneralPersonelRosterModule;

        private UIModuleGeoSectionBar _sectionBarModule => _geoscapeModules.GeoSectionBarModule;

        public UIStateGeoRoster(GeoRosterFilterMode filterMode, List<IGeoCharacterContainer> characterContainers, IGeoCharacterContainer selectedContainer)
        {
            _filterMode = filterMode;
            _characterContainers = characterContainers;
            _selectedContainer = selectedContainer;
        }

        protected override void EnterState()
        {
            Context.View.MainUILayer.SetActiveState("GeoRoster");
            Context.View.SetInputState("GeoRoster");
            Debug.Log("Geoscape UI State: UIStateGeoRoster");
            _sectionBarModule.Init(Context, UIGeoSection.Roster);
            _rosterModule.ScrollController.Init(Context.Input);
            _rosterModule.Init(Context, _characterContainers, _selectedContainer, _filterMode);
            _rosterModule.OnSlotSelected += OnSlotSelected;
            _rosterModule.OnSlotTransferInitiated += OnSlotTransferInitiated;
            _rosterModule.CloseButton.onClick.AddListener(new UnityAction(SwitchToPreviousState));
        }

        protected override void ExitState()
        {
            base.ExitState();
            _rosterModule.OnSlotSelected -= OnSlotSelected;
            _rosterModule.OnSlotTransferInitiated -= OnSlotTransferInitiated;
            _rosterModule.CloseButton.onClick.RemoveListener(new UnityAction(SwitchToPreviousState));
            _sectionBarModule.Deinit();
        }

        private void OnSlotSelected(GeoRosterItem slot)
        {
            SwitchToState(new UIStateGeoCharacterStatus(slot.Character, true), StateStackAction.PushOnTop);
        }

        /// <summary>
        /// The character leaves its container for the one chosen in the transfer menu, and the
        /// roster opens again to show where each character now is.
        /// </summary>
        private void OnSlotTransferInitiated(GeoRosterItem slot, IGeoCharacterContainer source, IGeoCharacterContainer destination)
        {
            source.RemoveCharacter(slot.Character);
            destination.AddCharacter(slot.Character);
            Context.View.ToRosterState(_filterMode, replaceTop: true);
        }
    }
}
