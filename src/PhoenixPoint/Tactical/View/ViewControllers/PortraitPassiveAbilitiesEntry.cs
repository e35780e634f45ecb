/*
 * Sets one passive ability entry's icon and tooltip text. The Image and UITooltipText are looked
 * up on this same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class PortraitPassiveAbilitiesEntry : MonoBehaviour
    {
        public void SetPassiveEntry(Sprite icon, string tooltipText)
        {
            GetComponent<Image>().sprite = icon;
            GetComponent<UITooltipText>().TipText = tooltipText;
        }
    }
}
