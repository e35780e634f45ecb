/*
 * Fills the ambush mission briefing modal with a random background from its own sprite list and
 * the shared mission stats, then plays the show sound if one is set. The modal's hide event is
 * hooked on the first show, and _shown blocks refills until a hide resets it.
 */
using Base;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities.Missions;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class AmbushDataBind : MonoBehaviour, IModalHandler
	{
		public CommonMissionDataController CommonMissionData;
		public ModalCommonResources CommonResources;
		public Sprite[] BackgroundImages;
		public Image Background;

		[Header("Sounds")]
		public AK.Wwise.Event ShowSound;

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

			// Data must be a GeoAmbushMission, because the cast result is passed on unchecked.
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

			// For an ambush, CommonMissionDataController hides the enemy row and shows light
			// conditions.
			CommonMissionData.SetData(CommonResources, mission);

			if (ShowSound.IsValid())
			{
				ShowSound.Post(this.gameObject);
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}
	}
}
