/*
 * Describes one research entry as data: its owning faction and any other factions it is valid for,
 * its reveal and unlock requirement containers, cost and reward definitions, resources, diplomacy
 * shifts, starting states per faction and an optional cutscene. RequirementsDefs merges both
 * requirement containers into one flat sequence, and IsAvailableToFaction checks a faction against
 * the owner and the extra list.
 */
using System;
using Base.Assets;
using Base.Core;
using Base.Defs;
using Base.Platforms;
using Base.Serialization.General;
using Base.UI.VideoPlayback;
using PhoenixPoint.Common.Core;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Geoscape.Entities.Research.Cost;
using PhoenixPoint.Geoscape.Entities.Research.Reward;
using PhoenixPoint.Geoscape.Entities.Research.Requirement;
using PhoenixPoint.Geoscape.Levels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.Research
{
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef))]
    [CreateAssetMenu(fileName = "ResearchDef", menuName = "Defs/Entities/Research/ResearchDef")]
    public class ResearchDef : BaseDef, IPhoenixpediaEntrySource
    {
        public GeoFactionDef Faction;

        /// <summary>
        /// Explicit interface member, so the entry ID seen through IPhoenixpediaEntrySource is
        /// always the current Id value.
        /// </summary>
        string IPhoenixpediaEntrySource.PhoenixpediaEntryID => Id;
        public string Id;

        public ReseachRequirementDefContainer RevealRequirements;
        public ReseachRequirementDefContainer UnlockRequirements;
        public List<GeoFactionDef> ValidForFactions;

        public ResearchTagDef[] Tags;
        public ResearchViewElementDef ViewElementDef;
        [Tooltip("Research priority for Faction AI")]
        public int Priority;
        public int ResearchCost;
        public ResearchDef[] InvalidatedBy;

        /// <summary>
        /// Each instance starts with its own empty pack rather than null.
        /// </summary>
        public ResourcePack Resources = new ResourcePack();

        public ResearchCostDef[] Costs;

        public ResearchRewardDef[] Unlocks;

        public DiplomacyRelation[] DiplomacyShift;

        /// <summary>
        /// Lazily re-evaluated on every enumeration; reveal requirements come before unlock
        /// requirements, and either container field being null throws.
        /// </summary>
        public IEnumerable<ResearchRequirementDef> RequirementsDefs => 
            RevealRequirements.Container.Concat(UnlockRequirements.Container).SelectMany(s => s.Requirements);

        public InitialResearchState[] InitialStates;
        [Serializable]
        public struct InitialResearchState
        {
            public GeoFactionDef Faction;
            public ResearchState State;
        }

        public VideoPlaybackSourceDef TriggerCutscene;

        public EntitlementDef DLC;

        public bool IsAvailableToFaction(GeoFactionDef faction)
        {
            // The || short-circuits, so a null ValidForFactions throws only when Faction differs
            // from the argument.
            return Faction == faction || ValidForFactions.Contains(faction);
        }
    }
}
