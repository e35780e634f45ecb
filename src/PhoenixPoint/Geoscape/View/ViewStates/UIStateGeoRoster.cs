using System;
using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.View.ViewControllers.Roster;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewStates
{
    /// <summary>
    /// The personnel roster of the given containers, the selected one first. The filter mode picks
    /// soldiers or vehicles; selecting a character opens its status screen.
    /// </summary>
    public class UIStateGeoRoster : GeoscapeViewState
    {
        private readonly GeoRosterFilterMode _filterMode;

        private readonly List<IGeoCharacterContainer> _characterContainers;

        private readonly IGeoCharacterContainer _selectedContainer;

        private UIModuleGeoRoster _rosterModule => _geoscapeModules.GeoRosterModule;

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
            _rosterModule.Init(Context, _characterContainers, _selectedContainer, UIModuleGeoRoster.ModuleMode.Standalone, GetFilter());
            _rosterModule.OnSlotSelected += OnSlotSelected;
        }

        protected override void ExitState()
        {
            base.ExitState();
            _rosterModule.OnSlotSelected -= OnSlotSelected;
            _sectionBarModule.Deinit();
        }

        private Predicate<GeoCharacter> GetFilter()
        {
            switch (_filterMode)
            {
                case GeoRosterFilterMode.Soldiers:
                    return c => c.ClassDef.IsHuman;
                case GeoRosterFilterMode.Vehicles:
                    return c => c.ClassDef.IsVehicle;
                default:
                    return null;
            }
        }

        private void OnSlotSelected(GeoRosterItem slot)
        {
            SwitchToState(new UIStateGeoCharacterStatus(slot.Character, true), StateStackAction.PushOnTop);
        }
    }
}
