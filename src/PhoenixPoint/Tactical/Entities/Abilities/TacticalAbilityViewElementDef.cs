using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Tactical.Entities.Abilities
{
    /// <summary>
    /// How an ability is shown; a passive ability can be left out of the passives list.
    /// </summary>
    [CreateAssetMenu(fileName = "TacticalAbilityViewElementDef", menuName = "Defs/UI/TacticalAbilityViewElementDef")]
    public class TacticalAbilityViewElementDef : ViewElementDef
    {
        public bool HideFromPassives;
    }
}
