/*
 * Passes an event when the item in use carries any of the configured item type tags. The item
 * comes from an IUsedItemProvider context such as TacActorEventContext. If no item is found, the
 * event is rejected, and an actor context also logs an error naming the filter and the actor.
 */
using Base.Defs;
using Base.Eventus;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Tactical.Eventus.Contexts;
using UnityEngine;

namespace PhoenixPoint.Tactical.Eventus.Filters
{
  [CreateAssetMenu(fileName = "UsingItemTypeEventFilterDef", menuName = "Defs/Events/Using Item Filter", order = 210)]
  [DontCreateDefaultDefInstance]
  public class TacUsingItemTypeEventFilterDef : BaseEventFilterDef
  {
    public ItemTypeTagDef[] ItemTypes;

    public override bool ShouldPlayEvent(BaseEventContext context)
    {
      // An empty ItemTypes list passes before the context is even checked.
      if (this.ItemTypes.Length == 0)
        return true;
      if (!(context is IUsedItemProvider usedItemProvider))
        return false;
      Item usedItem = usedItemProvider.GetUsedItem();
      if (usedItem == null)
      {
        TacActorEventContext tacActorEventContext = context as TacActorEventContext;
        if (tacActorEventContext != null)
        {
          var actor = tacActorEventContext.Actor;
          Debug.LogError((object) ("Could not find active item for filter " + this.name + " in actor context for " + actor.name), (Object) this);
        }
        return false;
      }
      // Only tags of type ItemTypeTagDef are compared, and the first match passes.
      foreach (ItemTypeTagDef itemTypeTagDef in usedItem.GameTags.FindTagsOfType<ItemTypeTagDef>())
      {
        if (System.Array.IndexOf<ItemTypeTagDef>(this.ItemTypes, itemTypeTagDef) != -1)
          return true;
      }
      return false;
    }
  }
}
