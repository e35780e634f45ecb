/*
 * Draws a health or willpower stat as a row of pip elements, one per point. SetStatusBar sizes the
 * row and then marks each pip as filled, empty or overcharged; Awake must run first because it
 * creates the element list.
 */
using Base.Entities.Statuses;
using Base.UI;
using PhoenixPoint.Common.View.ViewControllers;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View.ViewControllers
{
    public class StatusBarController : MonoBehaviour
    {
        public Transform StatusBarElementsContainer;
        public StatusBarElement StatusBarElementPrefab;
        public bool IsHealthStatusBar;
        public bool IsWillpowerStatusBar;
        public Text ValueText;

        private List<StatusBarElement> _elements;

        void Awake()
        {
            _elements = new List<StatusBarElement>();
        }

        public void SetStatusBar(StatusStat status)
        {
            // The number shows IntValue even when it is above the maximum.
            ValueText.text = status.IntValue.ToString();

            // The pip count covers both the maximum and any excess: IntValue 12 with IntMax 10
            // gives 12 pips.
            int actualMax = Math.Max(status.IntValue, status.IntMax);
            // Elements are rebuilt only when the count changes, otherwise the same pips are
            // reused.
            if (_elements.Count != actualMax)
            {
                _elements.Clear();
                UIUtil.EnsureActiveComponentsInContainer<StatusBarElement>(StatusBarElementsContainer, StatusBarElementPrefab, actualMax, _elements);
            }

            for (int i = 0; i < _elements.Count; i++)
            {
                StatusBarElement element = _elements[i];
                element.FullElement();

                // Pips at or past Max show as overcharged; with value 6 and max 10, pips 0 to 5
                // get the stat's colour and 6 to 9 are emptied.
                if (i >= status.Max)
                {
                    element.SetOverchargedStatusElement();
                    continue;
                }

                if (i < status.IntValue)
                {                   
                    // If neither flag is set, the pip is filled but gets no colour trigger.
                    if (IsHealthStatusBar)
                    {
                        element.SetHealthStatusElement();
                    }
                    else if (IsWillpowerStatusBar)
                    {
                        element.SetWillpowerStatusElement();
                    }
                    continue;
                }

                element.EmptyElement();
            }
        }

        void SetNormalStatusElements(ref int index, int max)
        {
            while (index < max)
            {
                StatusBarElement element = _elements[index];
                element.FullElement();

                if (IsHealthStatusBar)
                {
                    element.SetHealthStatusElement();
                }
                else if (IsWillpowerStatusBar)
                {
                    element.SetWillpowerStatusElement();
                }

                index++;
            }
        }


        /// <summary>
        /// Shows and empties every pip without changing the count.
        /// </summary>
        public void Reset()
        {
            foreach(var el in _elements)
            {
                el.gameObject.SetActive(true);
                el.EmptyElement();
            }
        }  
    }
}
