/*
 * Holds the child transform path that GeoPopulationRangeComponent looks up for its range indicator
 * and an optional effect prefab instanced under it.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Data definition for GeoPopulationRangeComponent.
    /// </summary>
    [CreateAssetMenu(fileName = "GeoPopulationRangeComponentDef", menuName = "Defs/Phoenix/GeoPopulationRangeComponentDef")]
    public class GeoPopulationRangeComponentDef : ObjectDef
    {
        public string PopulationRangeTransformPath;
        public GameObject PopulationRangeEffectPrefab;
    }
}
