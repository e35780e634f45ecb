/*
 * Shows one health icon per body part of an actor and marks each part as damaged or disabled. The
 * child objects of this transform are the icon groups. Each slot is matched to a child whose name
 * ends with the slot name, and that child's "Damaged" and "Disabled" sub-objects are switched on
 * or off from the slot's health. The whole group stays visible only while at least one part is
 * damaged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Entities.Statuses;
using Base.UI;
using Base.Utils.Maths;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Tactical.Entities;
using PhoenixPoint.Tactical.Entities.Equipments;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
    public class TacActorHealthbarBodyParts : MonoBehaviour
    {
        public void SetBodyParts(IEnumerable<ItemSlot> actorSlots)
        {
            // A missing def is only logged, and the method carries on regardless.
            if (CharacterAddonsManagerDef == null)
            {
                Debug.LogError("No CharacterAddonsManagerDef set for body part health icons group at " + base.name, this);
            }

            if (_partsGroups == null)
            {
                // The children are collected once and cached, so children added after the first
                // call are never matched.
                _partsGroups = UnityUtil.GetChildren(base.transform).Select((Transform tx) => tx.gameObject).ToArray();
            }
            
            // Every icon is hidden first, so parts with no slot in actorSlots stay hidden.
            foreach (GameObject o in _partsGroups)
            {
                o.SetActive(false);
            }

            bool anyDamaged = false;
            foreach (ItemSlot slot in actorSlots)
            {
                // The first child whose name ends with the slot name wins; for example, a child
                // named "Icon_Head" matches slot "Head".
                GameObject partIcon = _partsGroups.FirstOrDefault((GameObject go) => go.name.EndsWith(slot.GetSlotName()));
                if (partIcon == null)
                {
                    Debug.LogError("Couldn't find health bar body part icon for slot " + slot.GetSlotName() + " in group " + base.name, this);
                }
                else
                {
                    StatusStat health = slot.GetHealth();
                    // A part whose max health is below 1e-5 has no health to show, so its icon
                    // stays hidden.
                    if (health.Max < 1E-05f)
                    {
                        partIcon.SetActive(false);
                    }
                    else
                    {
                        partIcon.SetActive(true);
                        bool damaged = health.Value < health.Max;
                        // For example, with Max 20: Value 12 shows only Damaged, and Value 0 shows
                        // only Disabled, because disabled suppresses Damaged below.
                        bool disabled = health.Value < 1E-05f;
                        if (damaged)
                        {
                            anyDamaged = true;
                        }

                        UnityUtil.FindTransformInChildren(partIcon.transform, "Damaged").gameObject.SetActive(damaged && !disabled);
                        UnityUtil.FindTransformInChildren(partIcon.transform, "Disabled").gameObject.SetActive(disabled);
                    }
                }
            }

            // The whole group is hidden when no part is damaged, even though some icons were
            // switched on above.
            base.gameObject.SetActive(anyDamaged);
        }

        public AddonsManagerDef CharacterAddonsManagerDef;

        private GameObject[] _partsGroups;
    }
}
