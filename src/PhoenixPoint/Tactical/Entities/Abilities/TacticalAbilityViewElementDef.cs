using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// How an ability is shown: a passive ability can be left out of the passives list, and an
    /// ability can still be shown when the actor lacks its equipment, traits or required abilities.
    /// </summary>
    [CreateAssetMenu(fileName = "TacticalAbilityViewElementDef", menuName = "Defs/UI/TacticalAbilityViewElementDef")]
    public class TacticalAbilityViewElementDef : ViewElementDef
    {
        public bool HideFromPassives;
        public bool DisplayWithEquipmentMismatch;
        public bool DisplayWithTraitMismatch;
        public bool DisplayWithRequiredAbilitiesMissing;
        /// <summary>
        /// The ability is used without the confirmation button being shown.
        /// </summary>
        public bool HideConfirmationButton;
        /// <summary>
        /// The ability's button flashes in the abilities bar.
        /// </summary>
        public bool ShouldFlash;
        /// <summary>
        /// The ability is listed on the character status screen.
        /// </summary>
        public bool ShowInStatusScreen;
        /// <summary>
        /// The ability is listed in the tooltip of an item that grants it; on unless a def hides it.
        /// </summary>
        public bool ShowInInventoryItemTooltip = true;
        /// <summary>
        /// The confirmation button texts of first-person multi-target selection, one for each point
        /// to pick.
        /// </summary>
        public string[] MultiTargetSelectionButtonTexts;
    }
}
