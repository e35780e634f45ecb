/*
 * Shows the detailed stats tooltip for a tactical item. ShowStats fills the info panel and starts
 * a fade-in coroutine, which places the tooltip at the given transform, rebuilds the layouts and
 * clips the tooltip to the screen before fading in. HideStats stops a pending fade and disables
 * the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using PhoenixPoint.Tactical.Entities.Equipments;
using PhoenixPoint.Common.Entities.GameTags;
using PhoenixPoint.Home.View.ViewControllers;
using PhoenixPoint.Common.View.ViewControllers.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers.Inventory
{
	/// <summary>
	/// A tooltip for items, that shows more information than the basic one.
	/// </summary>
	public class UITacItemTooltip : UIItemTooltip
	{
		[Header("Hierarchy")]
		public RectTransform RootLayoutGroup;

		public RectTransform OffscreenCheckObject;

		public UIInventoryTooltipItemPanel InfoPanel;
		private Transform _attachedTransform;

		private TacticalItem _displayedItem;
		private IEnumerator _fadeInCrt;

		#region Component Lifecycle

		/// <summary>
		/// The tooltip starts fully transparent whenever it is enabled.
		/// </summary>
		private void OnEnable()
		{
			_canvas = GetComponent<Canvas>();
			_canvasGroup = GetComponent<CanvasGroup>();
			if(_canvasGroup!=null)
				_canvasGroup.alpha = 0;
		}

		private void OnDisable()
		{
			_displayedItem = null;
			_attachedTransform = null;
			_fadeInCrt = null;
		}

		#endregion

		#region Main methods

		private IEnumerator FadeInCrt()
		{
			if(!_canvas.enabled)
				_canvas.enabled = true;

			_canvasGroup.alpha = 0;
			// The layouts are rebuilt before clipping, so the clip check measures the new content
			// size; the clip result is negated and becomes the local position of the layout's
			// parent.
			transform.position = _attachedTransform.position;
			(RootLayoutGroup.transform.parent as RectTransform).anchoredPosition = Vector3.zero;

			var rootCanvas = TTUtil.GetRootCanvas(RootLayoutGroup.gameObject);
			LayoutRebuilder.ForceRebuildLayoutImmediate(rootCanvas.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(RootLayoutGroup.transform as RectTransform);
			RootLayoutGroup.transform.parent.localPosition = -TTUtil.ClipToBoundsExperimental(OffscreenCheckObject.transform as RectTransform, rootCanvas.transform as RectTransform, 100f);

			yield return new WaitForSeconds(FadeInDelay);

			var passedTime = 0f;

			// Alpha rises linearly as passedTime / FadeInDuration; for example, with a duration of
			// 0.5, alpha is 0.2 after 0.1 seconds. The loop stops before reaching 1, so alpha is
			// set to 1 afterwards, and a zero duration skips the loop entirely.
			while (passedTime < FadeInDuration)
			{
				var progress = passedTime / FadeInDuration;
				_canvasGroup.alpha = progress;

				passedTime += Time.deltaTime;

				yield return null;
			}

			_canvasGroup.alpha = 1;
			// Clearing the reference tells HideStats there is no fade left to stop.
			_fadeInCrt = null;
		}

		/// <summary>
		/// Fills out all the required data and starts fading in.
		/// </summary>
		public void ShowStats(TacticalItem displayedItem, Transform attachedTransform, bool isSoldierProficient)
		{
			_displayedItem = displayedItem;
			_attachedTransform = attachedTransform;

			var itemData = GetItemData(_displayedItem.ItemDef);
			SetupPanel(_displayedItem.ItemDef, InfoPanel, isSoldierProficient);
			InfoPanel.LinkToData(itemData, false);

			// The enumerator is kept so HideStats can stop this exact coroutine.
			_fadeInCrt = FadeInCrt();
			StartCoroutine(_fadeInCrt);
		}

		/// <summary>
		/// Closes the canvas component, effectively hiding the tooltip.
		/// Also, stops the FadeIn coroutine, so stats won't display just after the tooltip disappears.
		/// </summary>
		public void HideStats()
		{
			if (_fadeInCrt != null)
			{
				StopCoroutine(_fadeInCrt);
				_fadeInCrt = null;
			}

			_canvas.enabled = false;
		}
		#endregion
	}
}
