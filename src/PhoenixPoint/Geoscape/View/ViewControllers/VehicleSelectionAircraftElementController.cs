/*
 * List entry for one aircraft: SetItem sets its label and index, and a click raises
 * VehicleItemClicked with that index.
 */
using System;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers		
{
	public class VehicleSelectionAircraftElementController : MonoBehaviour
    {
		public Action<int> VehicleItemClicked;

		public PhoenixGeneralButton Button;

		/// <summary>
		/// Stays -1 until SetItem runs, so a click before then reports -1.
		/// </summary>
		private int _vehicleIndex = -1;

		public Text ItemText;

        private void Awake()
		{
			Button.BaseButton.onClick.AddListener(OnItemClicked);
		}

		public void SetItem(string vehicleName, int index)
		{
			ItemText.text = vehicleName;
			_vehicleIndex = index;
		}

		private void OnItemClicked()
		{
			if (VehicleItemClicked != null)
			{
				VehicleItemClicked(_vehicleIndex);
			}
		}
	}
}
