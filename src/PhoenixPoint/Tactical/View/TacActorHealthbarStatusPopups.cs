/*
 * Awake takes the "UI_Status_00" child as a hidden template. AddStatusPopup resolves a message id
 * against PopupsDef, and AddEntry either reuses an existing entry by stacking or appending, or
 * clones the template, then always calls SetData on the result. WaitForClear stores one callback,
 * which LateUpdate runs once no popups besides the template remain.
 */
using System;
using System.Linq;
using Base;
using PhoenixPoint.Tactical.View.ViewStates;
using UnityEngine;

namespace PhoenixPoint.Tactical.View
{
    /// <summary>
    /// Class that handles notification popups on actors actionpoints ui.
    /// </summary>
    public class TacActorHealthbarStatusPopups : MonoBehaviour
    {
        /// <summary>
        /// The template itself is one child, so a count above one means at least one live popup.
        /// </summary>
        public bool ShowingNotifications => _entryPrefab.transform.parent.childCount > 1;

        private void Awake()
        {
            _entryPrefab = UnityUtil.FindTransformInChildren(base.transform, "UI_Status_00").gameObject;
            // The template stays inactive; SetData activates each clone.
            _entryPrefab.SetActive(false);
        }

        public void AddStatusPopup(string messageId, Sprite icon = null, string text = null, int? val = null)
        {
            // 根据ID查找信息
            TacActorHealthbarPopupInfo info = PopupsDef.PopupInfos.FirstOrDefault((TacActorHealthbarPopupInfo ppi) => ppi.MessageId == messageId);
            if (info == null)
            {
                Debug.LogError("Cannot find status popup message named " + messageId + " in def " + PopupsDef);
                return;
            }

            AddEntry(info, icon, text, val);
        }

        public void AddEntry(TacActorHealthbarPopupInfo info, Sprite icon = null, string text = null, int? val = null)
        {
            // A val of 0 is dropped when ShowZeroValue is false, but a null val is still shown.
            if (!info.ShowZeroValue && val != null && val == 0)
            {
                return;
            }

            Transform popup = null;
            if (info.CumulativeValue)
            {
                // Entries are searched from the newest down, and index 0 is never visited.
                for (int i = base.transform.childCount - 1; i > 0; i--)
                {
                    Transform entry = base.transform.GetChild(i);
                    if (entry.GetComponent<TacActorHealthbarStatusPopup>().StacksWith(info, icon, text, val))
                    {
                        popup = entry;
                        UnityUtil.SortSiblings(base.transform, (a, b) => b == entry);
                        break;
                    }
                }
            }

            // The append search runs after the stacking search and can replace its match.
            // AppendsWith also changes the text of the entry it accepts.
            if (info.AppendValue || info.AppendValueIfNotFound)
            {
                for (int j = base.transform.childCount - 1; j > 0; j--)
                {
                    Transform candidate = base.transform.GetChild(j);
                    if (candidate.GetComponent<TacActorHealthbarStatusPopup>().AppendsWith(info, icon, text, val))
                    {
                        popup = candidate;
                        break;
                    }
                }
            }

            if (popup == null)
            {
                popup = Instantiate(_entryPrefab).transform;
                // Passing false keeps the clone's local layout values under the template's parent.
                popup.SetParent(_entryPrefab.transform.parent, false);
            }

            popup.GetComponent<TacActorHealthbarStatusPopup>().SetData(info, icon, text, val);
        }

        public void WaitForClear(Action onClear)
        {
            // Only one callback is kept; a second call replaces the first.
            _onClear = onClear;
        }

        public void LateUpdate()
        {
            if (_onClear != null && !ShowingNotifications)
            {
                _onClear();
                // Cleared after running so the callback fires only once.
                _onClear = null;
            }
        }

        public TacActorHealthbarPopupsDef PopupsDef;

        private GameObject _entryPrefab;

        private Action _onClear;
    }
}
