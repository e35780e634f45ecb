/*
 * Shows one status as an icon with a tooltip keyed by the status name, plus an optional numeric
 * label.
 */
using PhoenixPoint.Tactical.View.ViewModules;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class CharacterStatusStatusRowController : MonoBehaviour
    {
        public Image Icon;
        public Text Value;
        public UITooltipText Tooltip;
        
        public void SetData(UIModuleCharacterStatus.CharacterData.StatusData status)
        {
            Icon.sprite = status.Icon;
            Tooltip.TipKey = status.Name;
            // NaN means the status has no number to show, so the label is hidden. Otherwise it is
            // shown and written with invariant culture.
            if (Base.Utils.Maths.Utl.IsNaN(status.Value))
            {
                Value.gameObject.SetActive(false);
            }
            else
            {
                Value.gameObject.SetActive(true);
                Value.text = status.Value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
