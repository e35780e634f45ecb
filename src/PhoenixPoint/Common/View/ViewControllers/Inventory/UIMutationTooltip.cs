/*
 * Mutation tooltip that fills its info panel from the hovered slot's mutation and fades in through
 * a coroutine. ShowStats stores the slot, builds the stat rows and panel, then starts FadeInCrt.
 * HideStats stops the fade and disables the canvas. OnEnable resets the alpha to 0 so each show
 * starts transparent.
 */
using System.Collections;
using PhoenixPoint.Geoscape.View.ViewModules;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public class UIMutationTooltip : UIItemTooltip
	{
		public void ShowStats(UIModuleMutationsSlot hoveredSlot)
		{
			this._hoveredSlot = hoveredSlot;
			var data = this.GetItemData(this._hoveredSlot.Mutation, null);
			this.SetupPanel(this._hoveredSlot.Mutation, this.InfoPanel, false);
			this.InfoPanel.LinkToData(data, false);
			this._fadeInCrt = this.FadeInCrt();
			base.StartCoroutine(this._fadeInCrt);
		}

		public void HideStats()
		{
			if (this._fadeInCrt != null)
			{
				base.StopCoroutine(this._fadeInCrt);
				this._fadeInCrt = null;
			}
			this._canvas.enabled = false;
		}

		private void OnEnable()
		{
			this._canvas = base.GetComponent<Canvas>();
			this._canvasGroup = base.GetComponent<CanvasGroup>();
			if (this._canvasGroup != null)
			{
				this._canvasGroup.alpha = 0f;
			}
		}

		private void OnDisable()
		{
			this._hoveredSlot = null;
			this._fadeInCrt = null;
		}

		private IEnumerator FadeInCrt()
		{
			if (!this._canvas.enabled)
			{
				this._canvas.enabled = true;
			}
			this._canvasGroup.alpha = 0f;
			// Unless the tooltip is static, it moves to the hovered slot, and layouts are rebuilt
			// at once so sizes are current before the offscreen check. The panel parent is then
			// shifted by the negated offset that ClipToBoundsExperimental returns.
			if (!this.IsStaticTooltip)
			{
				base.transform.position = this._hoveredSlot.transform.position;
				(this.RootLayoutGroup.transform.parent as RectTransform).anchoredPosition = Vector2.zero;
				GameObject canvasRoot = TTUtil.GetRootCanvas(this.RootLayoutGroup.gameObject);
				LayoutRebuilder.ForceRebuildLayoutImmediate(canvasRoot.transform as RectTransform);
				LayoutRebuilder.ForceRebuildLayoutImmediate(this.RootLayoutGroup.transform as RectTransform);
				this.RootLayoutGroup.transform.parent.localPosition = -TTUtil.ClipToBoundsExperimental(this.OffscreenCheckObject.transform as RectTransform, canvasRoot.transform as RectTransform, 100f);
			}
			// After the delay, alpha rises linearly: with a 0.5 s duration it is 0.5 after 0.25 s.
			// It is set to exactly 1 at the end, including when the duration is 0 and the loop
			// never runs.
			yield return new WaitForSeconds(this.FadeInDelay);
			float passedTime = 0f;
			while (passedTime < this.FadeInDuration)
			{
				float progress = passedTime / this.FadeInDuration;
				this._canvasGroup.alpha = progress;
				passedTime += Time.deltaTime;
				yield return null;
			}
			this._canvasGroup.alpha = 1f;
			// Clearing the handle leaves HideStats nothing to stop.
			this._fadeInCrt = null;
			yield break;
		}

		[Header("Hierarchy")]
		public RectTransform RootLayoutGroup;

		public RectTransform OffscreenCheckObject;

		public UIInventoryTooltipItemPanel InfoPanel;

		public bool IsStaticTooltip = true;

		private UIModuleMutationsSlot _hoveredSlot;

		private IEnumerator _fadeInCrt;
	}
}
