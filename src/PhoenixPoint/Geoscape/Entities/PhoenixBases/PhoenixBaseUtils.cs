using PhoenixPoint.Common.Core;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities.PhoenixBases
{
    /// <summary>
    /// Grid arithmetic of the base layout. Each rotation step turns a quarter clockwise, so the
    /// bottom direction (0, -1) turned by Rot90 points left, by Rot180 up and by Rot270 right.
    /// </summary>
    public static class PhoenixBaseUtils
    {
        public static Vector2Int Rotate(Vector2Int offset, PhoenixBaseLayoutRotation rotation)
        {
            switch (rotation)
            {
                case PhoenixBaseLayoutRotation.Rot90:
                    return new Vector2Int(offset.y, -offset.x);
                case PhoenixBaseLayoutRotation.Rot180:
                    return new Vector2Int(-offset.x, -offset.y);
                case PhoenixBaseLayoutRotation.Rot270:
                    return new Vector2Int(-offset.y, offset.x);
                default:
                    return offset;
            }
        }

        public static Vector2 Rotate(Vector2 offset, PhoenixBaseLayoutRotation rotation)
        {
            switch (rotation)
            {
                case PhoenixBaseLayoutRotation.Rot90:
                    return new Vector2(offset.y, -offset.x);
                case PhoenixBaseLayoutRotation.Rot180:
                    return new Vector2(-offset.x, -offset.y);
                case PhoenixBaseLayoutRotation.Rot270:
                    return new Vector2(-offset.y, offset.x);
                default:
                    return offset;
            }
        }

        /// <summary>
        /// The grid tile that a facility's own tile covers once the facility stands at position
        /// with the given rotation.
        /// </summary>
        public static Vector2Int GetActualGridPosition(Vector2Int position, Vector2Int tile, PhoenixBaseLayoutRotation rotation)
        {
            return position + Rotate(tile, rotation);
        }
    }
}
