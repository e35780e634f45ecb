/*
 * Sizes a square crosshair to the on-screen footprint of a target cone's base, never going below a
 * minimum size.
 */
using Base.Utils.Maths;
using UnityEngine;
using UnityTools;
using UnityTools.UI.QuasaTra;

namespace PhoenixPoint.Tactical.View
{
    public class UICrosshairResizer : MonoBehaviour
    {
        public float MinimumCrosshairSize = 100;

        public void ResetCrosshairSize()
        {
            RunUtil.SetSizeDelta(gameObject.transform as RectTransform, new Vector2(MinimumCrosshairSize, MinimumCrosshairSize));
        }

        public void UpdateCrosshairSize(Cone coneToTarget, Camera camera)
        {
            Vector3 screenBaseCenter = camera.WorldToScreenPoint(coneToTarget.BaseCenter);
            Vector3 screenBaseUp = camera.WorldToScreenPoint(coneToTarget.BaseCenter + coneToTarget.Up * coneToTarget.Radius);
            Vector3 screenBaseRight = camera.WorldToScreenPoint(coneToTarget.BaseCenter + coneToTarget.Right * coneToTarget.Radius);

            // Each world point at one radius along the cone's up and right axes is projected to
            // the screen, and its pixel distance from the projected center is multiplied by 4. For
            // example, a 30-pixel radius gives a size of 120.
            float screenPointRadiusUp = (screenBaseUp - screenBaseCenter).magnitude * 4;
            float screenPointRadiusRight = (screenBaseRight - screenBaseCenter).magnitude * 4;

            // pick larger dimension
            float size = Mathf.Max(screenPointRadiusUp, screenPointRadiusRight, MinimumCrosshairSize);

            RunUtil.SetSizeDelta(gameObject.transform as RectTransform, new Vector2(size, size));
        }
    }
}
