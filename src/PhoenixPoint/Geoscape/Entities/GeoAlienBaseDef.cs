using Base.Defs;
using PhoenixPoint.Geoscape.Levels;
using System.Collections.Generic;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    /// <summary>
    /// GeoAlienBaseDef GeoscapeEntity.
    /// </summary>
    [CreateAssetMenu(fileName = "GeoAlienBaseDef", menuName = "Defs/Levels/Sites/AlienBase")]
    public class GeoAlienBaseDef : ObjectDef
    {
        /// <summary>
        /// All alien base types to be used in conversions
        /// </summary>
        [Tooltip("ORDER MATTERS!")]
        public List<GeoAlienBaseTypeDef> BaseTypes;

        /// <summary>
        /// Compared against the current type by IsPalace; need not appear in BaseTypes.
        /// </summary>
        public GeoAlienBaseTypeDef PalaceType;

        /// <summary>
        /// Gets the first registered base type definition
        /// </summary>
        public GeoAlienBaseTypeDef InitialBaseType => BaseTypes[0];

        /// <summary>
        /// Gets next base type definition
        /// </summary>
        public GeoAlienBaseTypeDef GetNextBaseType(GeoAlienBaseTypeDef current)
        {
            // A type not in the list gives -1 and so null, like the last entry.
            int index = BaseTypes.IndexOf(current);
            if (index < 0 || index + 1 >= BaseTypes.Count)
            {
                return null;
            }

            return BaseTypes[index + 1];
        }

        /// <summary>
        /// Gets previous base type definition
        /// </summary>
        public GeoAlienBaseTypeDef GetPrevBaseType(GeoAlienBaseTypeDef current)
        {
            int index = BaseTypes.IndexOf(current);
            // The first type or one missing from the list gives null; the second check can never
            // be true, since IndexOf stays below Count.
            if (index - 1 < 0 || index >= BaseTypes.Count)
            {
                return null;
            }

            return BaseTypes[index - 1];
        }

        /// <summary>
        /// How much to reduce haven attack counter after a failed attempt (0-1)
        /// </summary>
        [Tooltip("How much to reduce haven attack counter after a failed attempt (0-1)"), Range(0, 1)]
        public float FailedAttemptCounterPerc = 0.5f;
    }
}
