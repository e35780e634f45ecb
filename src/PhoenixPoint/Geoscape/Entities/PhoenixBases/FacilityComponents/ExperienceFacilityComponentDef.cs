using Base.Defs;
using PhoenixPoint.Common.Core;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    /// <summary>
    /// Provides experience generation and accumulation service for characters.
    /// </summary>
    [CreateAssetMenu(fileName = "ExperienceFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/ExperienceFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class ExperienceFacilityComponentDef : GeoFacilityComponentDef
    {
        /// <summary>
        /// Flat amount of skillpoints added by assigning a worker to workers slot.
        /// </summary>
        public int SkillPointsPerDay = 1;
        
        /// <summary>
        /// Amount of experience gained for every user.
        /// </summary>
        public int ExperiencePerUser = 1;

        /// <summary>
        /// Will apply <see cref="F:PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents.ExperienceFacilityComponentDef.WorkerOutputMod" /> only if worker's character is of higher
        /// level than user's character.
        /// </summary>
        [Tooltip("Only modify experience gain if worker is higher level than user")]
        public bool HasWorkerLevelCheck = true;
	    /// <summary>
	    /// Is generating profit?
	    /// </summary>
	    public override bool IsProductionComponent
	    {
		    get
		    {
			    // Marks this component as producing output.
			    return true;
		    }
	    }

	    public override GeoFacilityComponent InstanciateComponent()
	    {
		    return new ExperienceFacilityComponent(this);
	    }

	    /// <summary>
	    /// Flat percentage point addition to experience if worker is higher level than user.
	    /// </summary>
	    [Header("Per worker modifications")]
	    public float WorkerOutputMod;
    }
}
