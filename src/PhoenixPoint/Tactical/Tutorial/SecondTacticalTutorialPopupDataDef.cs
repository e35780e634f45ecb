/*
 * Holds one PopupData per tutorial step; SecondTacticalTutorial passes each one to OpenPopup as it
 * reaches that step.
 */
using Base.Defs;

namespace PhoenixPoint.Tactical.Tutorial;

public class SecondTacticalTutorialPopupDataDef : BaseDef
{
    /// <summary>
    /// TakeMedkit and TakeGrenade are opened by the inventory coroutine, and all the others by the
    /// main sequence.
    /// </summary>
    public PopupData OpenInventory;
    public PopupData InventoryDisplay;
    public PopupData OpenChest;
    public PopupData TakeMedkit;
    public PopupData TakeGrenade;
    public PopupData Allies;
    public PopupData StatusEffects;
    public PopupData CyclingEquipments;
    public PopupData Grenades;
    public PopupData HealingAndMedkits;
    public PopupData RescueAlly;
    public PopupData SoldierClasses;
    public PopupData WillPointsAndAdvancedAbilities;
    public PopupData ReactionAbilities;
    public PopupData Overwatch;
    public PopupData CharacterInfo;
}
