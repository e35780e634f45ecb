/*
 * Roster row with a deployment check box: a click raises EnrollmentChanged with the row, and
 * RefreshCheckVisuals shows the check icon only while EnrollForDeployment is true.
 */
using System;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Roster
{
    public class GeoRosterDeploymentItem : GeoRosterItem
    {
		public Action<GeoRosterDeploymentItem> EnrollmentChanged;

		public PhoenixGeneralButton CheckButton;

		public bool EnrollForDeployment;

		private UIButtonIconController _visuals;
		private void Awake()
		{
			CheckButton.PointerClicked += OnCheckButtonClicked;
		}

		public void RefreshCheckVisuals()
		{
			if(_visuals == null)
			{
				_visuals = CheckButton.GetComponent<UIButtonIconController>();
			}

			_visuals.Icon.gameObject.SetActive(EnrollForDeployment);
		}

		/// <summary>
		/// The click leaves EnrollForDeployment as it is; it changes only if a subscriber sets it,
		/// and the icon only after RefreshCheckVisuals.
		/// </summary>
		private void OnCheckButtonClicked()
		{
			if (EnrollmentChanged != null)
			{
				EnrollmentChanged(this);
			}
		}
	}
}
