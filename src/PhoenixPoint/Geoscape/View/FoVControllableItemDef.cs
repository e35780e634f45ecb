/*
 * Field-of-view thresholds read by FovControllableBehavior to hide an item or blend it toward
 * facing the camera. That behavior acts on InvisibleOverFov and BillboardStartFov only when they
 * are above zero.
 */
using Base.Defs;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View
{
    [CreateAssetMenu(fileName = "FoVControllableItemDef", menuName = "Defs/Phoenix/FoVControllableItemDef", order = 999)]
    public class FoVControllableItemDef : BaseDef
    {
        [Header("Hides the element entirely when the FoV is over this value, -1 means always visible")]
        public float InvisibleOverFov = -1f;

        [Header("when the FoV increases over this value the rotation changes closer to a billboard, -1 means not enabled")]
        public float BillboardStartFov = -1f;

        [Header("when the FoV increases over this value the rotation is entirely a billboard, -1 means not enabled")]
        public float BillboardFullFov = -1f;
    }
}
