/*
 * Fills the alien-base mission outcome modal. It picks victory or defeat backgrounds, heading and
 * description from the base type's resource entry, then fills the diplomacy changes and the
 * optional rewards. It subscribes to the modal's hide event lazily on the first show. The _shown
 * flag blocks repeat fills until a hide.
 */
using System.Linq;
using Base;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class AlienBaseOutcomeDataBind : MonoBehaviour, IModalHandler
	{
		public ModalCommonResources CommonResources;
		public TopBarController TopBar;
		public Image Background;
		public DescriptionController Description;
		public RewardsController Rewards;
		public AttitudeChangeController Attitude;

		private bool _shown;
		private UIModal _modal;

		public void ModalShowHandler(UIModal modal)
		{
			if (_shown)
				return;

			_shown = true;

			// Subscribes once, on the first show, because this class has no Awake to hook the
			// modal earlier.
			if (_modal == null)
			{
				_modal = modal;
				_modal.OnModalHide += ModalHideHandler;
			}

			GeoAlienBaseMission mission = modal.Data as GeoAlienBaseMission;

			var info = CommonResources.AlienBaseResources.First(al => al.AlienBaseType == mission.AlienBase.AlienBaseTypeDef);

			// Only a Won state for the viewer faction's PP faction def counts as victory. Any
			// other result state selects the defeat assets.
			bool victory = mission.Result.GetResultByFacionDef(mission.Site.GeoLevel.ViewerFaction.Def.PPFactionDef).State == TacFactionState.Won;

			// Background Image

			var backgrounImages = victory ? info.VictoryBackgroundImages : info.DefeatBackgroundImages;
			// A null image list keeps whatever sprite the Background already has. So does a null
			// random pick.
			if (backgrounImages != null)
			{
				Sprite bgImage = backgrounImages.GetRandomElement();
				if (bgImage != null)
				{
					Background.sprite = bgImage;
				}
			}

			// Headline

			var heading = victory ? info.VictoryHeadingText : info.DefeatHeadingText;

			TopBar.Title.text = heading.Localize();
			TopBar.Subtitle.text = "";

			TopBar.Icon.sprite = info.Icon;

			// Description

			var description = victory ? info.VictoryDescriptionText : info.DefeatDescriptionText;

			Description.Description.text = description.Localize();

			// Diplomacy changes are passed without a null check, so mission.Reward must be set.
			Attitude.SetAttitudes(mission.Reward.Diplomacy);

			// Rewards is optional in the layout. Without it, only the attitude changes show.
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
