/*
 * Drives a scene of RagdollTester objects from UI callbacks. Start collects every tester, orders
 * them by hierarchy, picks the first active one and updates the label. The buttons toggle the
 * ragdoll, apply force, toggle gravity, flip a tag or save prefabs, all acting on SelectedTester.
 * SelectNext cycles only through active testers. Awake turns on
 * AddonUtil.ErrorOnDifferentRagdollSettings before Start runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PhoenixPoint.Common.Entities.Addons;
using PhoenixPoint.Common.Entities.GameTags;
using UnityEngine;
using UnityEngine.UI;

namespace UnityTools
{
    public class RagdollTestersController : MonoBehaviour
    {
        public RagdollTester SelectedTester;
        public Text SelectedLabel;
        public InputField ForceField;
        private readonly List<RagdollTester> _testers = new List<RagdollTester>();

        public void ToggleRagdoll()
        {
            if (SelectedTester == null)
                return;

            SelectedTester.ActivateRagdoll(!SelectedTester.IsRagdollActive());

            SelectedTester.EnableGravity(true);
        }

        public void ApplyForce()
        {
            if (SelectedTester == null)
                return;

            SelectedTester.ActivateRagdoll(true);
            SelectedTester.EnableGravity(true);
            // int.Parse throws FormatException on empty or non-numeric field text; "500" gives a
            // force of 500 along the tester's ForceDirection forward axis.
            SelectedTester.AddRagdollForce(SelectedTester.ForceDirection.forward * int.Parse(ForceField.text));
        }

        public void ToggleGravity()
        {
            if (SelectedTester == null)
                return;

            // The ragdoll is forced on first, so this toggle only ever affects an active ragdoll.
            SelectedTester.ActivateRagdoll(true);
            SelectedTester.EnableGravity(!SelectedTester.IsGravityEnabled);
        }

        public void ToggleDisabled(GameTagDef disabledTag)
        {
            if (SelectedTester.AddonsManager.RootAddon == null)
                return;
            // Flips the tag on every addon enumerated from RootAddon: removed where present, added
            // where absent, so mixed addons stay mixed.
            foreach (var addon in SelectedTester.AddonsManager.RootAddon)
            {
                if (addon.OwnTags.Contains(disabledTag))
                    addon.OwnTags.Remove(disabledTag);
                else
                    addon.OwnTags.Add(disabledTag);
            }
        }

        public void SelectNext()
        {
            if (_testers.Count == 0)
            {
                SelectedTester = null;
                RefreshSelectedLabel();
                return;
            }

            // With nothing selected the search starts from index 0, so tester 0 is checked last;
            // with 3 testers and index 2 selected, it checks 0, then 1, and stops at the first
            // active one.
            var index = SelectedTester != null ? _testers.IndexOf(SelectedTester) : 0;
            var nextIndex = (index + 1) % _testers.Count;

            while (nextIndex != index)
            {
                if (_testers[nextIndex].IsActive)
                    break;
                // Pre-increment then modulo wraps the index back to 0 past the end.
                nextIndex = ++nextIndex % _testers.Count;
            }

            // If the loop went full circle, nextIndex equals the starting index, so it is
            // re-checked; when no tester is active the selection becomes null.
            SelectedTester = _testers[nextIndex].IsActive ? _testers[nextIndex] : null;
            RefreshSelectedLabel();
        }

        public void SavePrefabs()
        {
            SelectedTester.SavePrefabs();
        }

        private void RefreshSelectedLabel()
        {
            var tag = "N/a";
            if (SelectedTester != null)
            {
                tag = SelectedTester.name.Replace("Tester", "");
                // Strips a leading run of digits plus underscore, e.g. "03_SoldierTester" becomes
                // "03_Soldier" and then "Soldier".
                tag = Regex.Replace(tag, @"^\d*_", "");
            }

            SelectedLabel.text = "Selected: " + tag;
        }

        private void Awake()
        {
            AddonUtil.ErrorOnDifferentRagdollSettings = true;
        }
        
        private void Start()
        {
            foreach (var tester in FindObjectsOfType<RagdollTester>())
            {
                _testers.Add(tester);
            }

            // The sort key is the sibling index plus the parent's instance ID when a parent
            // exists, so testers sharing a parent keep hierarchy order; different parents are
            // ordered only by these summed numbers.
            _testers.Sort((a, b) =>
            {
                var aIndex = a.transform.GetSiblingIndex();
                var bIndex = b.transform.GetSiblingIndex();

                if (a.transform.parent)
                    aIndex += a.transform.parent.GetInstanceID();
                if (b.transform.parent)
                    bIndex += b.transform.parent.GetInstanceID();

                return aIndex.CompareTo(bIndex);
            });

            // A tester assigned in the inspector is kept; otherwise the first active one is
            // chosen, or null if none is active.
            if (SelectedTester == null && _testers.Count > 0)
            {
                SelectedTester = _testers.FirstOrDefault(t => t.IsActive);
            }

            RefreshSelectedLabel();
        }
    }
}
