/*
 * Fills the ambush outcome modal with a random background from its sprite list and, if a
 * RewardsController is linked, the mission's reward. It lazily hooks the modal's hide event and
 * uses _shown so that repeat shows do nothing until a hide.
 */
using Base;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Missions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class AmbushOutcomeDataBind : MonoBehaviour, IModalHandler
	{
		public Sprite[] BackgroundImages;
		public Image Background;
		public RewardsController Rewards;

		private bool _shown;
		private UIModal _modal;

		public void ModalShowHandler(UIModal modal)
		{
			if (_shown)
				return;

			_shown = true;

			if (_modal == null)
			{
				_modal = modal;
				_modal.OnModalHide += ModalHideHandler;
			}

			// Data must be a GeoAmbushMission whenever Rewards is linked, or reading Reward fails.
			GeoAmbushMission mission = modal.Data as GeoAmbushMission;

			// Background Image

			if (BackgroundImages != null)
			{
				Sprite bgImage = BackgroundImages.GetRandomElement();
				if (bgImage != null)
				{
					Background.sprite = bgImage;
				}
			}

			if (Rewards != null)
			{
				Rewards.SetReward(mission.Reward);
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}
	}
}
