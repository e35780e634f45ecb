/*
 * Counts captured units that match a configured actor and tag, and only for the Phoenix faction.
 * SubscribeEvents hooks OnUnitCaptured to the faction's capture event only when the faction is a
 * GeoPhoenixFaction. For any other faction nothing is subscribed, so progress never moves. Each
 * capture that passes IsValidUnit adds one to progress. The two IsValidUnit overloads read the
 * same actor and tag from the def: one checks a geoscape unit, the other a tactical result whose
 * items are gathered first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Common.Entities.Items;
using PhoenixPoint.Geoscape.Levels;
using PhoenixPoint.Geoscape.Levels.Factions;
using PhoenixPoint.Geoscape.Levels.Objectives;
using PhoenixPoint.Tactical.Entities.Equipments;
using Base.Core;
using Base.Serialization.General;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Abilities;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class CaptureActorResearchRequirement : ResearchRequirement, IActorResearchRequirement
    {
        public CaptureActorResearchRequirementDef CaptureRequirementDef => (CaptureActorResearchRequirementDef)RequirementDef;

        public CaptureActorResearchRequirement(CaptureActorResearchRequirementDef def)
          : base((ResearchRequirementDef)def)
        {
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            // A faction that is not Phoenix gets no capture subscription, so this requirement
            // cannot advance for it.
            if (!(faction is GeoPhoenixFaction geoPhoenixFaction))
                return;
            geoPhoenixFaction.OnCaptureUnit += new GeoPhoenixFaction.FactionCaptureUnit(this.OnUnitCaptured);
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            if (!(faction is GeoPhoenixFaction geoPhoenixFaction))
                return;
            // A freshly built delegate still removes the earlier handler, because delegate removal
            // matches on target and method.
            geoPhoenixFaction.OnCaptureUnit -= new GeoPhoenixFaction.FactionCaptureUnit(this.OnUnitCaptured);
        }

        private void OnUnitCaptured(GeoTacUnit unit)
        {
            _ = this.CaptureRequirementDef;

            // Null units are dropped here, so IsValidUnit never receives null from this path.
            if (unit == null || !this.IsValidUnit(unit))
                return;

            UpdateProgress(1);
        }

        public bool IsValidUnit(GeoTacUnit unit)
        {
            var actor = CaptureRequirementDef.Actor;
            var captureTag = CaptureRequirementDef.Tag;

            return ActorResearchRequirementDef.IsValidActor(unit, actor, captureTag);
        }

        public bool IsValidUnit(TacActorUnitResult unit)
        {
            var actor = CaptureRequirementDef.Actor;
            var captureTag = CaptureRequirementDef.Tag;
            // Body part, equipment and mounted items are joined into one sequence and reduced to
            // their item defs. OfType then drops any def that is not a TacticalItemDef.
            IEnumerable<TacticalItemDef> tacticalItemDefs = ((IEnumerable<ItemData>)unit.BodypartItems).Concat<ItemData>((IEnumerable<ItemData>)unit.EquipmentItems).Concat<ItemData>((IEnumerable<ItemData>)unit.MountedEquipmentItems).Select<ItemData, ItemDef>((Func<ItemData, ItemDef>)(s => s.ItemDef)).OfType<TacticalItemDef>();
            return ActorResearchRequirementDef.IsValidActorForTag(unit.TacticalActorBaseDef, tacticalItemDefs, actor, captureTag);
        }
    }
}
