/*
 * Shows a tooltip for an inventory item and fades it in beside a given transform. ShowStats fills
 * the info panel from the item definition, activates the object if needed and starts a coroutine.
 * The coroutine places the tooltip, rebuilds layout, shifts it by TTUtil's clip offset, waits,
 * then raises alpha over time. HideStats stops any running fade and turns off only the canvas, so
 * the object stays active for the next show.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using SETUtil.Common;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Inventory
{
	public class UIGeoItemTooltip : UIItemTooltip
	{
		[Header("Hierarchy")]
		public RectTransform RootLayoutGroup;
		public RectTransform OffscreenCheckObject;
		public UIInventoryTooltipItemPanel InfoPanel;

		private Transform _attachedTransform = null;
		private Entities.GeoItem _displayedItem;

		private IEnumerator _fadeInCrt;

		/// <summary>
		/// Caches the canvas and group and starts transparent, so activation does not flash the
		/// tooltip.
		/// </summary>
		private void OnEnable()
		{
			_canvas = GetComponent<Canvas>();
			_canvasGroup = GetComponent<CanvasGroup>();
			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = 0f;
			}
		}

		private void OnDisable()
		{
			_displayedItem = null;
			_attachedTransform = null;
			_fadeInCrt = null;
		}

		private IEnumerator FadeInCrt()
		{
			if (!_canvas.enabled)
			{
				_canvas.enabled = true;
			}
			_canvasGroup.alpha = 0f;
			this.transform.position = _attachedTransform.position;
			(RootLayoutGroup.transform.parent as RectTransform).anchoredPosition = Vector2.zero;
			var canvasGO = TTUtil.GetRootCanvas(RootLayoutGroup.gameObject);
			// Layout is rebuilt first, so the clip check below measures the current size and not a
			// stale one.
			LayoutRebuilder.ForceRebuildLayoutImmediate(canvasGO.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(RootLayoutGroup.transform as RectTransform);
			var rootLayoutGroupParent = RootLayoutGroup.transform.parent;
			// The parent's anchored position was reset to zero above, so the offset is applied
			// from a clean start.
			rootLayoutGroupParent.localPosition = -TTUtil.ClipToBoundsExperimental(OffscreenCheckObject.transform as RectTransform, canvasGO.transform as RectTransform, 100f);

			yield return new WaitForSeconds(FadeInDelay);

			float passedTime = 0f;
			while (passedTime < FadeInDuration)
			{
				// Alpha grows linearly; with FadeInDuration 0.5, after 0.25 seconds alpha is 0.5.
				float v = passedTime / FadeInDuration;
				_canvasGroup.alpha = v;
				passedTime += Time.deltaTime;
				yield return null;
			}
			_canvasGroup.alpha = 1f;
			_fadeInCrt = null;
		}

		public void ShowStats(Entities.GeoItem displayedItem, Transform attachedTransform)
		{
			_displayedItem = displayedItem;
			_attachedTransform = attachedTransform;

			//Items Data
			var info = GetItemData(_displayedItem.ItemDef, null);
			foreach (var item in info)
			{
			}
			SetupPanel(_displayedItem.ItemDef, InfoPanel);
			InfoPanel.LinkToData(info, false);


			//Visuals
			_fadeInCrt = FadeInCrt();
			// StartCoroutine needs an active GameObject, so an inactive tooltip is made
			// transparent and enabled first.
			if (!gameObject.activeSelf)
			{
				if (_canvasGroup == null)
				{
					_canvasGroup = GetComponent<CanvasGroup>();
				}
				_canvasGroup.alpha = 0f;
				this.gameObject.SetActive(true);
			}
			StartCoroutine(_fadeInCrt);
		}

		public void HideStats()
		{
			if (_fadeInCrt != null)
			{
				StopCoroutine(_fadeInCrt);
				_fadeInCrt = null;
			}
			// Only the canvas is disabled; FadeInCrt enables it again on the next ShowStats.
			_canvas.enabled = false;
		}
	}
}
