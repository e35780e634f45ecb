/*
 * Serializable UIStateDataComp holding references to tactical UI modules, with GetAllModules
 * letting callers walk them without naming each field. It reflects over the runtime type's public
 * fields, so fields added here are picked up without further changes. It yields only values that
 * are UIModuleBehavior instances, skipping nulls.
 */
using System.Collections.Generic;
using System.Reflection;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.View.ViewModules;

namespace Base.UI
{
    [System.Serializable]
    public sealed class TacticalModulesData : UIStateDataComp
    {
        public UIModuleInputType InputTypeModule;
        public UIModuleSquadManagement SquadManagementModule;
        public UIModuleWeaponSelection WeaponSelectionModule;
        public UIModuleAbilities AbilitiesModule;
        public UIModuleObjectives ObjectivesModule;
        public UIModuleAbilityConfirmationButton AbilityConfirmationButtonModule;
        public UIModuleSpottedEnemies SpottedEnemiesModule;
        public UIModuleOtherPlayerMessageModule OtherPlayerMessageModule;
        public UIModuleActionBar ActionBarModule;
        public UIModuleFreeFirstPersonShooting FreeFirstPersonShootingModule;
        public UIModuleShootingHints ShootingHintsModule;
        public UIModuleBattleSummary BattleSummaryModule;
        public UIModuleCharacterStatus CharacterStatusModule;
        public UIModuleTacticalContextualMenu ContextualMenu;
        public UIModuleShootTargetHealthbar ShootTargetHealthBar;
        public UIModuleSoldierEquip TacticalSoldierEquipModule;
        public UIModuleEndTurnContainer EndTurnContainer;
        public UIModuleNavigation NavigationModule;
        public UIModuleScreenEffects ScreenEffectsModule;
        public UIModuleEndScreen EndScreenModule;

        /// <summary>
        /// This is a lazy iterator, so fields are read during enumeration rather than at the call,
        /// and assignments made in between are seen. .NET does not guarantee that reflection order
        /// matches declaration order.
        /// </summary>
        public IEnumerable<UIModuleBehavior> GetAllModules()
        {
            FieldInfo[] fields = GetType().GetFields();
            foreach (FieldInfo field in fields)
            {
                var module = field.GetValue(this) as UIModuleBehavior;
                if (module != null)
                    yield return module;
            }
        }
    }
}
