/*
 * Adds one randomly chosen game tag from each configured tag list to the actor when it enters
 * play, skipping actors already marked as having entered play. The choice is drawn from the random
 * generator held in the game's SharedData.
 */
using System;
using Base.Defs;
using Base.Entities;
using Base.Core;
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Tactical.Entities
{
  public class TacticalActorRandomTags : DefineableBehavior, IActorLifecycleListener
  {

    public TacticalActorRandomTagsDef TacticalActorRandomTagsDef => this.Def<TacticalActorRandomTagsDef>();

    public void OnActorInitialized(ActorComponent actor)
    {
    }

    public void OnActorEnteredPlay(ActorComponent actor)
    {
      var tacticalActorBase = (TacticalActorBase)actor;
      // Stops an actor that has already been in play from gaining another set of tags.
      if (tacticalActorBase.HasEnteredPlay)
        return;

      Random random = GameUtl.Game().GetComponent<SharedData>()?.Random;
      // With no SharedData or generator, no tags are added at all.
      if (random == null)
      {
        return;
      }

      foreach (ListWrapper tagList in TacticalActorRandomTagsDef.PossibleTagsList)
      {
        // Next(Count) returns a value from 0 to Count - 1; with three possible tags the index is
        // 0, 1 or 2.
        int randomIndex = random.Next(tagList.PossibleTags.Count);
        tacticalActorBase.GameTags.Add(tagList.PossibleTags[randomIndex]);
      }
    }

    public void OnActorExitedPlay(ActorComponent actor)
    {
    }
  }
}
