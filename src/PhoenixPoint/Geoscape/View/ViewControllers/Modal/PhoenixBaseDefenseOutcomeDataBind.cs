/*
 * Fills the Phoenix base defense outcome modal from the GeoPhoenixBaseDefenseMission in the passed
 * modal's Data. It shows the base name, a random background when images are configured, and the
 * mission reward when a rewards controller is assigned. A _shown flag, reset by the hide event,
 * makes repeat show calls do nothing until the modal hides.
 */
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class PhoenixBaseDefenseOutcomeDataBind : MonoBehaviour, IModalHandler
	{
		public TopBarController TopBar;

		public RewardsController Rewards;

		public Image Background;

		public Sprite[] BackgroundImages;

		private bool _shown;

		private global::PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		public void ModalShowHandler(global::PhoenixPoint.Common.View.ViewControllers.UIModal modal)
		{
			if (_shown)
			{
				return;
			}
			if ((UnityEngine.Object)_modal == (UnityEngine.Object)null)
			{
				// The modal comes from the argument rather than from GetComponent, and hide is
				// subscribed only once.
				_modal = modal;
				_modal.OnModalHide += ModalHideHandler;
			}
			_shown = true;
			GeoPhoenixBaseDefenseMission geoPhoenixBaseDefenseMission = (GeoPhoenixBaseDefenseMission)modal.Data;
			TopBar.Subtitle.text = geoPhoenixBaseDefenseMission.Site.LocalizedSiteName;
			if (BackgroundImages != null && BackgroundImages.Length != 0)
			{
				Background.sprite = global::Base.UnityUtil.GetRandomElement(BackgroundImages);
			}
			if ((UnityEngine.Object)Rewards != (UnityEngine.Object)null)
			{
				Rewards.SetReward(geoPhoenixBaseDefenseMission.Reward);
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}
	}
}
