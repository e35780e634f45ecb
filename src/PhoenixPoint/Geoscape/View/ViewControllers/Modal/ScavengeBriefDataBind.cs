/*
 * Fills the scavenging mission briefing when its parent modal opens: a background picked from the
 * site's seed, the shared mission details, a mist warning and an optional sound. Awake hooks the
 * modal's show and hide events, and the _shown flag makes repeated show events do nothing until a
 * hide resets it.
 */
using System;
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[RequireComponent(typeof(PhoenixPoint.Common.View.ViewControllers.UIModal))]
	public class ScavengeBriefDataBind : MonoBehaviour
	{
		public CommonMissionDataController CommonMissionData;

		public Sprite[] BackgroundImages;

		public Image Background;

		public ModalCommonResources CommonResources;

		public GameObject MistWarning;

		[Header("Sounds")]
		public AK.Wwise.Event ShowSound;

		private bool _shown;

		private PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		private void Awake()
		{
			_modal = GetComponentInParent<PhoenixPoint.Common.View.ViewControllers.UIModal>();
			_modal.OnModalShow += ModalShowHandler;
			_modal.OnModalHide += ModalHideHandler;
		}

		private void ModalShowHandler()
		{
			if (_shown)
			{
				return;
			}
			_shown = true;
			// The modal's data has to be a GeoMission; any other type makes this cast throw.
			PhoenixPoint.Geoscape.Entities.GeoMission geoMission = (PhoenixPoint.Geoscape.Entities.GeoMission)_modal.Data;
			if (BackgroundImages != null)
			{
				Sprite backgroundImage = GetBackgroundImage(geoMission);
				if (backgroundImage != null)
				{
					Background.sprite = backgroundImage;
				}
			}
			CommonMissionData.SetData(CommonResources, geoMission);
			MistWarning.SetActive(geoMission.Site.IsInMist);
			if (ShowSound.IsValid())
			{
				ShowSound.Post(base.gameObject);
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}

		private Sprite GetBackgroundImage(PhoenixPoint.Geoscape.Entities.GeoMission mission)
		{
			int imageCount = BackgroundImages.Length;
			if (imageCount > 0)
			{
				// The site's seed keeps the choice the same each time that site's briefing opens;
				// for example, seed -7 with 3 images gives 7 % 3 = 1. An empty array returns null,
				// which keeps the current sprite.
				int imageIndex = Math.Abs(mission.Site.RandomSeed) % imageCount;
				return BackgroundImages[imageIndex];
			}
			return null;
		}
	}
}
