/*
 * Geoscape view definition asset, created from the Defs/View menu.
 */
using Base.View;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    [CreateAssetMenu(fileName = "GeoscapeViewDef", menuName = "Defs/View/GeoscapeViewDef")]
    public class GeoscapeViewDef : GameViewDef
    {
    }
}
