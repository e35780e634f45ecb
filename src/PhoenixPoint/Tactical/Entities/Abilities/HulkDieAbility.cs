/*
 * Handles death by leaving a spawned container behind that holds the dead actor's items. Die stops
 * navigation and disables the nav obstacle. When the def enables the death animation and names
 * both events, Die plays the Die trigger, spawns the death effect at the first event and waits for
 * the second before dropping items. Otherwise the effect is spawned right after the items drop, so
 * it appears exactly once on either path. Afterwards the actor stops carving the nav mesh, its UI
 * element is hidden and it can no longer be interacted with, and PostProcessDeath may hide the
 * body.
 */
using PhoenixPoint.Common.Entities.GameTags;
using Base.Entities.Abilities;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Serialization.General;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Tactical.Entities.Animations;
using PhoenixPoint.Tactical.Entities.Effects;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Weapons;
using PhoenixPoint.Tactical.Levels;
using System.Collections.Generic;
using PhoenixPoint.Common.Game;
using PhoenixPoint.Common.Entities.Characters;
using PhoenixPoint.Tactical.View;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.View.ViewModules;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using PhoenixPoint.Tactical.View.ViewModules;
using PhoenixPoint.Common.UI;
using UnityEngine.UI;
using Base.UI;
using PhoenixPoint.Tactical.Entities.Statuses;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  /// <summary>
  /// Class defining runtime for HulkDieAbility
  /// </summary>
  public class HulkDieAbility : DieAbility
  {
    public HulkDieAbilityDef HulkDieAbilityDef => this.Def<HulkDieAbilityDef>();

    public override bool HasValidTargets => true;

    /// <summary>
    /// Always enabled; the filter is ignored.
    /// </summary>
    public override bool IsEnabled(IAbilityDisabledStatesFilter filter = null) => true;

    protected override IEnumerator<NextUpdate> Die(PlayingAction action)
    {
      yield return Timing.Call(StopNavigation());

      yield return Timing.Call(TacticalActor.TacticalNav.NavObstacleEnable(false));

      if (HulkDieAbilityDef.PlayDeathAnimation
          && !string.IsNullOrEmpty(HulkDieAbilityDef.EffectAnimationEventName)
          && !string.IsNullOrEmpty(HulkDieAbilityDef.HulkSpawnAnimationEventName))
      {
        //Needed because sometimes it is on top of the stack and we won't see any actual death animation
        Animator.ResetTrigger("Reaction");
        Animator.SetTrigger("Die");

        yield return Timing.Call(AnimEvents.WaitForEvent(HulkDieAbilityDef.EffectAnimationEventName));

        SpawnDeathEffect();

        yield return Timing.Call(AnimEvents.WaitForEvent(HulkDieAbilityDef.HulkSpawnAnimationEventName));
      }

      DropItems();
      // This test is the exact negation of the one above, so the death effect spawns exactly once.
      if (!HulkDieAbilityDef.PlayDeathAnimation
          || string.IsNullOrEmpty(HulkDieAbilityDef.EffectAnimationEventName)
          || string.IsNullOrEmpty(HulkDieAbilityDef.HulkSpawnAnimationEventName))
      {
        SpawnDeathEffect();
      }

      TacticalActor.TacticalNav.SetShouldCarveNavMesh(false);
      TacticalActor.TacticalActorView.UIActorElement.SetHidden(true);
      TacticalActor.TacticalPerception.SetInteractable(false);

      PostProcessDeath();
    }

    public override void PostProcessDeath()
    {
      if (HulkDieAbilityDef.MakeBodyInvisible)
      {
        // The body is hidden by deactivating the animator's GameObject.
        TacticalActor.Animator.gameObject.SetActive(false);
      }

      TacticalActor.TacticalNav.SetShouldCarveNavMesh(false);
    }

    protected override void DropItems()
    {
      // When items are destroyed, no container is spawned and the base destroys every droppable item.
      if (HulkDieAbilityDef.DestroyItems)
      {
        base.DropItems();
        return;
      }
      
      // The container is placed at the actor's position and rotation, belongs to the level's
      // environment faction, and has the def as its source.
      var hulk = ActorSpawner
        .SpawnActor<ItemContainer>(HulkDieAbilityDef.Hulk, new TacActorInstanceData()
        {
          OverrideTransform = true,
          Pos = TacticalActor.Pos,
          Rot = TacticalActor.Rot,
          Source = HulkDieAbilityDef,
          FactionDef = TacticalActor.TacticalLevel.TacticalLevelControllerDef.EnvironmentFaction
        });

      // Body parts and items without an inventory are skipped and left as they are; every other
      // item is taken out of its inventory and then either destroyed or moved into the container.
      foreach (var droppableItem in GetDroppableItems())
      {
        //we don't want to drop item inside not-item
        if (droppableItem.IsBodyPart) 
          continue;
        
        if (droppableItem.InventoryComponent == null)
          continue;

        droppableItem.InventoryComponent.RemoveItem(droppableItem);

        if (ShouldDestroyItem(droppableItem))
        {
          droppableItem.Destroy();
        }
        else
        {
          hulk.Inventory.AddItem(droppableItem);
        }
      }
    }
  }
}
