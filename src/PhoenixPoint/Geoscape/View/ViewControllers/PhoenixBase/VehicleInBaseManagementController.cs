/*
 * Shows one vehicle in the base management view as an icon and its ID number. A pointer click
 * forwards this controller to whatever OnClick delegate the owner set. Init must run first to set
 * Vehicle and the visuals.
 */
using System;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class VehicleInBaseManagementController : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
	{
		[LinkableUIAsset]
		public Image VehicleIcon;
		[LinkableUIAsset]
		public Text VehicleSuffix;

		public Action<VehicleInBaseManagementController> OnClick;

		public GeoVehicle Vehicle { get; private set; }

		public void Init(GeoVehicle vehicle)
		{
			Vehicle = vehicle;
			VehicleIcon.sprite = vehicle.Image;
			// Shows the numeric VehicleID as the suffix label.
			VehicleSuffix.text = vehicle.VehicleID.ToString();
        }

		public void OnPointerClick(PointerEventData eventData)
		{
			// No delegate set means the click is ignored.
			OnClick?.Invoke(this);
		}
	}
}
