/*
 * Shows passive ability icons in a fixed set of panels bound by name at Awake. Each used panel
 * shows its enabled or disabled icon variant with the ability's small icon. Panels beyond the
 * ability count are hidden.
 */
using System.Collections.Generic;
using Base.UI;
using Base.Utils;
using PhoenixPoint.Tactical.Entities.Abilities;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class PassiveAbilitiesController : MonoBehaviour
    {
        [Bind(Name = "PassiveAbilities_Panel")]
        private GameObject[] _passiveAbilities;

        public void Awake()
        {
            Binder.BindFields(this);
        }

        public void SetAbilities(IList<TacticalAbility> abilities)
        {
            // Abilities beyond the number of panels are not shown. For example, 5 abilities with 3
            // panels fills 3, and 2 abilities with 3 panels fills 2 and hides the third.
            int count = Mathf.Min(_passiveAbilities.Length, abilities.Count);
            int index = 0;
            for (; index < count; index++)
            {
                GameObject panel = _passiveAbilities[index];
                panel.SetActive(value: true);
                TacticalAbility tacticalAbility = abilities[index];
                // Each panel needs children named Icon_Enabled and Icon_Disabled. Find returns
                // null otherwise, and reading gameObject on that null throws.
                GameObject activeIconObject = panel.transform.Find("Icon_Enabled").gameObject;
                GameObject notActiveIconObject = panel.transform.Find("Icon_Disabled").gameObject;
                Image icon;
                if (tacticalAbility.IsEnabled())
                {
                    notActiveIconObject.SetActive(value: false);
                    activeIconObject.SetActive(value: true);
                    icon = activeIconObject.GetComponentInChildren<Image>();
                }
                else
                {
                    notActiveIconObject.SetActive(value: true);
                    activeIconObject.SetActive(value: false);
                    icon = notActiveIconObject.GetComponentInChildren<Image>();
                }
                // The sprite goes to the first Image found under the active variant, which can be
                // the variant object itself.
                icon.sprite = tacticalAbility.TacticalAbilityDef.ViewElementDef.SmallIcon;
            }
            // index continues from where the first loop stopped, so only the unused panels are
            // hidden.
            for (; index < _passiveAbilities.Length; index++)
            {
                _passiveAbilities[index].SetActive(value: false);
            }
        }
    }
}
