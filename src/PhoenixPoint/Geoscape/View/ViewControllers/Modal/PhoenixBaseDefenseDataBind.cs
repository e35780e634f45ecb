/*
 * Fills the Phoenix base defense brief when the parent UIModal raises its show event, reading a
 * GeoPhoenixBaseDefenseMission from the modal's Data. It sets a random background, the shared
 * mission panel and the base name. It then builds the warning text from the enemy faction's mapped
 * name.
 */
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	[RequireComponent(typeof(global::PhoenixPoint.Common.View.ViewControllers.UIModal))]
	public class PhoenixBaseDefenseDataBind : MonoBehaviour
	{
		public ModalCommonResources Resources;

		public CommonMissionDataController CommonMissionData;

		public TopBarController TopBar;

		public PhoenixBaseWarningController Warning;

		public global::Base.UI.LocalizedTextBind WarningText;

		public Image Background;

		public Sprite[] BackgroundImages;

		private global::PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		/// <summary>
		/// The modal is found among the parents and the show handler is subscribed here, so the
		/// handler runs on each show after this component awakes.
		/// </summary>
		private void Awake()
		{
			_modal = GetComponentInParent<global::PhoenixPoint.Common.View.ViewControllers.UIModal>();
			_modal.OnModalShow += ModalShowHandler;
		}

		private void ModalShowHandler()
		{
			GeoPhoenixBaseDefenseMission geoPhoenixBaseDefenseMission = (GeoPhoenixBaseDefenseMission)_modal.Data;
			// With no images configured, the background keeps its current sprite.
			if (BackgroundImages != null && BackgroundImages.Length != 0)
			{
				Background.sprite = global::Base.UnityUtil.GetRandomElement(BackgroundImages);
			}
			CommonMissionData.SetData(Resources, geoPhoenixBaseDefenseMission);
			TopBar.Subtitle.text = geoPhoenixBaseDefenseMission.Site.SiteName.Localize();
			// GetFactionInfo throws if the enemy faction has no FactionInfoMapping.
			FactionInfoMapping factionInfo = Resources.GetFactionInfo(geoPhoenixBaseDefenseMission.GetEnemyFaction());
			Warning.SetWarning(WarningText, factionInfo.Name, geoPhoenixBaseDefenseMission.Site.SiteName);
		}
	}
}
