/*
 * Wires a base entry's locate and deploy buttons in Awake, so each click raises the matching
 * callback with the Site field that the owner sets. Site is passed exactly as it is, even when it
 * has not been set.
 */
using System;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
	public class GeoDeployAssetBaseElementController : MonoBehaviour
	{
		private void Awake()
		{
			LocateButton.BaseButton.onClick.AddListener(OnLocateButtonClicked);
			DeployInBaseButton.BaseButton.onClick.AddListener(OnDeployInBaseButtonClicked);
		}

		private void OnLocateButtonClicked()
		{
			this.LocateSiteClicked?.Invoke(Site);
		}

		private void OnDeployInBaseButtonClicked()
		{
			this.DeployInBaseClicked?.Invoke(Site);
		}

		public Action<GeoSite> LocateSiteClicked;

		public Action<GeoSite> DeployInBaseClicked;

		public PhoenixGeneralButton LocateButton;

		public PhoenixGeneralButton DeployInBaseButton;

		public Text BaseLabelText;

		public GeoSite Site;
	}
}
