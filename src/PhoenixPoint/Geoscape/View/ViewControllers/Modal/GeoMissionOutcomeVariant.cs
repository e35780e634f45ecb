/*
 * Chooses which sub-panel of a mission outcome modal to show, based on how the viewer faction
 * fared in the mission. On show, every listed sub-panel is hidden and the GeoMission in the modal
 * data is asked for the viewer faction's result. The first entry whose Outcome equals that
 * result's State is activated and, if it has an IModalHandler, is passed the modal. Hiding
 * deactivates that panel and forwards the hide to its handler, so nested handlers can reset their
 * own state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.UI;
using PhoenixPoint.Common.View.ViewControllers;
using PhoenixPoint.Geoscape.Entities;
using PhoenixPoint.Tactical.Levels;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal;

public class GeoMissionOutcomeVariant : MonoBehaviour, IModalHandler
{
	[Serializable]
	public class MissionOutcomeModalVariant
	{
		public TacFactionState Outcome;

		public GameObject SubModal;
	}

	public List<MissionOutcomeModalVariant> MissionOutcomeSubModals;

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
		ModalShowHandler(_modal);
	}

	public void ModalShowHandler(UIModal modal)
	{
		if (_shown)
		{
			return;
		}
		_shown = true;
		MissionOutcomeSubModals.ForEach(delegate(MissionOutcomeModalVariant p)
		{
			p.SubModal.SetActive(value: false);
		});
		GeoMission geoMission = modal.Data as GeoMission;
		// The result is looked up by the viewer faction's PPFactionDef, so the panel reflects the
		// player's side rather than any other faction in the mission.
		FactionResult resultByFacionDef = geoMission.Result.GetResultByFacionDef(geoMission.Site.GeoLevel.ViewerFaction.Def.PPFactionDef);
		TacFactionState outcome = resultByFacionDef.State;
		// FirstOrDefault yields null when no entry lists this state, and then no sub-panel is
		// shown at all.
		_subModalObject = MissionOutcomeSubModals.FirstOrDefault((MissionOutcomeModalVariant m) => m.Outcome == outcome)?.SubModal;
		if (_subModalObject != null)
		{
			_subModalObject.SetActive(value: true);
			if (_subModalObject.GetComponent<IModalHandler>() != null)
			{
				_subModalObject.GetComponent<IModalHandler>().ModalShowHandler(modal);
			}
		}
	}

	public void ModalHideHandler()
	{
		_shown = false;
		if (_subModalObject != null)
		{
			_subModalObject.SetActive(value: false);
			if (_subModalObject.GetComponent<IModalHandler>() != null)
			{
				_subModalObject.GetComponent<IModalHandler>().ModalHideHandler();
			}
		}
	}
}
