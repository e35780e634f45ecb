/*
 * Shows one of several sub-panels inside an alien base mission modal, chosen by the base type of
 * the mission in the modal's data. Awake finds the parent UIModal and subscribes to its show and
 * hide events. On show, every listed sub-panel is hidden and the entry whose AlienBaseDef equals
 * the base's type def is activated; if that panel has its own IModalHandler, it is passed the
 * modal. On hide, the chosen panel is deactivated.
 */
using System;
using System.Collections.Generic;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Geoscape.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal;

public class GeoAlienBaseVariant : MonoBehaviour, IModalHandler
{
	[Serializable]
	public class AlienBaseModalVariant
	{
		public GeoAlienBaseTypeDef AlienBaseDef;

		public GameObject SubModal;
	}

	public List<AlienBaseModalVariant> AlienBaseSubModals;

	private bool _shown;

	private UIModal _modal;

	private GameObject _subModalObject;

	public void Awake()
	{
		_modal = GetComponentInParent<UIModal>();
		_modal.OnModalShow += ModalShowHandler;
		_modal.OnModalHide += ModalHideHandler;
	}

	private void ModalShowHandler()
	{
		if (!_shown)
		{
			_shown = true;
			GeoAlienBaseMission alienBaseMission = _modal.Data as GeoAlienBaseMission;
			AlienBaseSubModals.ForEach(delegate(AlienBaseModalVariant p)
			{
				p.SubModal?.SetActive(value: false);
			});
			// If the mission has no alien base, the comparison is against null, so only an entry
			// with no AlienBaseDef set would match.
			AlienBaseModalVariant alienBaseModalVariant = AlienBaseSubModals.Find((AlienBaseModalVariant m) => m.AlienBaseDef == alienBaseMission.AlienBase?.AlienBaseTypeDef);
			if (alienBaseModalVariant != null)
			{
				_subModalObject = alienBaseModalVariant.SubModal;
				_subModalObject?.SetActive(value: true);
				if (_subModalObject.GetComponent<IModalHandler>() != null)
				{
					_subModalObject.GetComponent<IModalHandler>().ModalShowHandler(_modal);
				}
			}
		}
	}

	public void ModalShowHandler(UIModal modal)
	{
		_modal = modal;
		ModalShowHandler();
	}

	public void ModalHideHandler()
	{
		_shown = false;
		_subModalObject?.SetActive(false);
	}
}
