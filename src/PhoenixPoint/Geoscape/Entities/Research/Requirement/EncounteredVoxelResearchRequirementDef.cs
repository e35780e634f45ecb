/*
 * Config def that picks which voxel kind, mist or goo, the encountered-voxel requirement watches,
 * and creates that requirement for itself.
 */
using Base.Serialization.General;

namespace PhoenixPoint.Geoscape.Entities.Research.Requirement
{
    [SerializeType(InheritCustomCreateFrom = typeof(ResearchRequirementDef))]
    public class EncounteredVoxelResearchRequirementDef : ResearchRequirementDef
    {
        /// <summary>
        /// Left unset, this is Mist, the first enum value.
        /// </summary>
        public EncounteredVoxelResearchRequirementDef.VoxelType Type;

        public override ResearchRequirement Instantiate()
        {
            return new EncounteredVoxelResearchRequirement(this);
        }

        public enum VoxelType
        {
            Mist,
            Goo,
        }
    }
}
