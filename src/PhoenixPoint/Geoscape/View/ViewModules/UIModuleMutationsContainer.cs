/*
 * Holds the mutation buttons under one container and binds the section's mutations to them in
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using Base.UI;
using PhoenixPoint.Common.Entities.Items;
using UnityEngine;

namespace PhoenixPoint.Geoscape.View.ViewModules
{
    public class UIModuleMutationsContainer : UIModuleBehavior
    {
        public List<UIModuleMutationsSlot> Slots { get; private set; }

        /// <summary>
        /// Slots are collected from the children once and then reused. Only as many pairs as both
        /// lists allow are bound: 4 mutations in 6 slots bind slots 0 to 3 and leave 4 and 5 as
        /// they were, and mutations beyond the slot count get no button.
        /// </summary>
        public void InitView(List<ItemDef> possibleMutations,
            UIModuleMutationSection.MutationActionHandler hoverAction,
            UIModuleMutationSection.MutationActionHandler hoverOutAction,
            UIModuleMutationSection.MutationActionHandler clickAction)
        {
            if (Slots == null)
            {
                Slots = GetComponentsInChildren<UIModuleMutationsSlot>().ToList();
            }

            int slotsCount = Mathf.Min(Slots.Count, possibleMutations.Count);
            for (int i = 0; i < slotsCount; i++)
            {
                Slots[i].InitView(possibleMutations[i], hoverAction, hoverOutAction, clickAction);
            }
        }
    }
}
