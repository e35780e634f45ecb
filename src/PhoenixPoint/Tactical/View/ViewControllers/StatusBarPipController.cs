/*
 * Shows one pip as full with a colour, empty, or full with a hatched overlay, and lets callers
 * animate the overlay alpha and fade the fill colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class StatusBarPipController : MonoBehaviour
    {
        public GameObject FullContainer;
        public GameObject HatchedContainer;


        /// <summary>
        /// Hides the hatch and tints the fill image.
        /// </summary>
        public void SetFull(Color color)
        {
            FullContainer.SetActive(true);
            HatchedContainer.SetActive(false);
            FullContainer.GetComponent<Image>().color = color;
        }

        /// <summary>
        /// Hides both images.
        /// </summary>
        public void SetEmpty()
        {
            FullContainer.SetActive(false);
            HatchedContainer.SetActive(false);
        }

        public void SetHatched()
        {
            FullContainer.SetActive(true);
            HatchedContainer.SetActive(true);
        }

        /// <summary>
        /// Only alpha changes; the hatch keeps its RGB.
        /// </summary>
        public void UpdateHatchedAlpha(float alpha)
        {
            var hatch = HatchedContainer.GetComponent<Image>();
            hatch.color = new Color(hatch.color.r, hatch.color.g, hatch.color.b, alpha);
        }

        /// <summary>
        /// Color.Lerp clamps the coefficient to 0..1; 0.5 gives the midpoint colour.
        /// </summary>
        public void UpdateFullColor(Color fromColor, Color toColor, float lerpCoef)
        {
            FullContainer.GetComponent<Image>().color = Color.Lerp(fromColor, toColor, lerpCoef);
        }
    }
}
