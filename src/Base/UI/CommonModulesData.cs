/*
 * Serializable UIStateDataComp holding ten references, nine UI modules and one Transform, that are
 * assigned in serialized data. It has no logic, so a null field is simply an unassigned reference.
 */
using PhoenixPoint.Common.View.ViewModules;
using UnityEngine;

namespace Base.UI
{
    [System.Serializable]
    public sealed class CommonModulesData : UIStateDataComp
    {
        public UIModuleNavigation NavigationModule;
        public UIModuleModal ModalModule;
        public UIModuleSoldierEquip SoldierEquipModule;
        public UIModuleActorCycle ActorCycleModule;
        public UIModulePauseScreen PauseScreenModule;
        public Transform InputConsumer;
        public UIModuleTutorialModal TutorialModule;
        public UIModuleCutscenesPlayer CutscenesPlayer;
        public UIModuleCredits CreditsModule;
        public UIModuleAchievement AchievementModule;
    }
}
