/*
 * Checks whether the actor holds usable, charged equipment with any of the def's tags and returns
 * 1 or 0; CanUse false inverts the result.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AICanUseEquipmentConsideration : AIConsideration
  {
    public new AICanUseEquipmentConsiderationDef Def => (AICanUseEquipmentConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      TacticalActor tacActor = (TacticalActor) actor;
      if (!this.Def.CanUse)
        return this.AnyEnabledEquipment(tacActor) ? 0.0f : 1f;
      return !this.AnyEnabledEquipment(tacActor) ? 0.0f : 1f;
    }

    private bool AnyEnabledEquipment(TacticalActor tacActor)
    {
      // An actor with no equipment component counts as having none, so in inverted mode it returns
      // 1.
      if ((Object) tacActor.Equipments == (Object) null)
        return false;
      foreach (Equipment equipment in tacActor.Equipments.Equipments)
      {
        foreach (GameTagDef gameTag in equipment.GameTags)
        {
          // An item needs a matching tag, IsUsable and HasCharges all at once; the first such item
          // ends the search.
          if (this.Def.EquipmentTags.Contains<GameTagDef>(gameTag) && equipment.IsUsable && equipment.HasCharges)
            return true;
        }
      }
      return false;
    }
  }
}
