/*
 * Adds one to progress when a mission, reported before its result is applied to the faction,
 * encountered the voxel kind chosen by the def: mist or goo. A mission that met the other kind, or
 * neither, leaves progress unchanged.
 */
using PhoenixPoint.Geoscape.Levels;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    public class EncounteredVoxelResearchRequirement : ResearchRequirement
    {
        public EncounteredVoxelResearchRequirement(ResearchRequirementDef def) : base(def)
        {
        }

        protected override void SubscribeEvents(GeoFaction faction)
        {
            faction.MissionPreResultApplyEventHandler += OnMissionEnd;
        }

        protected override void UnsubscribeEvents(GeoFaction faction)
        {
            faction.MissionPreResultApplyEventHandler -= OnMissionEnd;
        }

        private void OnMissionEnd(GeoFaction faction, GeoMission mission, GeoSite site)
        {
            // Only one flag is read per mission, so a mission that met both mist and goo adds one
            // to either def.
            switch ((RequirementDef as EncounteredVoxelResearchRequirementDef).Type)
            {
                case EncounteredVoxelResearchRequirementDef.VoxelType.Mist:
                    if (!mission.Result.EncounteredMist)
                        break;
                    UpdateProgress(1);
                    break;

                case EncounteredVoxelResearchRequirementDef.VoxelType.Goo:
                    if (!mission.Result.EncounteredGoo)
                        break;
                    UpdateProgress(1);
                    break;
            }
        }
    }
}
