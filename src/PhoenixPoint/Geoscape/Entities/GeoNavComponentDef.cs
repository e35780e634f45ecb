/*
 * Adds no fields to NavigationComponentDef; it only gives the type its own asset menu entry.
 */
using Base.Entities;
using UnityEngine;

namespace PhoenixPoint.Geoscape.Entities
{
    [CreateAssetMenu(fileName = "GeoNavComponentDef", menuName = "Defs/Entities/GeoNavComponentDef")]
    public class GeoNavComponentDef : NavigationComponentDef
    {
    }
}
