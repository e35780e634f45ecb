/*
 * Opens crates for the owning actor when it finishes moving, then opens its inventory.
 * AbilityAdded subscribes to the level's ActorFinishedMovingEvent and AbilityRemoved unsubscribes.
 * The handler acts only for this actor when it is not AI-controlled or panicked and is either
 * executing nothing or has a MoveAbility first. Each unopened crate among the targets grants will
 * points and contribution; the first is opened through the ability's action, the rest directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base.Core;
using Base.Defs;
using Base.Entities;
using Base.Entities.Statuses;
using Base.Serialization.General;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Entities.Statuses;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
  public class OpenCrateAbility : TacticalAbility
  {
    /// <summary>
    /// Kept from AbilityAdded so AbilityRemoved can unsubscribe from the same controller.
    /// </summary>
    private TacticalLevelController TacticalLevel;

    public OpenCrateAbilityDef OpenCrateAbilityDef => (OpenCrateAbilityDef) this.BaseDef;

    public override bool HasValidTargets => Enumerable.Any<TacticalAbilityTarget>(GetTargets());

    public override void AbilityAdded()
    {
      base.AbilityAdded();
      this.TacticalLevel = GameUtl.LevelOf(this.Actor.gameObject).GetComponent<TacticalLevelController>();
      this.TacticalLevel.ActorFinishedMovingEvent += OnActorFinishedMove;
    }

    public override void AbilityRemoved()
    {
      base.AbilityRemoved();
      // Unity's object check skips unsubscribing when the controller is missing or destroyed.
      if (!this.TacticalLevel)
        return;
      this.TacticalLevel.ActorFinishedMovingEvent -= OnActorFinishedMove;
    }

    public override void Activate(object parameter = null)
    {
      base.Activate(parameter);
      PlayAction(new Func<PlayingAction, IEnumerator<NextUpdate>>(OpenCrate), parameter);
    }

    private IEnumerator<NextUpdate> OpenCrate(PlayingAction action)
    {
      CrateComponent crate = (CrateComponent) action.Param;
      crate.Open();
      // Polls each frame until the crate's opening finishes, and only then opens the inventory.
      while (crate.IsOpening)
        yield return NextUpdate.NextFrame;
      this.Actor.GetAbility<InventoryAbility>().Activate(null);
    }

    private void OnActorFinishedMove(TacticalActor actor)
    {
      // Ignores other actors' moves and any case where the first executing ability is not a move.
      if (actor != this.Actor || this.TacticalActor.ExecutingAbilities.Count > 0 && !(this.TacticalActor.ExecutingAbilities[0] is MoveAbility))
        return;
      if (this.TacticalActor.IsControlledByAI || this.TacticalActor.Status.GetStatus<PanicStatus>() != null)
        return;
      List<ItemContainer> containers = Enumerable.ToList<ItemContainer>(Enumerable.Select<TacticalAbilityTarget, ItemContainer>(GetTargets(), (Func<TacticalAbilityTarget, ItemContainer>) (at => at.ItemContainer)));
      CrateComponent crate = (CrateComponent) null;
      foreach (ItemContainer itemContainer in containers)
      {
        CrateComponent containerCrate = itemContainer.gameObject.GetComponent<CrateComponent>();
        if (!(containerCrate == null) && !containerCrate.IsOpen())
        {
          this.TacticalActor.CharacterStats.WillPoints.Add(containerCrate.CrateComponentDef.WillPointsBonus);
          this.TacticalActor.Contribution.AddForOpeningCrate(itemContainer);
          // The first crate goes through Activate, others open immediately. Example: with unopened
          // crates A and B, both grant will points, B opens now and A opens through the action.
          if (crate == null)
            crate = containerCrate;
          else
            containerCrate.Open();
        }
      }
      // No unopened crate among the targets: nothing is activated.
      if (crate == null)
        return;
      this.Activate(crate);
    }
  }
}
