/*
 * Fills one ability row in an inventory tooltip with an icon, a localised name and a localised
 * description. It answers interpolation lookups for that description by forwarding them to the
 * object passed to SetData.
 */
using Base.Localization;
using Base.UI;
using Base.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers.Inventory
{
	public class UIInventoryTooltipItemAbility : MonoBehaviour, ILocalizationParamHandler, IInterpolatableObject
	{
		/// <summary>
		/// A null name or description disables that text component, and a null icon disables the
		/// image.
		/// </summary>
		public void SetData(Sprite abilityIcon, LocalizedTextBind abilityName, LocalizedTextBind abilityDescription, IInterpolatableObject descriptionInterpolatable = null)
		{
			this._descriptionInterpolatable = descriptionInterpolatable;
			base.gameObject.SetActive(true);
			this.SetTextComp(this.StatNameTextComp, abilityName);
			this.SetDescriptionTextComp(this.DescriptionTextComp, abilityDescription);
			this.SetIcon(abilityIcon);
		}

		private void SetDescriptionTextComp(Text textComp, LocalizedTextBind loc)
		{
			textComp.enabled = (loc != null);
			if (loc == null)
			{
				return;
			}
			// The helper receives a callback that runs this object's DefaultLocalize; an empty key
			// leaves the component's existing term in place.
			Localize localizeComponent = LocalizationsTools.GetLocalizeComponent(textComp.gameObject, delegate
			{
				((ILocalizationParamHandler)this).DefaultLocalize();
			});
			if (!string.IsNullOrEmpty(loc.LocalizationKey))
			{
				localizeComponent.Term = loc.LocalizationKey;
			}
		}

		private void SetTextComp(Text textComp, LocalizedTextBind loc)
		{
			textComp.enabled = (loc != null);
			if (loc == null)
			{
				return;
			}
			textComp.GetComponent<Localize>().SetTerm(loc.LocalizationKey);
		}

		private void SetIcon(Sprite icon)
		{
			if (this.Icon == null)
			{
				return;
			}
			bool enabled = icon != null;
			this.Icon.enabled = enabled;
			this.Icon.sprite = icon;
		}

		/// <summary>
		/// Returns null when SetData received no interpolation source.
		/// </summary>
		public object GetValue(string key)
		{
			IInterpolatableObject descriptionInterpolatable = this._descriptionInterpolatable;
			if (descriptionInterpolatable == null)
			{
				return null;
			}
			return descriptionInterpolatable.GetValue(key);
		}

		public Text StatNameTextComp;

		public Text DescriptionTextComp;

		public Image Icon;

		private IInterpolatableObject _descriptionInterpolatable;
	}
}
