/*
 * Filters actor events by the state of the actor's head: mind-fragged, mutated, or no check.
 * ShouldPlayEvent picks one test from HeadMutation and runs it on the context's actor.
 * ValidateObject reports when the def that the chosen test needs is not assigned.
 */
using System.Linq;
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Tactical.Eventus.Contexts;
using PhoenixPoint.Tactical.Entities.Statuses;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "TacActorHeadMutationsFilterDef", menuName = "Defs/Events/Actor Head Mutations", order = 200)]
  [DontCreateDefaultDefInstance]
  public class TacActorHeadMutationsFilterDef : BaseEventFilterDef
  {
    public TacActorHeadMutationsFilterDef.HeadMutationType HeadMutation;
    public TacStatusDef MindControlStatusDef;
    public GameTagDef MutatedTagDef;

    private bool IsActorMindfragged(TacticalActor actor)
    {
      // All three must hold: the mind-control status is present, the actor has a vehicle, and that
      // vehicle has at least one passenger.
      return actor.Status.GetStatus<TacStatus>(MindControlStatusDef) != null && (Object) actor.Vehicle != (Object) null && actor.Vehicle.Passengers.Any<TacticalActorBase>();
    }

    private bool IsActorWithMutatedHead(TacticalActor actor)
    {
      // The head slot comes from the actor's perception def; if the root addon's slot found there
      // is not an ItemSlot, the head counts as not mutated.
      var headSlot = actor.TacticalPerception.TacticalPerceptionDef.HeadSlot;
      var itemSlot = actor.AddonsManager.RootAddon.FindAddonSlot(headSlot) as ItemSlot;
      return itemSlot != null && itemSlot.GetAllDirectItems().Any(x => x.GameTags.Contains(MutatedTagDef));
    }

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      // Contexts without an actor never pass.
      if (!(context is TacActorEventContext actorContext))
        return false;
      switch (HeadMutation)
      {
        case HeadMutationType.MindFragged:
          return IsActorMindfragged(actorContext.Actor);
        case HeadMutationType.Mutated:
          return IsActorWithMutatedHead(actorContext.Actor);
        default:
          // Normal, or any other value, applies no check.
          return true;
      }
    }

    public override void ValidateObject()
    {
      base.ValidateObject();
      if (HeadMutation == HeadMutationType.MindFragged && MindControlStatusDef == null)
        Debug.LogError(nameof (TacActorHeadMutationsFilterDef) + " " + this.name + " needs to have MindControlStatusDef parameter supplied!", this);
      // Returns early unless Mutated is chosen with no MutatedTagDef set.
      if (HeadMutation != HeadMutationType.Mutated || !(MutatedTagDef == null))
        return;
      Debug.LogError(nameof (TacActorHeadMutationsFilterDef) + " " + this.name + " needs to have MutatedTagDef parameter supplied!", this);
    }

    public enum HeadMutationType
    {
      Normal,
      MindFragged,
      Mutated,
    }
  }
}
