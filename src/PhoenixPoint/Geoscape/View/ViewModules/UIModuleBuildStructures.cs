/*
 * Switches a build-structures panel between aircraft and base hint groups and passes its refill
 * toggle's state to subscribers. Awake links the toggle's change event to a handler that invokes
 * ConsiderRefillStationValueChanged, so clicks and ConsiderRefillStationToggle both reach
 * listeners.
 */
using System;
using Base.UI;
using PhoenixPoint.Geoscape.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewModules;

[Serializable]
public class UIModuleBuildStructures : UIModuleBehavior
{
	[Header("Linkable objects")]
	[LinkableUIAsset]
	public Toggle ConsiderRefillButton;

	[LinkableUIAsset]
	public GameObject BaseHintsGroup;

	[LinkableUIAsset]
	public GameObject AircraftHintsGroup;

	[LinkableUIAsset]
	public GameObject RefuelLegendGroup;

	[LinkableUIAsset]
	public GameObject DisallowButtonGroup;

	private string _createRefillStationText;

	private string _createRadarStationText;

	public Action<bool> ConsiderRefillStationValueChanged;

	public GeoscapeViewContext Context;

	private void Awake()
	{
		ConsiderRefillButton.onValueChanged.AddListener(OnConsiderRefillChanged);
	}

	public void ConsiderRefillStationToggle()
	{
		// Setting isOn to a new value raises onValueChanged, which reaches OnConsiderRefillChanged
		// only once Awake has added the listener.
		ConsiderRefillButton.isOn = !ConsiderRefillButton.isOn;
	}

	public void SwitchToVehicleHints()
	{
		// When GeoNavComponent.InfFuel is set, the disallow button and refuel legend are hidden;
		// otherwise both are shown.
		if (GeoNavComponent.InfFuel)
		{
			DisallowButtonGroup.gameObject.SetActive(value: false);
			RefuelLegendGroup.gameObject.SetActive(value: false);
		}
		else
		{
			DisallowButtonGroup.gameObject.SetActive(value: true);
			RefuelLegendGroup.gameObject.SetActive(value: true);
		}
		AircraftHintsGroup.gameObject.SetActive(value: true);
		BaseHintsGroup.gameObject.SetActive(value: false);
	}

	public void SwitchToBaseHints()
	{
		DisallowButtonGroup.gameObject.SetActive(value: false);
		RefuelLegendGroup.gameObject.SetActive(value: false);
		AircraftHintsGroup.gameObject.SetActive(value: false);
		BaseHintsGroup.gameObject.SetActive(value: true);
	}

	private void OnConsiderRefillChanged(bool on)
	{
		// If nothing has subscribed, the new value is dropped.
		ConsiderRefillStationValueChanged?.Invoke(on);
	}
}
