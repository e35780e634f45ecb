/*
 * Draws a weapon's ammunition as rows of burst containers, each standing for one shot's worth of
 * charges. When the weapon has no maximum it shows an infinite-charges marker instead, and
 * SetChargesBar picks between the two views. SetChargesPips spreads the bursts over the existing
 * child rows of AmmoChargesPanel. It obtains burst containers for each row from BurstTemplate and
 * fills them from the bottom left with the current charges.
 */
using System.Collections.Generic;
using UnityEngine;
using Base.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class ChargesBarController : MonoBehaviour
    {
        public GameObject ChargesAndAvailableAmmoGroup;
        public GameObject AmmoChargesPanel;
        public GameObject InfiniteCharges;
        public GameObject AmmoChargePrefab;
        public int AmmoChargesPerRow;
        public UIWeaponBurstContainer BurstTemplate;

        public void SetChargesBar(
            int charges,
            int maxCharges,
            int autoFireShots,
            int projectilesPerShot,
            int chargesPerProjectile
        )
        {
            // A maximum of zero or less is treated as unlimited, so only the infinite marker is
            // shown.
            if (maxCharges <= 0)
            {
                ChargesAndAvailableAmmoGroup.SetActive(false);
                InfiniteCharges.gameObject.SetActive(true);
                AmmoChargesPanel.gameObject.SetActive(false);
            }
            else
            {
                ChargesAndAvailableAmmoGroup.SetActive(true);
                InfiniteCharges.gameObject.SetActive(false);
                AmmoChargesPanel.gameObject.SetActive(true);
                SetChargesPips(charges, maxCharges, autoFireShots, projectilesPerShot, chargesPerProjectile);
            }
        }

        private void SetChargesPips(
            int charges,
            int maxCharges,
            int autoFireShots,
            int projectilesPerShot,
            int chargesPerProjectile
        )
        {
            int childCount = AmmoChargesPanel.transform.childCount;

            // Charges one shot uses, for example 3 auto-fire shots × 1 projectile × 2 charges = 6.
            int chargesPerShot = autoFireShots * projectilesPerShot * chargesPerProjectile;
            // Rounded up so a partial last burst still gets a container. For example, 20 max
            // charges at 6 per shot gives ceil(3.33) = 4.
            int burstCount = Mathf.CeilToInt((float)maxCharges / chargesPerShot);

            // How many charge-displays per row to have the whole thing look symmetrical?
            int burstsPerRow = Mathf.Max(AmmoChargesPerRow, Mathf.CeilToInt((float)burstCount / childCount));
            // burstsPerRow is at least AmmoChargesPerRow and rises when the existing rows could
            // not hold every burst. For example, 10 bursts over 3 child rows with
            // AmmoChargesPerRow 2 gives max(2, ceil(10/3)) = 4. These two counters carry across
            // rows, so filling continues where the previous row stopped.
            int drawnCharges = 0;
            int drawnBurstContainers = 0;
            // With 10 bursts at 4 per row this is ceil(2.5) = 3 rows. Child rows past that count
            // are hidden in the loop.
            int rowsToDisplay = Mathf.CeilToInt((float)burstCount / burstsPerRow);
            for (int i = 0; i < childCount; i++)
            {
                Transform chargeBarRow = AmmoChargesPanel.transform.GetChild(i);
                if (i >= rowsToDisplay)
                {
                    chargeBarRow.gameObject.SetActive(false);
                }
                else
                {
                    chargeBarRow.gameObject.SetActive(true);
                    List<UIWeaponBurstContainer> burstsThisRow = new List<UIWeaponBurstContainer>();
                    // The row is asked for burstsPerRow containers based on BurstTemplate. The
                    // callback hides each container's burst view and collects it, so only the
                    // bursts still needed are shown below.
                    chargeBarRow.EnsureActiveComponentsInContainer(
                        BurstTemplate,
                        burstsPerRow,
                        burst =>
                        {
                            burst.UIWeaponBurst.gameObject.SetActive(false);
                            burstsThisRow.Add(burst);
                        }
                    );
                    // We want charges to be lit 'bottom left first'
                    burstsThisRow.Reverse();
                    foreach (UIWeaponBurstContainer t in burstsThisRow)
                    {
                        // The last row can have more containers than bursts left. The extra ones
                        // keep their hidden burst view.
                        if (drawnBurstContainers < burstCount)
                        {
                            t.UIWeaponBurst.gameObject.SetActive(true);
                            // Charges still to draw, capped at one shot's worth, so earlier bursts
                            // fill first. For example, 14 charges at 6 per shot gives 6, 6 and 2,
                            // and a fourth burst gets 0 and is shown empty.
                            int chargesThisBar = Mathf.Min(charges - drawnCharges, chargesPerShot);
                            t.UIWeaponBurst.DisplayCharges(chargesPerShot, chargesThisBar);
                            drawnCharges += chargesThisBar;
                            drawnBurstContainers++;
                        }
                    }
                }
            }
        }
    }
}
