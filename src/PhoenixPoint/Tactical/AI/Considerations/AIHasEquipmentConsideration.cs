/*
 * Returns 1 when any of the actor's equipment carries any tag from the def's list, and 0
 * otherwise; InvertResult flips this.
 */
using Base.AI;
using Base.Defs;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using System;
using System.Linq;

namespace PhoenixPoint.Tactical.AI.Considerations
{
  public class AIHasEquipmentConsideration : AIConsideration
  {
    public new AIHasEquipmentConsiderationDef Def => (AIHasEquipmentConsiderationDef) this.BaseDef;

    public override float Evaluate(IAIActor actor, IAITarget target, object context)
    {
      // Only tags matter here, so unusable or empty equipment still counts, and an empty tag list
      // never matches.
      bool hasTaggedEquipment = ((TacticalActor) actor).Equipments.Equipments.Any<Equipment>((Func<Equipment, bool>) (w => w.GameTags.Any<GameTagDef>((Func<GameTagDef, bool>) (tag => this.Def.EquipmentTags.Contains<GameTagDef>(tag)))));
      if (this.Def.InvertResult)
        hasTaggedEquipment = !hasTaggedEquipment;
      return !hasTaggedEquipment ? 0.0f : 1f;
    }
  }
}
