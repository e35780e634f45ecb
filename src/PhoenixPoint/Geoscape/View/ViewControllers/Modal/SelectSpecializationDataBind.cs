/*
 * Fills a specialization choice modal from a Data object passed in as the modal's data, and writes
 * the player's pick back into that same object. On show, each option element under
 * DualClassButtonContainer gets the spec at its index or is hidden. A selection then confirms the
 * modal, after which the caller can read SelectedSpec.
 */
using System.Collections.Generic;
using PhoenixPoint.Common.Entities;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewControllers.Modal
{
	public class SelectSpecializationDataBind : MonoBehaviour, IModalHandler
	{
		public Transform DualClassButtonContainer;

		private bool _shown;

		private PhoenixPoint.Common.View.ViewControllers.UIModal _modal;

		private Data _data;

		public void ModalShowHandler(PhoenixPoint.Common.View.ViewControllers.UIModal modal)
		{
			if (!_shown)
			{
				_shown = true;
				if (_modal == null)
				{
					_modal = modal;
					_modal.OnModalHide += ModalHideHandler;
				}
				_data = (Data)modal.Data;
				// Buttons and specs pair by index, and inactive children are included so that
				// hidden buttons can be reused. With three buttons and two specs the third button
				// is hidden, and specs beyond the button count are not shown.
				SpecializationOptionElementController[] componentsInChildren = DualClassButtonContainer.GetComponentsInChildren<SpecializationOptionElementController>(includeInactive: true);
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					SpecializationDef specializationDef = null;
					if (_data.AvailableSpecs.Count > i)
					{
						specializationDef = _data.AvailableSpecs[i];
					}
					SpecializationOptionElementController specializationOptionElementController = componentsInChildren[i];
					if (specializationDef != null)
					{
						specializationOptionElementController.gameObject.SetActive(value: true);
						specializationOptionElementController.InitSpecialization(specializationDef);
					}
					else
					{
						specializationOptionElementController.gameObject.SetActive(value: false);
					}
				}
			}
		}

		public void ModalHideHandler()
		{
			_shown = false;
		}

		public void SelectSpecializationElement(SpecializationOptionElementController element)
		{
			_data.SelectedSpec = element.SpecializationDef;
			_modal.Confirm();
			// Clearing the reference makes the next show adopt the modal it is given and subscribe
			// the hide handler again.
			_modal = null;
		}

		public class Data
		{
			public List<SpecializationDef> AvailableSpecs;

			public SpecializationDef SelectedSpec;
		}
	}
}
