/*
 * Reports pointer hover on a UI element through a callback, passing its own GameObject with true
 * on enter or false on exit. Nothing is sent when no listener is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Base.UI
{
    public class UIHighlightableElementController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Action<GameObject, bool> ElementHighlighted;

        public void OnPointerEnter(PointerEventData eventData)
        {
            ElementHighlighted?.Invoke(gameObject, true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ElementHighlighted?.Invoke(gameObject, false);
        }
    }
}
