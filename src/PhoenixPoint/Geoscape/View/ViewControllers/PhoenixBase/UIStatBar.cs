/*
 * Sizes a current-value bar and a reserved-value bar by setting each bar's right anchor to a
 * fraction of its parent's width. The fraction comes either directly or from value divided by max.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class UIStatBar : MonoBehaviour
	{
		public Image CurrentValueBar;
		public RectTransform CurrentValueBarTransform;

        public Image ReservedValueBar;
		public RectTransform ReservedValueBarTransform;

        public RectTransform BackgroundTransform;

		[Range(0f, 1f)]
		public float currentValuePercent;

		[Range(0f, 1f)]
		public float reservedValuePercent;

		public void SetValuePercent(float current, float reserved)
        {
			// A fraction of 0.4 sets anchorMax.x to 0.4, putting the bar's right edge 40% across
			// the parent. The y of 1 keeps full height.
			this.CurrentValueBarTransform.anchorMax = new Vector2(current, 1f);
			this.ReservedValueBarTransform.anchorMax = new Vector2(reserved, 1f);
		}

		public void SetValuePercent(float current)
        {
			this.CurrentValueBarTransform.anchorMax = new Vector2(current, 1f);
		}

		public void SetValue(float current, float max, float reserved, float maxReserved)
		{
			// With current 30 and max 120, the bar gets 0.25. The result is not clamped, so a
			// value above max overshoots past 1. A max of 0 yields infinity or NaN.
			current = current / max;
			reserved = reserved / maxReserved;

			this.CurrentValueBarTransform.anchorMax = new Vector2(current, 1f);
			this.ReservedValueBarTransform.anchorMax = new Vector2(reserved, 1f);
		}

		public void SetValue(float current, float max)
		{
			current = current / max;

			this.CurrentValueBarTransform.anchorMax = new Vector2(current, 1f);
		}
	}
}
