/*
 * Fills one row of the character status panel from either a status or an ability entry. Both
 * overloads write a localized "type - name" title, an icon and a description. The status overload
 * also applies the status colour and can append a number.
 */
using Base.Utils.Maths;
using PhoenixPoint.Tactical.View.ViewModules;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class CharacterStatusAbilityRowController : MonoBehaviour
    {
        public Base.UI.LocalizedTextBind TypeKey;
        public Text Name;
        public Text Description;
        public Image Icon;

        public void SetData(UIModuleCharacterStatus.CharacterData.StatusData status)
        {
            var name = TypeKey.Localize() + " - " + status.Name.Localize();
            // When Utl.IsNaN reports the value as NaN, no number is appended. Otherwise the value
            // is written with invariant culture, so 1.5 stays "1.5" in any locale.
            if (!Utl.IsNaN(status.Value))
            {
                name += " " + status.Value.ToString(CultureInfo.InvariantCulture);
            }
            Name.text = name;
            Name.color = status.Color;
            Icon.sprite = status.Icon;
            Description.text = status.Description.Localize();
        }

        public void SetData(UIModuleCharacterStatus.CharacterData.AbilityData ability)
        {
            // Name.color is not set here, so a row reused after a status keeps that status's
            // colour.
            var name = TypeKey.Localize() + " - " + ability.Name.Localize();
            Name.text = name;
            Icon.sprite = ability.Icon;
            Description.text = ability.LocalizedDescription;
        }
    }
}
