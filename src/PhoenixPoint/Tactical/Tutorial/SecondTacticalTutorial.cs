/*
 * Runs the second tactical tutorial as one coroutine that opens a popup from PopupData for each
 * lesson and then yields until the player does the required action, such as opening the inventory,
 * moving, throwing a grenade, healing, jet jumping, shooting or setting overwatch. Actors are
 * looked up through their deploy zones each time they are used. Alien turns are scripted by
 * queuing forced AI actions on the alien faction before each WaitForEndTurn. The inventory lesson
 * runs as a separate coroutine that limits which slots can be used and restores the defaults once
 * the inventory closes. Steps must run in order, because later steps depend on earlier state such
 * as immortality, return fire and the heavy's faction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Core;
using Base.Entities.Statuses;
using Base.Input;
using Base.UI;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using PhoenixPoint.Tactical.Levels.ActorDeployment;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;

namespace PhoenixPoint.Tactical.Tutorial;

public class SecondTacticalTutorial : TacticalTutorial
{
    #region Inspector

    // General
    //
    [Header("General")]
    public SecondTacticalTutorialPopupDataDef PopupData;
    /// <summary>
    /// Matched against storage slots in the inventory lesson and used again for selection and
    /// healing; if no storage slot holds this item, First throws.
    /// </summary>
    public EquipmentDef MedkitDef;
    /// <summary>
    /// Same as MedkitDef: the storage list must contain it, or the slot lookup throws.
    /// </summary>
    public EquipmentDef GrenadeDef;
    /// <summary>
    /// Passed to all three forced alien attacks as the weapon tag.
    /// </summary>
    public GameTagDef GunWeaponTagDef;
    /// <summary>
    /// Applied to the heavy at the start and removed through the returned Status handle when the
    /// heavy joins the player's faction.
    /// </summary>
    public TacStatusDef CanBeRecruitedStatusDef;

    // Deploy Zones
    //
    [Header("Deploy Zones")]
    public TacticalDeployZone PxAssaultDeploymentZone0;
    /// <summary>
    /// Each zone is resolved to its actor through GetActor in the Derived properties below.
    /// </summary>
    public TacticalDeployZone PxAssaultDeploymentZone1;
    public TacticalDeployZone NeuHeavyDeploymentZone;
    public TacticalDeployZone AlnGunnerDeploymentZone0;
    public TacticalDeployZone AlnGunnerDeploymentZone1;
    public TacticalDeployZone AlnGunnerDeploymentZone2;
    public TacticalDeployZone AlnBrawlerDeploymentZone0;
    public TacticalDeployZone AlnBrawlerDeploymentZone1;

    // Target Positions
    //
    [Header("Target Positions")]
    public Transform TargetPosition0;
    /// <summary>
    /// Use order: 0 chest move, 1 second assault move, 2 grenade throw spot, 3 grenade target, 4
    /// rescue move, 5 jet jump target, 6 to 8 alien move spots, 9 reaction shot move, 10 overwatch
    /// move, 11 overwatch target.
    /// </summary>
    public Transform TargetPosition1;
    public Transform TargetPosition2;
    public Transform TargetPosition3;
    public Transform TargetPosition4;
    public Transform TargetPosition5;
    public Transform TargetPosition6;
    public Transform TargetPosition7;
    public Transform TargetPosition8;
    public Transform TargetPosition9;
    public Transform TargetPosition10;
    public Transform TargetPosition11;

    #endregion // Inspector

    #region Derived

    // Soldiers and specific Deploy Zones
    //
    private TacticalActor _pxAssault0 => GetActor(PxAssaultDeploymentZone0);
    /// <summary>
    /// These properties hold no cache, so every access calls GetActor again.
    /// </summary>
    private TacticalActor _pxAssault1 => GetActor(PxAssaultDeploymentZone1);
    private TacticalActor _neuHeavy => GetActor(NeuHeavyDeploymentZone);
    private TacticalActor _alnGunner0 => GetActor(AlnGunnerDeploymentZone0);
    private TacticalActor _alnGunner1 => GetActor(AlnGunnerDeploymentZone1);
    private TacticalActor _alnGunner2 => GetActor(AlnGunnerDeploymentZone2);
    private TacticalActor _alnBrawler0 => GetActor(AlnBrawlerDeploymentZone0);
    private TacticalActor _alnBrawler1 => GetActor(AlnBrawlerDeploymentZone1);

    #endregion // Derived

    #region Tutorial Sequence

    /// <summary>
    /// Each yield hands control to a waiting coroutine through _timing.Call, so the next line only
    /// runs after the player or the alien turn has finished that step.
    /// </summary>
    protected override IEnumerator<NextUpdate> TutorialSequence()
    {
        // Return fire stays off through every scripted exchange until the reaction abilities
        // lesson turns it back on.
        _level.IsReturnFireEnabled = false;

        // Make Characters immortal. As long as PxAssault(0/1) aren't selected, make NeuHeavy immortal as well
        MakeActorImmortal(_pxAssault0);
        MakeActorImmortal(_pxAssault1);
        MakeActorImmortal(_neuHeavy);
        // The handle is kept so that this exact status instance can be unapplied later.
        Status canBeRecruitedStatus = _neuHeavy.Status.ApplyStatus(CanBeRecruitedStatusDef);

        // Set for all five aliens before any forced move is queued.
        _alnGunner0.OverrideShouldStopMovingOnActorSpotted = false;
        _alnGunner1.OverrideShouldStopMovingOnActorSpotted = false;
        _alnGunner2.OverrideShouldStopMovingOnActorSpotted = false;
        _alnBrawler0.OverrideShouldStopMovingOnActorSpotted = false;
        _alnBrawler1.OverrideShouldStopMovingOnActorSpotted = false;

        // Disable mission objectives
        _view.TacticalModules.ObjectivesModule.UseMissionObjectives = false;
        // Objectives are cleared here and only come back at the very end, when
        // UseMissionObjectives is set to true again.
        _view.TacticalModules.ObjectivesModule.ClearObjectives();

        yield return _timing.Call(WaitForCutsceneEnd());

        yield return _timing.Call(WaitForUIState(typeof(UIStateCharacterSelected)));// wait for the default selection

        // Replaces the default selection that the previous line waited for.
        SelectActor(_pxAssault0);

        // Every UI module is non-interactable for two seconds and then enabled again.
        Global.ForEach(_view.TacticalModules.GetAllModules(), (UIModuleBehavior m) => SetModuleInteractable(m, false));
        yield return _timing.Call(WaitForSeconds(2));

        Global.ForEach(_view.TacticalModules.GetAllModules(), (UIModuleBehavior m) => SetModuleInteractable(m, true));

        OpenPopup(PopupData.OpenInventory);
        yield return _timing.Call(WaitForInventoryOpened(_pxAssault0));

        OpenPopup(PopupData.InventoryDisplay);
        yield return _timing.Call(WaitForInventoryClosed());

        OpenPopup(PopupData.OpenChest);
        yield return _timing.Call(WaitForMoveAbility(_pxAssault0, TargetPosition0.position, false, true, typeof(UIStateInventory)));

        yield return _timing.Call(WaitForInventoryActions(_pxAssault0));

        yield return _timing.Call(WaitForActorSelected(_pxAssault1));
        yield return _timing.Call(WaitForMoveAbility(_pxAssault1, TargetPosition1.position));
        OpenPopup(PopupData.Allies);

        TacticalFaction alienFaction = _alnGunner0.TacticalFaction;
        // Queue order is execution order: gunner0 attacks the second assault first, from its
        // current position.
        alienFaction.EnqueueForcedAIAction(CreateAttackForcedAIAction(_alnGunner0.Pos, _alnGunner0, _pxAssault1, GunWeaponTagDef));
        // Lowering the health minimum to 0 first lets the following Set actually reach 0 on the
        // first health slot.
        Action action = () =>
                        {
                            ItemSlot healthSlot = _pxAssault1.BodyState.GetHealthSlots().First();
                            healthSlot.GetHealth().SetMin(0, true);
                            healthSlot.GetHealth().Set(0, true);
                        };
        // The second attack carries the action above as its last argument.
        alienFaction.EnqueueForcedAIAction(CreateAttackForcedAIAction(_alnGunner1.Pos, _alnGunner1, _pxAssault1, GunWeaponTagDef, null, action));

        // The queued alien actions play out during the alien turn that follows the player's end
        // turn.
        yield return _timing.Call(WaitForEndTurn());
        ClosePopup();

        yield return _timing.Call(WaitForFactionTurn(alienFaction));
        yield return _timing.Call(WaitForUIState(typeof(UIStateCharacterSelected)));

        SelectActor(_pxAssault0);
        // Shows the wounded second assault while the status effects popup is open; the camera
        // returns to the first assault after the popup is closed.
        _pxAssault1.TacticalActorView.DoCameraChase();

        OpenPopup(PopupData.StatusEffects);
        yield return _timing.Call(WaitForPopupManualClose());

        _pxAssault0.TacticalActorView.DoCameraChase();

        OpenPopup(PopupData.CyclingEquipments);
        yield return _timing.Call(WaitForEquipmentSelected(_pxAssault0, GrenadeDef, ObjectivesData.SelectGrenade.Localize()));
        ClosePopup();

        yield return _timing.Call(WaitForMoveAbility(_pxAssault0, TargetPosition2.position));

        OpenPopup(PopupData.Grenades);
        yield return _timing.Call(WaitForGrenadeThrown(_pxAssault0, TargetPosition3.position));
        ClosePopup();

        // The only action queued for this alien turn is an end turn for brawler0.
        alienFaction.EnqueueForcedAIAction(CreateEndTurnForcedAIAction(_alnBrawler0));

        yield return _timing.Call(WaitForEndTurn());
        yield return _timing.Call(WaitForFactionTurn(alienFaction));
        yield return _timing.Call(WaitForUIState(typeof(UIStateCharacterSelected)));

        SelectActor(_pxAssault0);

        yield return NextUpdate.NextFrame; //needed to give the UI chance to refresh

        OpenPopup(PopupData.HealingAndMedkits);
        // Selecting the medkit is required before WaitForHealAbility below.
        yield return _timing.Call(WaitForEquipmentSelected(_pxAssault0, MedkitDef, ObjectivesData.SelectMedkit.Localize()));

        yield return NextUpdate.NextFrame; //needed to give the UI chance to refresh

        yield return _timing.Call(WaitForHealAbility(_pxAssault0, _pxAssault1, MedkitDef));
        OpenPopup(PopupData.RescueAlly);
        yield return _timing.Call(WaitForActorSelected(_pxAssault1));

        yield return _timing.Call(WaitForMoveAbility(_pxAssault1, TargetPosition4.position));

        // Make Heavy recruitable (i.e. allied) again
        _neuHeavy.SetFaction(_pxAssault0.TacticalFaction, _pxAssault0.TacticalFaction.ParticipantKind);
        _neuHeavy.Status.UnapplyStatus(canBeRecruitedStatus);
        // Called after the faction change and status removal so the heavy's abilities are
        // restarted in its new state.
        _neuHeavy.RestartAbilities();

        OpenPopup(PopupData.SoldierClasses);
        yield return _timing.Call(WaitForActorSelected(_neuHeavy));
        yield return NextUpdate.NextFrame; //needed to give the UI chance to refresh

        OpenPopup(PopupData.WillPointsAndAdvancedAbilities);
        // Used both as the jet jump target and as the point the brawlers' shields face.
        var brawlerPos = TargetPosition5.position;
        yield return _timing.Call(WaitForJetJumpAbility(_neuHeavy, brawlerPos));

        ClosePopup();
        {
            Vector3 pos = TargetPosition6.position;
            alienFaction.EnqueueForcedAIAction(CreateMoveToPositionForcedAIAction(_alnBrawler0, pos));
            // Facing is the normalized vector from the brawler's spot to brawlerPos; for example,
            // a spot at (0,0,0) and brawlerPos (3,0,4) give (0.6,0,0.8).
            alienFaction.EnqueueForcedAIAction(CreateDeployShieldForcedAIAction(_alnBrawler0, (brawlerPos - pos).normalized));

            pos = TargetPosition7.position;
            alienFaction.EnqueueForcedAIAction(CreateMoveToPositionForcedAIAction(_alnBrawler1, pos));
            alienFaction.EnqueueForcedAIAction(CreateDeployShieldForcedAIAction(_alnBrawler1, (brawlerPos - pos).normalized));

            pos = TargetPosition8.position;
            alienFaction.EnqueueForcedAIAction(CreateMoveToPositionForcedAIAction(_alnGunner2, pos));
            // The gunner attacks from the spot it was just sent to, so the attack origin matches
            // the queued move.
            alienFaction.EnqueueForcedAIAction(CreateAttackForcedAIAction(pos, _alnGunner2, _neuHeavy, GunWeaponTagDef));
        }

        yield return _timing.Call(WaitForEndTurn());
        yield return _timing.Call(WaitForFactionTurn(alienFaction));
        yield return _timing.Call(WaitForUIState(typeof(UIStateCharacterSelected)));

        SelectActor(_pxAssault0);

        _level.IsReturnFireEnabled = true;

        // The gunner is immortal only between these lines, so it is still alive for the reaction
        // shot and becomes mortal right after it.
        MakeActorImmortal(_alnGunner2);

        OpenPopup(PopupData.ReactionAbilities);
        yield return _timing.Call(WaitForMoveAbility(_pxAssault0, TargetPosition9.position, true));
        yield return _timing.Call(WaitForShootAbility(_pxAssault0, _alnGunner2, false));
        MakeActorMortal(_alnGunner2);

        OpenPopup(PopupData.Overwatch);
        yield return _timing.Call(WaitForActorSelected(_pxAssault1));
        yield return _timing.Call(WaitForMoveAbility(_pxAssault1, TargetPosition10.position, true));
        yield return _timing.Call(WaitForOverwatchAbility(_pxAssault1, TargetPosition11.position));

        // Reselects the second assault in case setting overwatch changed the selection.
        SelectActor(_pxAssault1);

        OpenPopup(PopupData.CharacterInfo);
        yield return _timing.Call(WaitForCharacterInfo(_pxAssault1));

        yield return _timing.Call(WaitForEndTurn());

        yield return _timing.Call(WaitForFactionTurn(alienFaction));
        // After the final alien turn, the override input set is cleared, mission objectives come
        // back on and the objectives panel is highlighted.
        _input.ClearOverrideInputSet();
        _view.TacticalModules.ObjectivesModule.UseMissionObjectives = true;
        TacticalTutorialUI.Instance.HighlightElement((RectTransform)_view.TacticalModules.ObjectivesModule.ObjectivesContainer.transform);
    }

    /// <summary>
    /// Two phases: the player first moves the medkit and then the grenade from storage into an
    /// empty ready slot, with only those slots enabled and marked. The coroutine then unblocks
    /// Cancel and the close button and waits for the inventory state to end.
    /// </summary>
    private IEnumerator<NextUpdate> WaitForInventoryActions(TacticalActor actor)
    {
        SetInputActions(_inventoryInputActions);

        // Need to add additional input handler, because BaseTacticalTutorial disallows non-whitelisted input actions (like "Cancel") from passing
        InputController.HandlerMethod handleInventoryInput = ev =>
                                                             {
                                                                 if (ev.Type == InputEventType.Pressed && ev.Name == "Cancel")
                                                                 {
                                                                     _view.TacticalModules.TacticalSoldierEquipModule.OnCancelInputHandler();
                                                                     return true;
                                                                 }

                                                                 return false;
                                                             };
        // Priority -9000 with AddUnique; the handler is removed again before the close button is
        // re-enabled.
        _input.EventHandlers.AddUnique(handleInventoryInput, -9000);

        UIModuleSoldierEquip inventoryModule = _view.TacticalModules.TacticalSoldierEquipModule;
        // Automatic compatibility updates are paused so the manually set indicators stay in place;
        // they are turned back on after the inventory closes.
        inventoryModule.AutoUpdateCompatibility = false;

        // Blocks leaving the inventory until both items are in the ready list.
        inventoryModule.CloseButton.GetComponent<PhoenixGeneralButton>().SetInteractable(false);

        OpenPopup(PopupData.TakeMedkit);
        SetAllInventorySlotsEnabledAndCompatible(false, false);
        UIInventorySlot medkitSlot = inventoryModule.StorageList.Slots.First(s => s.Item?.ItemDef == MedkitDef);
        medkitSlot.ShowCompatibilityIndicator(true);
        SetInventorySlotEnabled(medkitSlot, true);
        // This list is taken once, before the medkit moves, and is reused afterwards to hide these
        // slots' indicators.
        List<UIInventorySlot> emptyReadySlots = inventoryModule.ReadyList.Slots.Where(s => s.Empty).ToList();
        foreach (UIInventorySlot readySlot in emptyReadySlots)
        {
            readySlot.ShowCompatibilityIndicator(true);
            SetInventorySlotEnabled(readySlot, true);
        }

        // The item reference is kept because the slot's contents change once the item is dragged
        // away.
        ICommonItem medkitItem = medkitSlot.Item;
        // Polls every frame; the loop never ends if the medkit is not moved.
        while (!inventoryModule.ReadyList.UnfilteredItems.Contains(medkitItem)) // Wait for the item to be in ReadyList
        {
            yield return NextUpdate.NextFrame;
        }

        OpenPopup(PopupData.TakeGrenade);
        SetAllInventorySlotsEnabledAndCompatible(false, false);
        medkitSlot.ShowCompatibilityIndicator(false);
        foreach (UIInventorySlot readySlot in emptyReadySlots)
        {
            readySlot.ShowCompatibilityIndicator(false);
        }

        UIInventorySlot grenadeSlot = inventoryModule.StorageList.Slots.First(s => s.Item?.ItemDef == GrenadeDef);
        grenadeSlot.ShowCompatibilityIndicator(true);
        SetInventorySlotEnabled(grenadeSlot, true);
        // Taken again because the medkit now fills one of the slots that were empty.
        emptyReadySlots = inventoryModule.ReadyList.Slots.Where(s => s.Empty).ToList();
        foreach (UIInventorySlot readySlot in emptyReadySlots)
        {
            readySlot.ShowCompatibilityIndicator(true);
            SetInventorySlotEnabled(readySlot, true);
        }

        ICommonItem grenadeItem = grenadeSlot.Item;
        while (!inventoryModule.ReadyList.UnfilteredItems.Contains(grenadeItem)) // Wait for the item to be in ReadyList
        {
            yield return NextUpdate.NextFrame;
        }

        SetAllInventorySlotsEnabledAndCompatible(false, true);
        grenadeSlot.ShowCompatibilityIndicator(false);
        // This is the list from the grenade phase, so it may include the slot the grenade now
        // occupies.
        foreach (UIInventorySlot readySlot in emptyReadySlots)
        {
            readySlot.ShowCompatibilityIndicator(false);
        }

        ClosePopup();

        _input.EventHandlers.Remove(handleInventoryInput);
        var closeButton = inventoryModule.CloseButton.GetComponent<PhoenixGeneralButton>();
        closeButton.SetInteractable(true);
        RectTransform arrowPoint = (RectTransform)closeButton.transform;
        TacticalTutorialUI.Instance.PlaceArrow(arrowPoint.GetRectMiddleCenter(), Vector2.left);

        // Polls until the inventory UI state is gone, meaning the player has closed it.
        while (GetUIState<UIStateInventory>() != null)
        {
            yield return NextUpdate.NextFrame;
        }

        TacticalTutorialUI.Instance.RemoveArrow();

        inventoryModule.AutoUpdateCompatibility = true;

        // Restores the default input set that was replaced on entry.
        SetInputActions(_defaultInputActions);
    }

    #endregion // Tutorial Sequence
}
