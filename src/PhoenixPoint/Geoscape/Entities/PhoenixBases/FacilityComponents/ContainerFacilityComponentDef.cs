using Base.Defs;
using PhoenixPoint.Common.Core;
using Base.Serialization.General;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases.FacilityComponents
{
    /// <summary>
    /// Component that provides space to store items and represent soldiers remaining inside.
    /// </summary>
    [CreateAssetMenu(fileName = "ContainerFacilityComponentDef", menuName = "Defs/Entities/Phoenix Bases/ContainerFacilityComponentDef")]
    [SerializeType(InheritCustomCreateFrom = typeof(BaseDef), Embedded = true)]
    public class ContainerFacilityComponentDef : GeoFacilityComponentDef
    {
	    /// <summary>
	    /// Maximum amount of soldiers that can be placed in this facility.
	    /// </summary>
	    public int SoldiersCapacity;

	    /// <summary>
	    /// Space in total item slots that this facility provides.
	    /// </summary>
	    public int ItemsCapacity;

	    /// <summary>
	    /// Capacity is read from this def on every access, so def changes take effect immediately.
	    /// </summary>
	    public override GeoFacilityComponent InstanciateComponent()
	    {
		    return new ContainerFacilityComponent(this);
	    }
    }
}
