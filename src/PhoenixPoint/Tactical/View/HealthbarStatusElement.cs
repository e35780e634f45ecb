/*
 * Shows one status icon with optional value text on a health bar. SetStatus copies the icon and
 * colour from the definition, then displays "value" or "value/limit", with NaN standing for an
 * absent number.
 */
using UnityEngine;
using UnityEngine.UI;
using PhoenixPoint.Tactical.Entities.Statuses;

namespace PhoenixPoint.Tactical.View
{
    public class HealthbarStatusElement : MonoBehaviour
    {
        public TacStatusDef StatusDef;
        public Image StatusIcon;
        public Text StatusValue;

        public void SetStatus(TacStatusDef statusDef, float value, float limit)
        {
            this.StatusDef = statusDef;
            this.StatusIcon.sprite = statusDef.Visuals.SmallIcon;
            this.StatusIcon.color = statusDef.Visuals.Color;
            // A NaN value hides the text entirely, and the limit is then ignored.
            if (Base.Utils.Maths.Utl.IsNaN(value))
            {
                this.StatusValue.gameObject.SetActive(false);
                return;
            }
            this.StatusValue.gameObject.SetActive(true);

            // The second output is saturation despite its name, so this halves saturation, for
            // example 0.8 to 0.4. The call below passes it back in the same slot.
            Color.RGBToHSV(statusDef.Visuals.Color, out float h, out float v, out float s);
            v *= 0.5f;
            this.StatusValue.color = Color.HSVToRGB(h, v, s);

            // Rounded to an integer and formatted with the invariant culture, so the text does not
            // change with the user's locale.
            this.StatusValue.text = Mathf.RoundToInt(value).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // With value 3 and limit 5, the text becomes "3/5".
            if (!Base.Utils.Maths.Utl.IsNaN(limit))
            {
                this.StatusValue.text += "/" + Mathf.RoundToInt(limit).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
