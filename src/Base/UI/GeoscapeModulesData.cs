/*
 * Serializable UIStateDataComp whose only content is public references to geoscape UI modules. It
 * has no methods, so each field is filled by serialized assignment and read directly by other
 * code. Unlike TacticalModulesData, it offers no reflection-based enumeration, so code that needs
 * every module must name each field.
 */
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Geoscape.View.ViewModules;
using PhoenixPoint.Tactical.View.ViewModules;
using UnityEngine;

namespace Base.UI
{
    [System.Serializable]
    public sealed class GeoscapeModulesData : UIStateDataComp
    {
        /// <summary>
        /// The same module type appears under the same field name in TacticalModulesData.
        /// </summary>
        public UIModuleInputType InputTypeModule;
        public UIModuleTimeControl TimeControlModule;
        public UIModuleOutliner OutlinerModule;
        public UIModuleInfoBar ResourcesModule;
        public UIModuleStatusBarMessages StatusBarMessagesModule;
        public UIModuleDiplomacyDisplay DiplomacyDisplayModule;

        public UIModuleSelectionInfoBox SelectionInfoBoxModule;
        public UIModuleActionsBar ActionsBarModule;
        public UIModuleBuildStructures BuildStructuresModule;
        public UIModuleGeoRoster GeoRosterModule;
        public UIModuleSiteEncounters SiteEncountersModule;

        public UIModuleControllerCrosshair ControllerCrosshairModule;

        public UIModuleCharacterProgression CharacterProgressionModule;

        public UIModuleBaseLayout BaseLayoutModule;
        public UIModuleGameOver GameOverModule;
        public UIModuleGeoSectionBar GeoSectionBarModule;
        public UIModuleVehicleSelection VehicleSelectionModule;
        public UIModuleConfirmation ConfirmationModule;
        public UIModulePXBaseVehicleAssignment VehicleAssignmentModule;
        public UIModuleManufacturing ManufacturingModule;
        public UIModuleReplenish ReplenishModule;
        public UIModuleResearch ResearchModule;
        public UIModuleHavenDetailsScreen HavenDetailsScreenModule;
        public UIModuleDiplomacy DiplomacyModule;
        /// <summary>
        /// The field is named FactionDataTracker but holds a UIModuleFactionAgendaTracker, so
        /// references to it use this exact name.
        /// </summary>
        public UIModuleFactionAgendaTracker FactionDataTracker;
        public UIModuleMutate MutateModule;
        public UIModuleGeneralPersonelRoster GeneralPersonelRosterModule;
        public UIModuleGeoRosterTabs GeoRosterTabsModule;
        public UIModuleRosterCharacterTransfer RosterCharacterTransferModule;
        public UIModuleDeploymentMissionBriefing DeploymentMissionBriefingModule;
        public UIModuleGeoAssetDeployment GeoAssetDeploymentModule;
        public UIModuleSiteContextualMenu SiteContextualMenuModule;
        public UIModuleGeoObjectives ObjectivesModule;
        public UIModuleIntroduction IntroductionModule;
        public UIModuleCustomization CustomizationModule;
        public UIModulePhoenixpedia PhoenixpediaModule;
        public UIModuleCharacterStatus CharacterStatusModule;
        /// <summary>
        /// Like FactionDataTracker, this name has no Module suffix; code reading it must use
        /// GeoscapeLog as written.
        /// </summary>
        public UIModuleGeoscapeLog GeoscapeLog;
    }
}
