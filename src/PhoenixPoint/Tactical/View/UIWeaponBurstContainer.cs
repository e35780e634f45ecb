/*
 * Holds a UIWeaponBurst reference for other components to reach.
 */
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    public class UIWeaponBurstContainer : MonoBehaviour
    {
        public UIWeaponBurst UIWeaponBurst;
    }
}
