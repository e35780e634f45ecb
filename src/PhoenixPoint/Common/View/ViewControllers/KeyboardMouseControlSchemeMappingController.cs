/*
 * Fills a list of rows under EntriesRoot with tactical and then geoscape key bindings, with a
 * header placed before each group. Entry controllers are collected from the container on the first
 * SetKeyboardBindings call. More are instantiated from EntryPrefab when there are fewer entries
 * than bindings. All entries are then hidden, and entries are reactivated in order for the
 * bindings.
 */
using System.Collections.Generic;
using Base.UI;
using PhoenixPoint.Common.UI;
using UnityEngine;

namespace PhoenixPoint.Common.View.ViewControllers
{
	public class KeyboardMouseControlSchemeMappingController : MonoBehaviour
	{
		public GameObject TacticalHeader;

		public GameObject GeoscapeHeader;

		public KeyboardMouseInputEntryController EntryPrefab;

		public GameObject EntriesRoot;

		private List<KeyboardMouseInputEntryController> _bindEntries;
        private void Init()
        {
			_bindEntries = new List<KeyboardMouseInputEntryController>();
			UIUtil.GetComponentsFromContainer(EntriesRoot.transform, _bindEntries);
		}

        public void SetKeyboardBindings(KeyboardMouseControlSchemeKeysDef bindings)
        {
            if (_bindEntries == null)
            {
				Init();
            }
			AddMissingInputEntries(bindings);
			foreach (KeyboardMouseInputEntryController bindEntry in _bindEntries)
			{
				bindEntry.gameObject.SetActive(value: false);
			}
			// The tactical header goes first among EntriesRoot's children.
			TacticalHeader.transform.SetAsFirstSibling();
			// entryIndex carries across both loops, so geoscape rows continue in _bindEntries
			// right after the tactical rows.
			int entryIndex = 0;
			for (int i = 0; i < bindings.TacticalBindings.Count; i++)
			{
				_bindEntries[entryIndex].SetEntry(bindings.TacticalBindings[i].Action, bindings.TacticalBindings[i].Key);
				_bindEntries[entryIndex].gameObject.SetActive(value: true);
				entryIndex++;
			}
			// The index is one past the header plus the tactical rows; for example, 3 tactical
			// bindings put the geoscape header at index 4.
			GeoscapeHeader.transform.SetSiblingIndex(bindings.TacticalBindings.Count + 1);
			for (int j = 0; j < bindings.GeoscapeBindings.Count; j++)
			{
				_bindEntries[entryIndex].SetEntry(bindings.GeoscapeBindings[j].Action, bindings.GeoscapeBindings[j].Key);
				_bindEntries[entryIndex].gameObject.SetActive(value: true);
				entryIndex++;
			}
		}

		private void AddMissingInputEntries(KeyboardMouseControlSchemeKeysDef bindings)
		{
			// The pool only grows: surplus entries are kept and stay hidden. For example, 5
			// entries and 8 bindings give -3, so three prefabs are instantiated and the list is
			// collected again to include them.
			int bindingCount = bindings.TacticalBindings.Count + bindings.GeoscapeBindings.Count;
			int spareEntries = _bindEntries.Count - bindingCount;
			if (spareEntries < 0)
			{
				for (int i = 0; i < Mathf.Abs(spareEntries); i++)
				{
					Object.Instantiate(EntryPrefab, EntriesRoot.transform);
				}
				UIUtil.GetComponentsFromContainer(EntriesRoot.transform, _bindEntries);
			}
		}
	}
}
