/*
 * Fills the scavenging outcome modal by picking a random background and passing the mission's
 * reward to the RewardsController. The modal passes itself in on show, the hide handler is
 * subscribed only on the first show, and _shown ignores repeat shows until a hide.
 */
using Base;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class ScavengeOutcomeDataBind : MonoBehaviour, IModalHandler
	{
		public Sprite[] BackgroundImages;

		public Image Background;

		public RewardsController Rewards;

		private bool _shown;

		private PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		public void ModalShowHandler(PhoenixPoint.Common.View.ViewControllers.UIModal modal)
		{
			if (!_shown)
			{
				_shown = true;
				if (_modal == null)
				{
					_modal = modal;
					_modal.OnModalHide += ModalHideHandler;
				}
				PhoenixPoint.Geoscape.Entities.GeoScavengingMission geoScavengingMission = (PhoenixPoint.Geoscape.Entities.GeoScavengingMission)modal.Data;
				if (BackgroundImages != null)
				{
					// Picked at random, unlike the briefing's seeded choice, so the background can
					// change each time the outcome opens.
					Sprite randomElement = UnityUtil.GetRandomElement(BackgroundImages);
					if (randomElement != null)
					{
						Background.sprite = randomElement;
					}
				}
				if (Rewards != null)
				{
					Rewards.SetReward(geoScavengingMission.Reward);
				}
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}
	}
}
