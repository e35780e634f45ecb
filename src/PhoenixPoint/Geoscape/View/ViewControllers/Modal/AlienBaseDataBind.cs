/*
 * Fills the alien-base mission briefing modal with shared mission stats, a random background, and
 * the heading, icon and objectives text for the base's type, then plays an optional show sound.
 * Awake subscribes to the parent UIModal's show and hide events. The _shown flag turns repeated
 * show calls into no-ops until a hide clears it.
 */
using System.Linq;
using Base;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class AlienBaseDataBind : MonoBehaviour, IModalHandler
	{
		public ModalCommonResources CommonResources;
		public CommonMissionDataController CommonMissionData;
		public TopBarController TopBar;
		public ObjectivesController Objectives;
		public Image Background;

		[Header("Sounds")]
		public AK.Wwise.Event ShowSound;

		/// <summary>
		/// Set on the first show and cleared only by ModalHideHandler, so the panel is filled once
		/// per opening.
		/// </summary>
		private bool _shown;
		private UIModal _modal;

		private void Awake()
		{
			// The UIModal must sit on this object or an ancestor, or the two subscriptions below
			// fail.
			_modal = GetComponentInParent<UIModal>();
			_modal.OnModalShow += ModalShowHandler;
			_modal.OnModalHide += ModalHideHandler;
		}

		private void ModalShowHandler()
		{
			// Adapts the parameterless show event to the IModalHandler overload by passing the
			// cached modal.
			ModalShowHandler(_modal);
		}

		public void ModalShowHandler(UIModal modal)
		{
			if (_shown)
				return;

			_shown = true;

			// modal.Data must be a GeoAlienBaseMission, because mission is dereferenced without a
			// null check.
			GeoAlienBaseMission mission = modal.Data as GeoAlienBaseMission;

			CommonMissionData.SetData(CommonResources, mission);

			// First throws if no resource entry has this base's type def, so every alien base type
			// needs a mapping.
			var info = CommonResources.AlienBaseResources.First(al => al.AlienBaseType == mission.AlienBase.AlienBaseTypeDef);

			// Background Image

			if (info.BriefBackgroundImages != null)
			{
				Sprite bgImage = info.BriefBackgroundImages.GetRandomElement();
				if (bgImage != null)
				{
					Background.sprite = bgImage;
				}
			}

			// Headline

			TopBar.Title.text = info.BriefHeadingText.Localize();
			// Cleared explicitly so no subtitle left from an earlier use remains.
			TopBar.Subtitle.text = "";

			TopBar.Icon.sprite = info.Icon;

			Objectives.Objectives.text = info.BriefObjectivesText.Localize();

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
