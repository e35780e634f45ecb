/*
 * Tooltip text for a weapon passive ability, optionally formatted with a percentage value.
 */
using Base.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
	public class WeaponPassiveAbilitiesEntry : MonoBehaviour
	{
		public LocalizedTextBind TooltipText;

		public bool AppendPercentages;

		private UITooltipText _tooltip;

		public void SetPercentage(int passivePercentage)
		{
			// The tooltip component is looked up and given its plain localized text only on the
			// first call.
			if (_tooltip == null)
			{
				_tooltip = GetComponent<UITooltipText>();
				_tooltip.TipText = TooltipText.Localize();
			}

			if (AppendPercentages)
			{
				// Any {0} placeholder in the localized text is replaced with passivePercentage.
				_tooltip.TipText = string.Format(TooltipText.Localize(), passivePercentage);
			}
		}
	}
}
