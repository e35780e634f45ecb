/*
 * Shows a weapon burst as pips, filling those whose running index is below the number of charges,
 * counted from the front or from the back.
 */
using System.Collections.Generic;
using Base.UI;
using UnityEngine;
using static Base.UI.UIUtil;

namespace PhoenixPoint.Tactical.View
{
    public class UIWeaponBurst : MonoBehaviour
    {
        public UIWeaponCharge WeaponChargePrefab;

        /// <summary>
        /// Each callback call takes the next index. For example, a burst of 5 with 2 charges in
        /// reverse order visits 4, 3, 2, 1 and 0, so only the last two pips are full.
        /// </summary>
        public void DisplayCharges(int burstSize, int chargesToDisplay, bool reverseOrder = false)
        {
            int chargeIndex = 0;
            int chargeIndexDelta = 1;

            if (reverseOrder)
            {
                chargeIndex = burstSize - 1;
                chargeIndexDelta = -1;
            }

            UIUtil.EnsureActiveComponentsInContainer(transform, WeaponChargePrefab, burstSize, charge =>
            {
                charge.SetFull(false);
                if (chargeIndex <= chargesToDisplay - 1)
                {
                    charge.SetFull(true);
                }
                chargeIndex += chargeIndexDelta;
            });
        }

        /// <summary>
        /// Yields only the active child objects that carry a UIWeaponCharge.
        /// </summary>
        public IEnumerable<Transform> GetChargesPips()
        {
            foreach (Transform trans in gameObject.transform)
            {
                if (trans.gameObject.activeSelf && trans.GetComponent<UIWeaponCharge>())
                {
                    yield return trans;
                }
            }
        }
    }
}
