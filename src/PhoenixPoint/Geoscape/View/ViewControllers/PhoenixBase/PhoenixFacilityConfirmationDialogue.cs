/*
 * Shows a confirmation dialogue for demolishing or repairing a base facility. It fills in a title,
 * a tech figure, a materials figure and, for demolition, a message. Show stores the caller's
 * confirm and cancel callbacks. The OK and Cancel buttons, wired once in Awake, run the matching
 * callback and then Close. Close hides the dialogue and clears both callbacks, so a later Show
 * starts without old actions.
 */
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers.PhoenixBase
{
	public class PhoenixFacilityConfirmationDialogue : MonoBehaviour
	{
		[Header("Linkable Assets")]
		[LinkableUIAsset]
		public PhoenixGeneralButton OkButton;

		[LinkableUIAsset]
		public PhoenixGeneralButton CancelButton;

		[LinkableUIAsset]
		public Text ConfirmationText;

		[LinkableUIAsset]
		public LocalizedTextBind DefaultDemolishConfirmationText;

		[LinkableUIAsset]
		public LocalizedTextBind DemolishTitleText;

		[LinkableUIAsset]
		public LocalizedTextBind RepairTitleText;

		[LinkableUIAsset]
		public LocalizedTextBind RepairConfirmationText;

		[LinkableUIAsset]
		public Text Title;

		[LinkableUIAsset]
		public Text ConfirmationMessage;

		[LinkableUIAsset]
		public ResourceIconContainer TechRefund;

		[LinkableUIAsset]
		public ResourceIconContainer MatRefund;

		/// <summary>
		/// Set by Show and cleared by Close; while it is null, the OK button only closes the
		/// dialogue.
		/// </summary>
		private System.Action OnConfirm;

		private System.Action OnCancel;

		private void Awake()
		{
			// Listeners are added once for the component's lifetime, so each Show reuses them
			// instead of stacking new ones.
			OkButton.BaseButton.onClick.AddListener(Confirm);
			CancelButton.BaseButton.onClick.AddListener(Cancel);
		}

		/// <summary>
		/// demolish defaults to true. Passing false puts the same widgets in repair mode, where the
		/// two resource figures show the repair cost instead of the scrap refund.
		/// </summary>
		public void Show(PhoenixPoint.Geoscape.Entities.PhoenixBases.GeoPhoenixFacility facility, System.Action onConfirm, System.Action onCancel = null, bool demolish = true)
		{
			base.gameObject.SetActive(value: true);
			if (demolish)
			{
				// The localized title template gets the facility's first display name as its
				// format argument.
				Title.text = string.Format(I2.Loc.LocalizationManager.GetTranslation(DemolishTitleText.LocalizationKey), facility.Def.ViewElementDef.DisplayName1.Localize());
				// The refund is requested from the base once per resource, and its float value
				// goes to the float overload of SetResource.
				TechRefund.SetResource(PhoenixPoint.Common.Core.ResourceType.Tech, facility.PxBase.GetRefundForFacilityScrap(facility).ByResourceType(PhoenixPoint.Common.Core.ResourceType.Tech).Value);
				MatRefund.SetResource(PhoenixPoint.Common.Core.ResourceType.Materials, facility.PxBase.GetRefundForFacilityScrap(facility).ByResourceType(PhoenixPoint.Common.Core.ResourceType.Materials).Value);
				ConfirmationMessage.gameObject.SetActive(value: true);
				// A facility whose second display name has no key falls back to the generic
				// demolish message; otherwise that key becomes the message term.
				if (string.IsNullOrEmpty(facility.Def.ViewElementDef.DisplayName2.LocalizationKey))
				{
					ConfirmationMessage.GetComponent<I2.Loc.Localize>().SetTerm(DefaultDemolishConfirmationText.LocalizationKey);
				}
				else
				{
					ConfirmationMessage.GetComponent<I2.Loc.Localize>().SetTerm(facility.Def.ViewElementDef.DisplayName2.LocalizationKey);
				}
			}
			else
			{
				Title.text = string.Format(I2.Loc.LocalizationManager.GetTranslation(RepairTitleText.LocalizationKey), facility.Def.ViewElementDef.DisplayName1.Localize());
				// Repair costs are rounded to whole numbers for the int overload; with Unity's
				// half-to-even rounding, 12.5 becomes 12.
				TechRefund.SetResource(PhoenixPoint.Common.Core.ResourceType.Tech, Mathf.RoundToInt(facility.GetRepairCost().ByResourceType(PhoenixPoint.Common.Core.ResourceType.Tech).Value));
				MatRefund.SetResource(PhoenixPoint.Common.Core.ResourceType.Materials, Mathf.RoundToInt(facility.GetRepairCost().ByResourceType(PhoenixPoint.Common.Core.ResourceType.Materials).Value));
				// Repair mode has no message body, so the message is hidden.
				ConfirmationMessage.gameObject.SetActive(value: false);
			}
			// Calling Show again before closing replaces the previous callbacks without invoking
			// them.
			OnConfirm = onConfirm;
			OnCancel = onCancel;
		}

		public void Confirm()
		{
			// The callback runs before the dialogue hides; Close then clears both callbacks.
			OnConfirm?.Invoke();
			Close();
		}

		public void Cancel()
		{
			OnCancel?.Invoke();
			Close();
		}

		/// <summary>
		/// Calling Close directly dismisses the dialogue without running either callback.
		/// </summary>
		public void Close()
		{
			base.gameObject.SetActive(value: false);
			OnConfirm = null;
			OnCancel = null;
		}
	}
}
