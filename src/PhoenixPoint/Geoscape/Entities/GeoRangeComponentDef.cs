/*
 * Configures GeoRangeComponent: the child transform path for its indicator, an optional effect
 * prefab and the kind of range.
 */
using Base.Defs;
using Base.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// Data definition for GeoRangeComponent.
    /// </summary>
    [CreateAssetMenu(fileName = "GeoRangeComponentDef", menuName = "Defs/Phoenix/GeoRangeComponentDef")]
    public class GeoRangeComponentDef : ObjectDef
    {
        public string RangeTransformPath;
        public GameObject RangeEffectPrefab;
        /// <summary>
        /// GeoScanComponent uses the component whose Type is ActorRange.
        /// </summary>
        public RangeType Type;
        #region RangeType enum
        public enum RangeType
        {
            ActorRange,
            MistRange
        }

        #endregion
    }
}
