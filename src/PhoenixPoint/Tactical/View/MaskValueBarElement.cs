/*
 * Draws a bar whose widths, in pixels, come from CurrentValue, MaxValue and PredictedChange, each
 * scaled by ValueMultiplier and then multiplied by the pip width. Awake anchors the container to
 * the left or right edge according to FillDirection and caches an optional LayoutElement. Callers
 * set the three non-serialized fields and then call UpdateValue, which sizes the empty, value and
 * mask rects and places the prediction overlay over the top end of the value part.
 */
using System;
using Base;
using Base.Utils.Maths;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
	public class MaskValueBarElement : MonoBehaviour
	{
		public RectTransform BarContainer;
		public RectTransform BarEmpty;
		public RectTransform BarMask;
		public RectTransform BarValue;
		public RectTransform BarPrediction;
		public Image BarPredictionImage;
		public Image PipImage;
		/// <summary>
		/// Pixels per unit of scaled value; a negative value means the pip sprite's own rect width
		/// is used instead.
		/// </summary>
		public int ValuePipWidth;
		public bool SendWidthToLayoutElement;
		public MaskValueBarElement.Direction FillDirection;
		[NonSerialized]
		public float CurrentValue;
		[NonSerialized]
		public float MaxValue;
		[NonSerialized]
		public float PredictedChange;
		private LayoutElement _layoutElement;
		public float ValueMultiplier = 1f;
		/// <summary>
		/// Reads and writes only the alpha of the prediction image and keeps its RGB, so the
		/// overlay's opacity can be driven on its own.
		/// </summary>
		public float FlashingValue
		{
			get
			{
				return this.BarPredictionImage.color.a;
			}
			set
			{
				Color color = this.BarPredictionImage.color;
				color.a = value;
				this.BarPredictionImage.color = color;
			}
		}
		private void Awake()
		{
			this.BarPrediction.gameObject.SetActive(false);
			if (this.FillDirection == MaskValueBarElement.Direction.Left)
			{
				this.BarContainer.anchorMin = new Vector2(1f, 0f);
				this.BarContainer.anchorMax = new Vector2(1f, 1f);
			}
			else
			{
				this.BarContainer.anchorMin = new Vector2(0f, 0f);
				this.BarContainer.anchorMax = new Vector2(0f, 1f);
				this.BarContainer.anchoredPosition = Utl.SetX(this.BarContainer.anchoredPosition, 0f);
			}
			if (this.SendWidthToLayoutElement)
			{
				this._layoutElement = base.GetComponent<LayoutElement>();
			}
		}
		public void UpdateValue()
		{
			float scaledValue = this.CurrentValue * this.ValueMultiplier;
			float scaledMax = this.MaxValue * this.ValueMultiplier;
			float scaledChange = this.PredictedChange * this.ValueMultiplier;
			// A zero scaled maximum hides the bar and returns before any sizing, so the rects keep
			// their previous widths.
			if (scaledMax.IsZero(1E-05f))
			{
				this.BarContainer.gameObject.SetActive(false);
				return;
			}
			this.BarContainer.gameObject.SetActive(true);
			int pipWidth = this.ValuePipWidth;
			if (pipWidth < 0)
			{
				pipWidth = (int)this.PipImage.sprite.rect.width;
			}
			if (this.FillDirection == MaskValueBarElement.Direction.Left)
			{
				// With Left fill the container is anchored to the right edge and shifted left by
				// the full width, e.g. max 5 and pip 10 give x = -50.
				this.BarContainer.anchoredPosition = Utl.SetX(this.BarContainer.anchoredPosition, -scaledMax * pipWidth);
			}
			this.BarEmpty.sizeDelta = Utl.SetX(this.BarEmpty.sizeDelta, scaledMax * pipWidth);
			this.BarValue.sizeDelta = Utl.SetX(this.BarValue.sizeDelta, scaledValue * pipWidth);
			// The mask is kept exactly as wide as the value rect.
			this.BarMask.sizeDelta = this.BarValue.sizeDelta;
			if (this.SendWidthToLayoutElement && this._layoutElement != null)
			{
				this._layoutElement.minWidth = scaledMax * pipWidth;
			}
			bool showPrediction = scaledChange > 0f;
			if (showPrediction != this.BarPrediction.gameObject.activeSelf)
			{
				this.BarPrediction.gameObject.SetActive(showPrediction);
			}
			if (showPrediction)
			{
				// The predicted part is clamped to the current value. Value 5, change 2, pip 10
				// gives start 30 and width 20; value 3, change 5 gives start 0 and width 30.
				float predictedPart = Global.Clamp(scaledChange, 0f, scaledValue);
				float predictionStart = (scaledValue - predictedPart) * pipWidth;
				float predictionWidth = predictedPart * pipWidth;
				this.BarPrediction.offsetMin = Utl.SetX(this.BarPrediction.offsetMin, predictionStart);
				this.BarPrediction.sizeDelta = Utl.SetX(this.BarPrediction.sizeDelta, predictionWidth);
			}
		}
		public enum Direction
		{
			Left,
			Right
		}
	}
}
